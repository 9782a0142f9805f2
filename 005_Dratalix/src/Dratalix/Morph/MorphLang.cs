// Заменитель морфологии: язык слова или текста.
using System;

namespace Dratalix.Morph
{
    /// <summary>
    /// Язык (набор возможных языков)
    /// </summary>
    public class MorphLang
    {
        public short Value;

        public MorphLang() { }
        public MorphLang(short val) { this.Value = val; }

        static readonly string[] m_Names = new string[] { "RU", "UA", "BY", "EN", "IT", "KZ" };

        bool Get(int i) { return (this.Value & (1 << i)) != 0; }
        void Set(int i, bool v) { if (v) this.Value |= (short)(1 << i); else this.Value &= (short)~(1 << i); }

        public bool IsUndefined { get { return this.Value == 0; } }
        public bool IsRu { get { return this.Get(0); } set { this.Set(0, value); } }
        public bool IsUa { get { return this.Get(1); } set { this.Set(1, value); } }
        public bool IsBy { get { return this.Get(2); } set { this.Set(2, value); } }
        public bool IsEn { get { return this.Get(3); } set { this.Set(3, value); } }
        public bool IsIt { get { return this.Get(4); } set { this.Set(4, value); } }
        public bool IsKz { get { return this.Get(5); } set { this.Set(5, value); } }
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
            lang = new MorphLang();
            if (string.IsNullOrEmpty(str))
                return false;
            foreach (string s in str.ToUpper().Split(new char[] { ';', ',', ' ', '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = Array.IndexOf(m_Names, s);
                if (i >= 0)
                    lang.Set(i, true);
            }
            return !lang.IsUndefined;
        }

        public static MorphLang operator |(MorphLang a, MorphLang b)
        {
            return new MorphLang((short)((a == null ? 0 : a.Value) | (b == null ? 0 : b.Value)));
        }
        public static MorphLang operator &(MorphLang a, MorphLang b)
        {
            return new MorphLang((short)((a == null ? 0 : a.Value) & (b == null ? 0 : b.Value)));
        }
        public static bool operator ==(MorphLang a, MorphLang b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return false;
            return a.Value == b.Value;
        }
        public static bool operator !=(MorphLang a, MorphLang b) { return !(a == b); }
        public override bool Equals(object obj) { return (obj is MorphLang) && this == (obj as MorphLang); }
        public override int GetHashCode() { return this.Value; }

        public override string ToString()
        {
            string res = "";
            for (int i = 0; i < m_Names.Length; i++)
                if (this.Get(i))
                    res += (res.Length > 0 ? ";" : "") + m_Names[i];
            return res;
        }
    }
}
