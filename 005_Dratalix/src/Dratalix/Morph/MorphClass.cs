// Заменитель морфологии: часть речи как набор флагов.
using System;

namespace Dratalix.Morph
{
    /// <summary>
    /// Часть речи (набор возможных)
    /// </summary>
    public class MorphClass : MorphFlags
    {
        public MorphClass() { }
        /// <summary>
        /// Bit i stands for the i-th property below; only bits 0 to 13 have names and properties.
        /// </summary>
        public MorphClass(short val) { this.Value = val; }

        public bool IsNoun { get { return this.Get(0); } set { this.Set(0, value); } }
        public bool IsAdjective { get { return this.Get(1); } set { this.Set(1, value); } }
        public bool IsVerb { get { return this.Get(2); } set { this.Set(2, value); } }
        public bool IsAdverb { get { return this.Get(3); } set { this.Set(3, value); } }
        public bool IsPronoun { get { return this.Get(4); } set { this.Set(4, value); } }
        public bool IsMisc { get { return this.Get(5); } set { this.Set(5, value); } }
        public bool IsPreposition { get { return this.Get(6); } set { this.Set(6, value); } }
        public bool IsConjunction { get { return this.Get(7); } set { this.Set(7, value); } }
        public bool IsProper { get { return this.Get(8); } set { this.Set(8, value); } }
        public bool IsProperSurname { get { return this.Get(9); } set { this.Set(9, value); } }
        public bool IsProperName { get { return this.Get(10); } set { this.Set(10, value); } }
        public bool IsProperSecname { get { return this.Get(11); } set { this.Set(11, value); } }
        public bool IsProperGeo { get { return this.Get(12); } set { this.Set(12, value); } }
        public bool IsPersonalPronoun { get { return this.Get(13); } set { this.Set(13, value); } }

        /// <summary>
        /// Each static returns a new instance, so setting bits on the result never changes another
        /// caller's value.
        /// </summary>
        public static MorphClass Noun { get { return new MorphClass(1); } }
        public static MorphClass Adjective { get { return new MorphClass(2); } }
        public static MorphClass Verb { get { return new MorphClass(4); } }
        public static MorphClass Adverb { get { return new MorphClass(8); } }
        public static MorphClass Pronoun { get { return new MorphClass(16); } }
        public static MorphClass Misc { get { return new MorphClass(32); } }
        public static MorphClass Preposition { get { return new MorphClass(64); } }
        public static MorphClass Conjunction { get { return new MorphClass(128); } }
        /// <summary>
        /// Sets two bits, Pronoun (16) and PersonalPronoun (1 &lt;&lt; 13), giving Value 8208, so a
        /// personal pronoun also tests true for IsPronoun, as Morphology's "P" entries do.
        /// </summary>
        public static MorphClass PersonalPronoun { get { return new MorphClass(1 << 13 | 16); } }

        /// <summary>
        /// Null operands count as empty, so the result is always a new non-null set.
        /// </summary>
        public static MorphClass operator |(MorphClass a, MorphClass b)
        {
            return new MorphClass(Or(a, b));
        }
        public static MorphClass operator &(MorphClass a, MorphClass b)
        {
            return new MorphClass(And(a, b));
        }
        /// <summary>
        /// object.Equals handles nulls and otherwise calls MorphFlags.Equals, so == compares
        /// runtime type and Value rather than references, and two nulls are equal.
        /// </summary>
        public static bool operator ==(MorphClass a, MorphClass b) { return object.Equals(a, b); }
        public static bool operator !=(MorphClass a, MorphClass b) { return !(a == b); }

        static readonly string[] m_Names = new string[] { "существ.", "прилаг.", "глагол", "наречие", "местоим.", "разное", "предлог", "союз", "собств.", "фамилия", "имя", "отч.", "геогр.", "личн.местоим." };
        public override string ToString()
        {
            // Joins the names of set bits in bit order with "|"; PersonalPronoun prints
            // "местоим.|личн.местоим." and an empty set prints empty text.
            return this.ToString(m_Names, "|");
        }
    }
}
