// Заменитель морфологии: падеж как набор флагов.
using System;

namespace Dratalix.Morph
{
    /// <summary>
    /// Падеж (набор возможных падежей)
    /// </summary>
    public class MorphCase
    {
        public short Value;

        public MorphCase() { }
        public MorphCase(short val) { this.Value = val; }

        bool Get(int i) { return (this.Value & (1 << i)) != 0; }
        void Set(int i, bool v) { if (v) this.Value |= (short)(1 << i); else this.Value &= (short)~(1 << i); }

        public bool IsUndefined { get { return this.Value == 0; } }
        public bool IsNominative { get { return this.Get(0); } set { this.Set(0, value); } }
        public bool IsGenitive { get { return this.Get(1); } set { this.Set(1, value); } }
        public bool IsDative { get { return this.Get(2); } set { this.Set(2, value); } }
        public bool IsAccusative { get { return this.Get(3); } set { this.Set(3, value); } }
        public bool IsInstrumental { get { return this.Get(4); } set { this.Set(4, value); } }
        public bool IsPrepositional { get { return this.Get(5); } set { this.Set(5, value); } }
        public bool IsVocative { get { return this.Get(6); } set { this.Set(6, value); } }

        public static MorphCase Undefined { get { return new MorphCase(); } }
        public static MorphCase Nominative { get { return new MorphCase(1); } }
        public static MorphCase Genitive { get { return new MorphCase(2); } }
        public static MorphCase Dative { get { return new MorphCase(4); } }
        public static MorphCase Accusative { get { return new MorphCase(8); } }
        public static MorphCase Instrumental { get { return new MorphCase(16); } }
        public static MorphCase Prepositional { get { return new MorphCase(32); } }
        public static MorphCase AllCases { get { return new MorphCase(0x3F); } }

        public static MorphCase operator |(MorphCase a, MorphCase b)
        {
            return new MorphCase((short)((a == null ? 0 : a.Value) | (b == null ? 0 : b.Value)));
        }
        public static MorphCase operator &(MorphCase a, MorphCase b)
        {
            return new MorphCase((short)((a == null ? 0 : a.Value) & (b == null ? 0 : b.Value)));
        }

        public override bool Equals(object obj)
        {
            return (obj is MorphCase) && (obj as MorphCase).Value == this.Value;
        }
        public override int GetHashCode() { return this.Value; }

        static readonly string[] m_Names = new string[] { "им.", "род.", "дат.", "вин.", "твор.", "пр.", "зват." };
        public override string ToString()
        {
            string res = "";
            for (int i = 0; i < m_Names.Length; i++)
                if (this.Get(i))
                    res += (res.Length > 0 ? "|" : "") + m_Names[i];
            return res;
        }
    }
}
