/*
 * Wraps one morphological token as a word or symbol in the token chain, copying its upper-case
 * term, character info and word forms. Comparisons and normal forms are answered from the term,
 * from the lemma taken from the first word form, and from the normal cases of all word forms.
 */
using System;
using System.Collections.Generic;
using Dratalix.Morph;
using Dratalix.Ner.Core;

namespace Dratalix.Ner
{
    /// <summary>
    /// Входной токен (слово или символ)
    /// </summary>
    public class TextToken : Token
    {
        public TextToken(MorphToken source, AnalysisKit kit) : base(kit, source.BeginChar, source.EndChar)
        {
            this.Term = source.Term;
            this.Chars = source.CharInfo;
            // With no word forms the lemma is the term itself, so GetLemma and IsValue still have
            // a value to compare.
            this.Lemma = source.WordForms.Count > 0 ? source.WordForms[0].NormalCase : source.Term;
            this.Morph = new MorphCollection();
            foreach (MorphWordForm wf in source.WordForms)
                this.Morph.AddItem(wf);
            // With no word forms nothing else records the language, so it is copied from the
            // source token.
            if (source.WordForms.Count == 0)
                this.Morph.Language = source.Language;
        }

        /// <summary>
        /// Текст в верхнем регистре
        /// </summary>
        public string Term;
        /// <summary>
        /// Лемма (нормальная форма)
        /// </summary>
        public string Lemma;

        public string GetLemma() { return this.Lemma ?? this.Term; }

        public override bool IsChar(char ch)
        {
            // Term is upper case, so ch is upper-cased first: IsChar('a') is true for the term
            // "A".
            return this.Term.Length == 1 && this.Term[0] == char.ToUpper(ch);
        }

        public override bool IsCharOf(string chars)
        {
            // Letters and digits never match, even when they are listed in chars.
            return this.Term.Length == 1 && !char.IsLetterOrDigit(this.Term[0]) && chars.IndexOf(this.Term[0]) >= 0;
        }

        public override bool IsValue(string term, string termUa = null)
        {
            if (term != null && (this.Term == term || this.Lemma == term))
                return true;
            if (termUa != null && (this.Term == termUa || this.Lemma == termUa))
                return true;
            // Beyond term and lemma, a word form whose normal case equals either variant also
            // matches.
            foreach (MorphBaseInfo it in this.Morph.Items)
            {
                MorphWordForm wf = it as MorphWordForm;
                if (wf != null && wf.NormalCase != null && (wf.NormalCase == term || wf.NormalCase == termUa))
                    return true;
            }
            return false;
        }

        public override MorphClass GetMorphClassInDictionary()
        {
            MorphClass res = new MorphClass();
            // Unites the classes of dictionary word forms only; the result is an empty class when
            // there are none.
            foreach (MorphBaseInfo it in this.Morph.Items)
                if ((it is MorphWordForm) && (it as MorphWordForm).IsInDictionary)
                    res |= it.Class;
            return res;
        }

        public override string GetNormalCaseText(MorphClass mc = null, MorphNumber num = MorphNumber.Undefined, MorphGender gen = MorphGender.Undefined, bool keepChars = false)
        {
            string res = this.Term;
            foreach (MorphBaseInfo it in this.Morph.Items)
            {
                MorphWordForm wf = it as MorphWordForm;
                if (wf == null || wf.NormalCase == null)
                    continue;
                // The first word form with a normal case whose class overlaps mc wins; if no word
                // form qualifies, the term is returned.
                if (mc != null && !mc.IsUndefined && (wf.Class & mc).IsUndefined)
                    continue;
                res = wf.NormalCase;
                break;
            }
            if (keepChars)
            {
                // Restores the source case: a capitalised word whose normal case is "PARIS" gives
                // "Paris", and an all-lower word gives "paris"; any other case stays upper.
                if (this.Chars.IsAllLower)
                    res = res.ToLower();
                else if (this.Chars.IsCapitalUpper && res.Length > 1)
                    res = res.Substring(0, 1) + res.Substring(1).ToLower();
            }
            return res;
        }

        public override string ToString()
        {
            return this.Term;
        }
    }
}
