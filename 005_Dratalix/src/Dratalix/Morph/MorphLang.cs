// Заменитель морфологии: язык слова или текста.
using System;

namespace Dratalix.Morph
{
    /// <summary>
    /// Язык (набор возможных языков)
    /// </summary>
    public class MorphLang : MorphFlags
    {
        public MorphLang() { }
        /// <summary>
        /// Bit order is that of m_Names: RU 1, UA 2, BY 4, EN 8, IT 16, KZ 32; only the first four
        /// have static shortcuts.
        /// </summary>
        public MorphLang(short val) { this.Value = val; }

        static readonly string[] m_Names = new string[] { "RU", "UA", "BY", "EN", "IT", "KZ" };

        public bool IsRu { get { return this.Get(0); } set { this.Set(0, value); } }
        public bool IsUa { get { return this.Get(1); } set { this.Set(1, value); } }
        public bool IsBy { get { return this.Get(2); } set { this.Set(2, value); } }
        public bool IsEn { get { return this.Get(3); } set { this.Set(3, value); } }
        public bool IsIt { get { return this.Get(4); } set { this.Set(4, value); } }
        public bool IsKz { get { return this.Get(5); } set { this.Set(5, value); } }
        /// <summary>
        /// True for any of RU, UA, BY or KZ; false for EN, IT and an empty set.
        /// </summary>
        public bool IsCyrillic { get { return this.IsRu || this.IsUa || this.IsBy || this.IsKz; } }

        public static MorphLang Unknown { get { return new MorphLang(); } }
        public static MorphLang RU { get { return new MorphLang(1); } }
        public static MorphLang UA { get { return new MorphLang(2); } }
        public static MorphLang BY { get { return new MorphLang(4); } }
        public static MorphLang EN { get { return new MorphLang(8); } }

        /// <summary>
        /// Разобрать строку вида "RU;UA"
        /// </summary>
        public static bool TryParse(string str, out MorphLang lang)
        {
            // lang is always a new instance, left empty when nothing is recognised, so callers can
            // use it even after false.
            lang = new MorphLang();
            if (string.IsNullOrEmpty(str))
                return false;
            // Input is upper-cased and split on ';', ',', space and '|', with empty parts dropped;
            // names not in m_Names are skipped, so "ru, en, xx" gives Value 9 and returns true.
            foreach (string s in str.ToUpper().Split(new char[] { ';', ',', ' ', '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = Array.IndexOf(m_Names, s);
                if (i >= 0)
                    lang.Set(i, true);
            }
            // True only if at least one name matched.
            return !lang.IsUndefined;
        }

        public static MorphLang operator |(MorphLang a, MorphLang b)
        {
            return new MorphLang(Or(a, b));
        }
        public static MorphLang operator &(MorphLang a, MorphLang b)
        {
            return new MorphLang(And(a, b));
        }
        /// <summary>
        /// Compares runtime type and Value through MorphFlags.Equals; two nulls are equal.
        /// </summary>
        public static bool operator ==(MorphLang a, MorphLang b) { return object.Equals(a, b); }
        public static bool operator !=(MorphLang a, MorphLang b) { return !(a == b); }

        public override string ToString()
        {
            // Uses the same name table as TryParse, so Value 9 prints "RU;EN" and that text parses
            // back to 9.
            return this.ToString(m_Names, ";");
        }
    }
}
