/*
 * Tokens that stand over a range of other tokens, from BeginToken to EndToken, and take their
 * character span from its two ends. MetaToken falls back on the begin token for morphology and
 * character info, and GetReferents walks the linked chain from the begin token to gather the
 * entities inside the range. ReferentToken adds one entity to the range and NumberToken adds a
 * number kept as a string with its spelling type. Both begin and end must be given, since the span
 * is read from them at construction.
 */
using System;
using System.Collections.Generic;
using Dratalix.Morph;
using Dratalix.Ner.Core;

namespace Dratalix.Ner
{
    /// <summary>
    /// Метатокен - надстройка над диапазоном других токенов
    /// </summary>
    public class MetaToken : Token
    {
        /// <summary>
        /// With no kit passed, the token belongs to the kit of its begin token.
        /// </summary>
        public MetaToken(Token begin, Token end, AnalysisKit kit = null) : base(kit ?? (begin == null ? null : begin.Kit), begin.BeginChar, end.EndChar)
        {
            m_BeginToken = begin;
            m_EndToken = end;
        }

        Token m_BeginToken;
        Token m_EndToken;

        /// <summary>
        /// Начальный токен диапазона
        /// </summary>
        public Token BeginToken
        {
            get { return m_BeginToken; }
            // Keeps BeginChar in step with the new begin token; setting null leaves the old
            // character position in place.
            set { m_BeginToken = value; if (value != null) this.BeginChar = value.BeginChar; }
        }

        /// <summary>
        /// Конечный токен диапазона
        /// </summary>
        public Token EndToken
        {
            get { return m_EndToken; }
            set { m_EndToken = value; if (value != null) this.EndChar = value.EndChar; }
        }

        MorphCollection m_Morph;
        public override MorphCollection Morph
        {
            get
            {
                // On first read the collection is built as a copy of the begin token's variants,
                // so later changes here do not alter the begin token's collection; with no begin
                // token it starts empty.
                if (m_Morph == null)
                    m_Morph = new MorphCollection(m_BeginToken == null ? null : m_BeginToken.Morph);
                return m_Morph;
            }
            set { m_Morph = value; }
        }

        CharsInfo m_Chars;
        public override CharsInfo Chars
        {
            // Not cached: unless set explicitly, each read returns the begin token's current
            // Chars.
            get { return m_Chars ?? (m_BeginToken == null ? new CharsInfo() : m_BeginToken.Chars); }
            set { m_Chars = value; }
        }

        public override List<Referent> GetReferents()
        {
            // This token's own entity, if any, comes first, then the distinct entities of the
            // covered tokens in chain order.
            List<Referent> res = new List<Referent>();
            Referent r = this.GetReferent();
            if (r != null)
                res.Add(r);
            for (Token t = m_BeginToken; t != null; t = t.Next)
            {
                List<Referent> li = t.GetReferents();
                if (li != null)
                    foreach (Referent rr in li)
                        if (!res.Contains(rr))
                            res.Add(rr);
                // Stops at EndToken or at the first token reaching this token's EndChar, so the
                // walk stays inside the span.
                if (t == m_EndToken || t.EndChar >= this.EndChar)
                    break;
            }
            // An empty result is returned as null, not as an empty list.
            return res.Count > 0 ? res : null;
        }

        public override string GetNormalCaseText(MorphClass mc = null, MorphNumber num = MorphNumber.Undefined, MorphGender gen = MorphGender.Undefined, bool keepChars = false)
        {
            // Only keepChars affects the result; the class, number and gender arguments are not
            // used here.
            return MiscHelper.GetTextValue(m_BeginToken, m_EndToken, keepChars ? GetTextAttr.KeepRegister : GetTextAttr.No);
        }

        public override MorphClass GetMorphClassInDictionary()
        {
            // Only a single-token range reports a dictionary class; a longer range gets an empty
            // MorphClass.
            if (m_BeginToken == m_EndToken && m_BeginToken != null)
                return m_BeginToken.GetMorphClassInDictionary();
            return new MorphClass();
        }
    }

    /// <summary>
    /// Токен, соответствующий сущности
    /// </summary>
    public class ReferentToken : MetaToken
    {
        public ReferentToken(Referent r, Token begin, Token end, AnalysisKit kit = null) : base(begin, end, kit)
        {
            this.Referent = r;
        }

        /// <summary>
        /// Сущность
        /// </summary>
        public Referent Referent { get; set; }

        public override Referent GetReferent() { return this.Referent; }

        public override string ToString()
        {
            // For example an entity shown as "X" gives "X [" plus the base text plus "]"; with no
            // entity "?" is used.
            return (this.Referent == null ? "?" : this.Referent.ToString()) + " [" + base.ToString() + "]";
        }
    }

    /// <summary>
    /// Тип написания числа
    /// </summary>
    public enum NumberSpellingType
    {
        Digit,
        Roman,
        Words,
        Age
    }

    /// <summary>
    /// Числовой токен
    /// </summary>
    public class NumberToken : MetaToken
    {
        public NumberToken(Token begin, Token end, string value, NumberSpellingType typ = NumberSpellingType.Digit, AnalysisKit kit = null) : base(begin, end, kit)
        {
            this.Value = value;
            this.Typ = typ;
        }

        /// <summary>
        /// Числовое значение (строкой)
        /// </summary>
        public string Value;
        public NumberSpellingType Typ;

        /// <summary>
        /// Целое значение (или null, если не помещается)
        /// </summary>
        public int? IntValue
        {
            // Any Value that does not parse as an int gives null, e.g. "2147483648" (too big) or
            // "12.5".
            get { int res; return int.TryParse(this.Value, out res) ? res : (int?)null; }
        }

        public override string ToString() { return this.Value; }
    }
}
