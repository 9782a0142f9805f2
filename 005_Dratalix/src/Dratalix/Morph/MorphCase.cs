// Заменитель морфологии: падеж как набор флагов.
using System;

namespace Dratalix.Morph
{
    /// <summary>
    /// Падеж (набор возможных падежей)
    /// </summary>
    public class MorphCase : MorphFlags
    {
        public MorphCase() { }
        /// <summary>
        /// Value is the raw bit mask, with bit i set for case i in the order of the properties
        /// below; 10 means genitive and accusative.
        /// </summary>
        public MorphCase(short val) { this.Value = val; }

        public bool IsNominative { get { return this.Get(0); } set { this.Set(0, value); } }
        public bool IsGenitive { get { return this.Get(1); } set { this.Set(1, value); } }
        public bool IsDative { get { return this.Get(2); } set { this.Set(2, value); } }
        public bool IsAccusative { get { return this.Get(3); } set { this.Set(3, value); } }
        public bool IsInstrumental { get { return this.Get(4); } set { this.Set(4, value); } }
        public bool IsPrepositional { get { return this.Get(5); } set { this.Set(5, value); } }
        public bool IsVocative { get { return this.Get(6); } set { this.Set(6, value); } }

        /// <summary>
        /// Every static returns a new instance, so callers may change the result's bits without
        /// touching anyone else's copy; AllCases is 0x3F, bits 0 to 5, so it leaves out the
        /// vocative.
        /// </summary>
        public static MorphCase Undefined { get { return new MorphCase(); } }
        public static MorphCase Nominative { get { return new MorphCase(1); } }
        public static MorphCase Genitive { get { return new MorphCase(2); } }
        public static MorphCase Dative { get { return new MorphCase(4); } }
        public static MorphCase Accusative { get { return new MorphCase(8); } }
        public static MorphCase Instrumental { get { return new MorphCase(16); } }
        public static MorphCase Prepositional { get { return new MorphCase(32); } }
        public static MorphCase AllCases { get { return new MorphCase(0x3F); } }

        /// <summary>
        /// A null operand counts as an empty set, so Genitive | null gives a new set with only the
        /// genitive bit.
        /// </summary>
        public static MorphCase operator |(MorphCase a, MorphCase b)
        {
            return new MorphCase(Or(a, b));
        }
        /// <summary>
        /// MorphCase declares no == operator, so == on two instances compares references; compare
        /// values with Equals.
        /// </summary>
        public static MorphCase operator &(MorphCase a, MorphCase b)
        {
            return new MorphCase(And(a, b));
        }


        static readonly string[] m_Names = new string[] { "им.", "род.", "дат.", "вин.", "твор.", "пр.", "зват." };
        public override string ToString()
        {
            // Names follow the bit order, so Value 10 prints as "род.|вин." and an empty set
            // prints as empty text.
            return this.ToString(m_Names, "|");
        }
    }
}
