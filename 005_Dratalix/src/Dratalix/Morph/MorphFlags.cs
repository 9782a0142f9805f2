/*
 * Keeps a set of boolean features as the bits of one short Value, bit i for feature i; subclasses
 * name the bits through Get and Set, combine sets with Or and And, and print set bits through a
 * name table whose order matches the bit indexes. Equality and hash depend only on runtime type
 * and Value, so a MorphCase and a MorphLang with the same bits are unequal.
 */
using System;

namespace Dratalix.Morph
{
    /// <summary>
    /// Набор морфологических признаков-флагов (основа для падежа, части речи и языка)
    /// </summary>
    public abstract class MorphFlags
    {
        public short Value;

        protected bool Get(int i) { return (this.Value & (1 << i)) != 0; }
        protected void Set(int i, bool v) { if (v) this.Value |= (short)(1 << i); else this.Value &= (short)~(1 << i); }

        public bool IsUndefined { get { return this.Value == 0; } }

        protected static short Or(MorphFlags a, MorphFlags b) { return (short)((a == null ? 0 : a.Value) | (b == null ? 0 : b.Value)); }
        protected static short And(MorphFlags a, MorphFlags b) { return (short)((a == null ? 0 : a.Value) & (b == null ? 0 : b.Value)); }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == this.GetType() && (obj as MorphFlags).Value == this.Value;
        }
        public override int GetHashCode() { return this.Value; }

        protected string ToString(string[] names, string separator)
        {
            string res = "";
            for (int i = 0; i < names.Length; i++)
                if (this.Get(i))
                    res += (res.Length > 0 ? separator : "") + names[i];
            return res;
        }
    }
}
