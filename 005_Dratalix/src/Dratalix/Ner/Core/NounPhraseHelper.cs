/*
 * Finds a noun phrase with no dictionary of adjectives: starting at a token, it collects
 * adjective-looking words and stops at the first following word that is not one, which becomes the
 * noun. A token counts as a word only if it is a letter text token outside the excluded dictionary
 * classes. It counts as an adjective if the dictionary marks it as a pronoun or if it has one of
 * the listed endings. If the scan ends without a usable noun token, the last adjective is taken as
 * the noun.
 */
using System;
using System.Collections.Generic;
using Dratalix.Morph;

namespace Dratalix.Ner.Core
{
    /// <summary>
    /// Атрибуты выделения именной группы
    /// </summary>
    [Flags]
    public enum NounPhraseParseAttr
    {
        No = 0,
        /// <summary>
        /// Может быть местоимением
        /// </summary>
        ParsePronouns = 1
    }

    /// <summary>
    /// Именная группа: прилагательные и существительное
    /// </summary>
    public class NounPhraseToken : MetaToken
    {
        public NounPhraseToken(Token begin, Token end) : base(begin, end)
        {
        }

        /// <summary>
        /// Существительное
        /// </summary>
        public MetaToken Noun { get; set; }
        /// <summary>
        /// Прилагательные
        /// </summary>
        public List<MetaToken> Adjectives = new List<MetaToken>();
    }

    /// <summary>
    /// Выделение именных групп. Словаря нет: прилагательное узнаётся по окончанию
    /// или по списку местоимений-прилагательных.
    /// </summary>
    public static class NounPhraseHelper
    {
        static readonly string[] m_AdjEndings = new string[] { "ЫЙ", "ИЙ", "ОЙ", "АЯ", "ЯЯ", "ОЕ", "ЕЕ", "ЫЕ", "ИЕ", "ОГО", "ЕГО", "ОМУ", "ЕМУ", "ЫМ", "ИМ", "УЮ", "ЮЮ", "ЫХ", "ИХ", "ЫМИ", "ИМИ", "ОЮ", "ЕЮ" };

        static bool _isWord(Token t)
        {
            if (!(t is TextToken) || !t.Chars.IsLetter)
                return false;
            MorphClass mc = t.GetMorphClassInDictionary();
            // Prepositions, conjunctions, misc words, personal pronouns and adverbs end a phrase;
            // other pronouns still count as words.
            return !mc.IsPreposition && !mc.IsConjunction && !mc.IsMisc && !mc.IsPersonalPronoun && !mc.IsAdverb;
        }

        static bool _isAdjective(Token t)
        {
            if (!_isWord(t))
                return false;
            if (t.GetMorphClassInDictionary().IsPronoun)
                return true;
            string term = (t as TextToken).Term;
            // Words under 4 letters are not judged by ending, so a 3-letter word such as 'МОЙ'
            // counts only if the dictionary marks it as a pronoun.
            if (term.Length < 4)
                return false;
            foreach (string e in m_AdjEndings)
                if (term.EndsWith(e, StringComparison.Ordinal))
                    return true;
            return false;
        }

        /// <summary>
        /// Выделить именную группу, начинающуюся с t (null, если не выделяется)
        /// </summary>
        public static NounPhraseToken TryParse(Token t, NounPhraseParseAttr attrs = NounPhraseParseAttr.No, int maxCharPos = 0, MetaToken noun = null)
        {
            if (!_isWord(t))
                return null;
            List<MetaToken> adjs = new List<MetaToken>();
            Token tt = t;
            for (; tt != null; tt = tt.Next)
            {
                if (maxCharPos > 0 && tt.EndChar > maxCharPos)
                    break;
                if (tt != t && (tt.IsNewlineBefore || !_isWord(tt)))
                    break;
                // A word is kept as an adjective only while another word follows on the same line,
                // so a final word is left for the noun: in 'НОВЫЙ БОЛЬШОЙ ДОМ' two adjectives are
                // collected and ДОМ becomes the noun.
                if (!_isAdjective(tt) || tt.Next == null || !_isWord(tt.Next) || tt.Next.IsNewlineBefore)
                    break;
                adjs.Add(new MetaToken(tt, tt));
            }
            // When the scan stops on no usable noun, the last adjective is taken back: for 'НОВЫЙ
            // ДОМ' with maxCharPos at the end of НОВЫЙ, ДОМ is cut off and НОВЫЙ becomes the noun
            // with no adjectives.
            if (tt == null || !_isWord(tt) || (tt != t && tt.IsNewlineBefore) || (maxCharPos > 0 && tt.EndChar > maxCharPos))
            {
                if (adjs.Count == 0)
                    return null;
                tt = adjs[adjs.Count - 1].BeginToken;
                adjs.RemoveAt(adjs.Count - 1);
            }
            // A lone pronoun is returned only with ParsePronouns, while a pronoun after adjectives
            // is always kept.
            if (tt.GetMorphClassInDictionary().IsPronoun && (attrs & NounPhraseParseAttr.ParsePronouns) == 0 && adjs.Count == 0)
                return null;
            NounPhraseToken res = new NounPhraseToken(t, tt) { Noun = new MetaToken(tt, tt) };
            res.Adjectives.AddRange(adjs);
            // The phrase takes its morphology from the noun token.
            res.Morph = new MorphCollection(tt.Morph);
            return res;
        }
    }
}
