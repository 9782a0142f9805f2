/*
 * Holds one variant of a character item, together with the tokens where it occurs and a set of
 * boolean traits packed into the bits of one short. The constructor takes its traits, age, pronoun
 * target and person property from the first CharItemToken. AddOccur and AddOccures append further
 * occurrences and drop the cached occurrence-based gender, so the next read recomputes it. Gender
 * prefers an explicitly set value and otherwise votes over the morphology of the occurrences.
 * IsEquals compares two variants by full item, referenced character, person property and
 * text-token pronoun target. The Get...Coef methods look up an occurrence for a span and ask the
 * item's occurrence statistics about its term.
 */
using System.Text;
using Dratalix.Ner.Person;
using Dratalix.Morph;

namespace Dratalix.Ner.Literature.Internal
{
    /// <summary>
    /// Every boolean trait lives in m_Value, from bit 0 for IsAttr to bit 13 for IsAfterByName, so
    /// fourteen of the sixteen bits are used.
    /// </summary>
    class CharItemVar
    {
        // Исходный элемент с набором вариантов
        public CharItem Item;

        // Вхождения
        public OccuresContainer Occures = new OccuresContainer();

        // Признак одушевлённого (не)
        public bool IsAttr 
        {
            get { return this.GetValue(0); } 
            set { this.SetValue(0, value); }
        }

        // Признак, что вариант может быть только в соединении с соседним
        public bool IsNeedNext
        {
            get { return this.GetValue(1); }
            set { this.SetValue(1, value); }
        }

        /// <summary>
        /// Bit 2 is set when the first occurrence reports IsUniWithPrev. It mirrors IsNeedNext for
        /// the preceding neighbour.
        /// </summary>
        public bool IsNeedPrev
        {
            get { return this.GetValue(2); }
            set { this.SetValue(2, value); }
        }

        // Признак одушевлённого эмоционального (не)
        public bool IsEmoAttr
        {
            get { return this.GetValue(3); }
            set { this.SetValue(3, value); }
        }

        // Признак животного
        public bool IsAnimal
        {
            get { return this.GetValue(4); }
            set { this.SetValue(4, value); }
        }

        // Признак, что может иметь на своей основе фамилию сзади (цветок)
        public bool IsCanBePersonAfter
        {
            get { return this.GetValue(5); }
            set { this.SetValue(5, value); }
        }

        /// <summary>
        /// Bit 6 is set for attributes of subtype Mister, and for PersonAfter attributes whose
        /// first value is one of the three words listed in the constructor.
        /// </summary>
        public bool IsEmptyAttr
        {
            get { return this.GetValue(6); }
            set { this.SetValue(6, value); }
        }

        /// <summary>
        /// Age is copied from the first occurrence only. Occurrences added later through AddOccur
        /// leave it unchanged.
        /// </summary>
        public CharacterAge Age;

        /// <summary>
        /// Bits 7 and 8, like IsAnimal, are set only for attribute occurrences and come from
        /// CharTyp. The constructor picks them with else-if, so it sets at most one of IsMan,
        /// IsAnimal and IsMythical.
        /// </summary>
        public bool IsMan
        {
            get { return this.GetValue(7); }
            set { this.SetValue(7, value); }
        }

        public bool IsMythical
        {
            get { return this.GetValue(8); }
            set { this.SetValue(8, value); }
        }
        /// <summary>
        /// Bits 9 to 11 copy the CanBe... flags of the first occurrence. They are set
        /// independently, so several can be true at once.
        /// </summary>
        public bool IsCanBeFirstName
        {
            get { return this.GetValue(9); }
            set { this.SetValue(9, value); }
        }
        public bool IsCanBeLastName
        {
            get { return this.GetValue(10); }
            set { this.SetValue(10, value); }
        }
        public bool IsCanBeMiddleName
        {
            get { return this.GetValue(11); }
            set { this.SetValue(11, value); }
        }
        /// <summary>
        /// Bit 12 is set from Subtyp even when the occurrence is not an attribute, unlike the other
        /// subtype checks in the constructor.
        /// </summary>
        public bool IsNounInDict
        {
            get { return this.GetValue(12); }
            set { this.SetValue(12, value); }
        }
        public bool IsAfterByName
        {
            get { return this.GetValue(13); }
            set { this.SetValue(13, value); }
        }

        // Сначала определяем по отдельным эвристикам
        MorphGender m_Gender = MorphGender.Undefined;

        // если не получилось, определяем по частоте вхождений (например, собака)
        MorphGender m_Gender1 = MorphGender.Undefined;


        /// <summary>
        /// Если не определяет сам, то смотрим по вхождениям
        /// </summary>
        public MorphGender Gender
        {
            // m_Gender1 is computed lazily and is reset by AddOccur and AddOccures. When the vote
            // has no winner it stays Undefined, so the loop runs again on every read.
            get
            {
                if (m_Gender != MorphGender.Undefined)
                    return m_Gender;
                if (m_Gender1 != MorphGender.Undefined)
                    return m_Gender1;
                int cm = 0;
                int cf = 0;
                int cn = 0;
                foreach (CharItemToken o in this.Occures.Occurs)
                {
                    MorphGender gg = o.Gender;
                    if (gg == MorphGender.Undefined)
                    {
                        // When an occurrence has no gender of its own, the genders of its singular
                        // dictionary word forms are OR-ed together, so one occurrence can count
                        // toward several genders.
                        foreach (MorphBaseInfo mf in o.Morph.Items)
                        {
                            if (mf is MorphWordForm && (mf as MorphWordForm).IsInDictionary && mf.Number == MorphNumber.Singular)
                                gg |= mf.Gender;
                        }
                    }
                    if (gg == MorphGender.Undefined)
                        gg = o.Morph.Gender;
                    // An occurrence with combined genders increments every counter whose bit it
                    // carries.
                    if ((gg & MorphGender.Masculine) != MorphGender.Undefined)
                        cm++;
                    if ((gg & MorphGender.Feminie) != MorphGender.Undefined)
                        cf++;
                    if ((gg & MorphGender.Neuter) != MorphGender.Undefined)
                        cn++;
                }
                // A gender wins only with more than twice the count of each other gender. With
                // cm=5, cf=2 and cn=0 the result is Masculine, because 5>4 and 5>0. With cm=4 and
                // cf=2 there is no winner, because 4 is not greater than 4.
                if (cm > cf * 2 && cm > cn * 2)
                    m_Gender1 = MorphGender.Masculine;
                else if (cf > cm * 2 && cf > cn * 2)
                    m_Gender1 = MorphGender.Feminie;
                else if (cn > cm * 2 && cn > cf * 2)
                    m_Gender1 = MorphGender.Neuter;
                return m_Gender1;
            }
            set
            {
                // An explicit value overrides the vote. Setting Undefined makes the getter fall
                // back to voting again.
                m_Gender = value;
            }
        
        }

        // Это персона, от которой нужно взять свойства (в основном - после COMP)
        public PersonPropertyReferent PersProp;

        /// <summary>
        /// Ссылка на персонажа для атрибутов (уже сжатого)
        /// </summary>
        public CharacterEx RefCharacter
        {
            // The getter resolves Real one level only, so the Real of a Real is not followed.
            get { return (m_RefCharacter != null && m_RefCharacter.Real != null ? m_RefCharacter.Real : m_RefCharacter); }
            set
            {
                this.m_RefCharacter = value;
            }
        }
        CharacterEx m_RefCharacter;
        public Token AnaforRef;           // если местоимение - то на кого указывает

        /// <summary>
        /// This is the bit mask behind all the boolean traits. ToString treats zero as "no traits
        /// set".
        /// </summary>
        internal short m_Value;

        private bool GetValue(int i)
        {
            // The mask is shifted right by i and the lowest bit is tested. For example,
            // m_Value=0b101 gives true for bits 0 and 2.
            return (((this.m_Value >> i) & 1) != 0);
        }
        private void SetValue(int i, bool val)
        {
            // Setting ORs in 1<<i and clearing ANDs with its complement, keeping the result a
            // short. For example, m_Value 0b0001 with i=3 set becomes 0b1001.
            if (val)
                this.m_Value |= (short)((short)1 << i);
            else
                this.m_Value &= (short)(~((short)1 << i));
        }


        /// <summary>
        /// cit may be null. In that case the variant has no occurrences, all flags are clear and
        /// Age keeps its default.
        /// </summary>
        public CharItemVar(CharItem it, CharItemToken cit)
        {
            this.Item = it;
            if (cit != null)
            {
                // AddOccur also clears the cached occurrence-based gender.
                this.AddOccur(cit);
                this.Age = cit.Age;
                if (cit.IsUniWithNext)
                    this.IsNeedNext = true;
                if (cit.IsUniWithPrev)
                    this.IsNeedPrev = true;
                if (cit.Typ == CharItemType.Attr)
                {
                    this.IsAttr = true;
                    if (cit.Subtyp==CharItemAttrSubtype.Emotion)
                        this.IsEmoAttr = true;
                    else if (cit.Subtyp==CharItemAttrSubtype.Mister)
                        this.IsEmptyAttr = true;
                    else if (cit.Subtyp==CharItemAttrSubtype.PersonAfter) 
                    {
                        this.IsCanBePersonAfter = true;
                        // For PersonAfter occurrences, Values must have at least one element,
                        // because index 0 is read directly.
                        if (cit.Values[0] == "ДРУГ" || cit.Values[0] == "ПРИЯТЕЛЬ" || cit.Values[0] == "БРАТ")
                            this.IsEmptyAttr = true;
                    }
                    if (cit.CharTyp == CharacterType.Man)
                        this.IsMan = true;
                    else if (cit.CharTyp == CharacterType.Animal)
                        this.IsAnimal = true;
                    else if (cit.CharTyp == CharacterType.Mythic)
                        this.IsMythical = true;
                }
                if (cit.CanBeFirstName)
                    this.IsCanBeFirstName = true;
                if (cit.CanBeLastName)
                    this.IsCanBeLastName = true;
                if (cit.CanBeMiddleName)
                    this.IsCanBeMiddleName = true;
                if (cit.IsAfterByName)
                    this.IsAfterByName = true;
                if (cit.Subtyp == CharItemAttrSubtype.NounInDict)
                    this.IsNounInDict = true;
                // The pronoun target and person property are assigned only when they are non-null.
                if (cit.AnaforRef != null)
                    this.AnaforRef = cit.AnaforRef;
                if (cit.PersProp != null)
                    this.PersProp = cit.PersProp;
            }
        }

        /// <summary>
        /// Добавить ещё одно вхождение
        /// </summary>
        public void AddOccur(CharItemToken it)
        {
            this.Occures.AddOccur(it);
            // A new occurrence can change the vote, so only the vote cache is dropped. An
            // explicitly set m_Gender is kept.
            this.m_Gender1 = MorphGender.Undefined;
        }

        public void AddOccures(CharItemVar civ)
        {
            // Merging the variant into itself is skipped so its occurrences are not counted twice.
            if (object.ReferenceEquals(civ, this))
                return;
            // Only occurrences are taken over from civ. Its flags, age, pronoun target and
            // references are not merged into this variant.
            foreach (CharItemToken o in civ.Occures.Occurs)
            {
                this.Occures.AddOccur(o);
            }
            this.m_Gender1 = MorphGender.Undefined;
        }

        public override string ToString()
        {
            // The result is a debug string: the item text, the age when known, then a short label
            // for each set flag with no separators, then the property, pronoun target and
            // referenced character.
            StringBuilder tmp = new StringBuilder();
            tmp.Append(this.Item.ToString());
            if (this.Age != CharacterAge.Undefined)
                tmp.AppendFormat(" Age:{0}", this.Age);
            // The dash and the labels appear only when at least one flag bit is set.
            if (this.m_Value != 0)
            {
                tmp.Append(" - ");
                if (this.IsAttr)
                    tmp.Append("атриб.");
                if (this.IsAnimal)
                    tmp.Append("животн.");
                if (this.IsMan)
                    tmp.Append("челов.");
                if (this.IsMythical)
                    tmp.Append("мифич.");
                if (this.IsEmoAttr)
                    tmp.Append("эмоц.");
                if (this.IsEmptyAttr)
                    tmp.Append("пуст.");
                if (this.IsNeedNext)
                    tmp.Append("должен_продолж.");
                if (this.IsNeedPrev)
                    tmp.Append("должен_предшест.");
                if (this.IsCanBePersonAfter)
                    tmp.Append("персона_за_родит.");
                if (this.IsCanBeFirstName)
                    tmp.Append("имя.");
                if (this.IsCanBeLastName)
                    tmp.Append("фамил.");
                if (this.IsCanBeMiddleName)
                    tmp.Append("отчеств.");
                if (this.IsNounInDict)
                    tmp.Append("в_словар.");
                if (this.IsAfterByName)
                    tmp.Append("после_имени.");
            }
            if (this.PersProp != null)
                tmp.AppendFormat(" Prop:'{0}'", this.PersProp.ToString());
            if (this.AnaforRef != null)
                tmp.AppendFormat(" Anafor:{0}", this.AnaforRef.ToString());
            if (this.RefCharacter != null)
                tmp.AppendFormat(" CharRef: {0}", this.RefCharacter.ToStringEx(true, null, 0));
            return tmp.ToString();
        }

        public static bool IsEquals(CharItemVar v1, CharItemVar v2)
        {
            // Two nulls are equal, and a null is never equal to a non-null.
            if (v1 == null || v2 == null)
                return v1 == v2;
            // Different items still match when their FullVariant, or the item itself when
            // FullVariant is null, is the same object.
            if (v1.Item != v2.Item)
            {
                CharItem f1 = v1.Item.FullVariant ?? v1.Item;
                CharItem f2 = v2.Item.FullVariant ?? v2.Item;
                if (f1 != f2)
                    return false;
            }
            // If either side references a character, both must reference the same one after
            // RefCharacter has resolved Real.
            if (v1.RefCharacter != null || v2.RefCharacter != null)
            {
                if (v1.RefCharacter != v2.RefCharacter)
                    return false;
            }
            // Person properties are compared only when both are present. A property missing on one
            // side does not block equality.
            if (v1.PersProp != null && v2.PersProp != null)
            {
                if (!v1.PersProp.CanBeEquals(v2.PersProp, Dratalix.Ner.Core.ReferentsEqualType.WithinOneText))
                    return false;
            }
            // When either pronoun target is a TextToken, both must be TextTokens with the same
            // Term. Pronoun targets of other token kinds are not compared.
            if (v1.AnaforRef is TextToken || v2.AnaforRef is TextToken)
            {
                if (!(v1.AnaforRef is TextToken) || !(v2.AnaforRef is TextToken))
                    return false;
                if ((v1.AnaforRef as TextToken).Term != (v2.AnaforRef as TextToken).Term)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Если с таким сочетанием может использоваться такой род? Иначе возвращает -1
        /// </summary>
        public int GetGenderCoef(int begin, int end, MorphGender gen)
        {
            // The occurrence is found with FindOccure for begin and end, and its term value goes
            // to the item's statistics. The result is -1 when there is no occurrence or no term,
            // and otherwise whatever CanBeGender returns.
            CharItemToken str = this.Occures.FindOccure(begin, end);
            if (str == null)
                return -1;
            string trm = str.GetTermValue();
            if (trm == null)
                return -1;
            int v = this.Item.Occures.CanBeGender(trm, gen);
            return v;
        }

        /// <summary>
        /// Если в именительном падеже может быть такое значение? Иначе возвращает -1
        /// </summary>
        public int GetNominativeCoef(int begin, int end, MorphGender gen)
        {
            // This is the same lookup as GetGenderCoef, but the term is passed to CanBeNominative.
            CharItemToken str = this.Occures.FindOccure(begin, end);
            if (str == null)
                return -1;
            string trm = str.GetTermValue();
            if (trm == null)
                return -1;
            int v = this.Item.Occures.CanBeNominative(trm, gen);
            return v;
        }

        public int GetGenetiveCoef(int begin, int end, MorphGender gen)
        {
            // This is the same lookup again, with the term passed to CanBeGenetive. The result is
            // -1 when there is no occurrence or no term.
            CharItemToken str = this.Occures.FindOccure(begin, end);
            if (str == null)
                return -1;
            string trm = str.GetTermValue();
            if (trm == null)
                return -1;
            int v = this.Item.Occures.CanBeGenetive(trm, gen);
            return v;
        }
    }
}
