/*
 * Links character mentions to nearby words. FindNearVerb looks for a past-tense verb in the same
 * sentence that agrees in gender. FindByName reads the named character carried by a referent
 * token. FindAnafor resolves a possessive pronoun to the nearest preceding character of matching
 * gender. Verbs the morphology dictionary does not know are recognized by their -Л/-ЛА/-ЛО/-ЛИ
 * endings in _verbGender. There a null result means "not a verb", and Undefined means a verb
 * without gender.
 */
using System;
using System.Collections.Generic;
using Dratalix.Morph;
using Dratalix.Ner.Core;

namespace Dratalix.Ner.Literature.Internal
{
    /// <summary>
    /// Поиск глаголов, имён и антецедентов местоимений рядом с упоминаниями персонажей
    /// </summary>
    static class LitHelper
    {
        /// <summary>
        /// Род глагола прошедшего времени по окончанию (словаря нет): СКАЗАЛ, СКАЗАЛА, СКАЗАЛО;
        /// null - не глагол
        /// </summary>
        static MorphGender? _verbGender(Token t)
        {
            TextToken tt = t as TextToken;
            if (tt == null || !tt.Chars.IsLetter || !tt.Chars.IsAllLower || tt.Term.Length < 4)
                return null;
            // Dictionary verbs take their gender from the morphology. Any other dictionary word is
            // treated as not a verb.
            if (tt.GetMorphClassInDictionary().IsVerb)
                return tt.Morph.Gender;
            if (!tt.GetMorphClassInDictionary().IsUndefined)
                return null;
            string s = tt.Term;
            // Reflexive СЯ/СЬ is stripped first, so УЛЫБНУЛАСЬ becomes УЛЫБНУЛА and reads as
            // feminine. ПОШЛА is caught by the ШЛА check even though no vowel precedes its Л.
            if (s.EndsWith("СЯ", StringComparison.Ordinal) || s.EndsWith("СЬ", StringComparison.Ordinal))
                s = s.Substring(0, s.Length - 2);
            if (s.Length < 3)
                return null;
            if (s.EndsWith("Л", StringComparison.Ordinal) && LanguageHelper.IsCyrillicVowel(s[s.Length - 2]) || s.EndsWith("ШЕЛ", StringComparison.Ordinal) || s.EndsWith("ШЁЛ", StringComparison.Ordinal))
                return MorphGender.Masculine;
            if (s.EndsWith("ЛА", StringComparison.Ordinal) && (LanguageHelper.IsCyrillicVowel(s[s.Length - 3]) || s.EndsWith("ШЛА", StringComparison.Ordinal)))
                return MorphGender.Feminie;
            if (s.EndsWith("ЛО", StringComparison.Ordinal) && LanguageHelper.IsCyrillicVowel(s[s.Length - 3]))
                return MorphGender.Neuter;
            // Plural ЛИ forms return Undefined: a verb was found but it has no gender, and _agrees
            // accepts it for any character.
            if (s.EndsWith("ЛИ", StringComparison.Ordinal) && LanguageHelper.IsCyrillicVowel(s[s.Length - 3]))
                return MorphGender.Undefined;
            return null;
        }

        /// <summary>
        /// Глагол рядом с t в том же предложении (до или после), согласованный с родом gen
        /// </summary>
        public static TextToken FindNearVerb(Token t, MorphGender gen)
        {
            if (t == null)
                return null;
            int cou = 0;
            // Looks at most four tokens ahead and three back, never across . ! ? ; : or a line
            // break. The first verb-like word decides: if it disagrees, null is returned and the
            // search goes no further.
            for (Token tt = t.Next; tt != null && cou < 4; tt = tt.Next, cou++)
            {
                if (tt.IsCharOf(".!?;:") || tt.IsNewlineBefore)
                    break;
                MorphGender? g = _verbGender(tt);
                if (g != null)
                    return _agrees(g.Value, gen) ? tt as TextToken : null;
            }
            cou = 0;
            for (Token tt = t.Previous; tt != null && cou < 3; tt = tt.Previous, cou++)
            {
                if (tt.IsCharOf(".!?;:") || tt.IsNewlineAfter)
                    break;
                MorphGender? g = _verbGender(tt);
                if (g != null)
                    return _agrees(g.Value, gen) ? tt as TextToken : null;
            }
            return null;
        }

        static bool _agrees(MorphGender verb, MorphGender gen)
        {
            // Genders are flags. Undefined on either side agrees; otherwise the two must share a
            // bit, so a neuter СКАЗАЛО does not agree with a masculine character.
            return gen == MorphGender.Undefined || verb == MorphGender.Undefined || (verb & gen) != MorphGender.Undefined;
        }

        /// <summary>
        /// Имя персонажа, стоящее прямо в t ("старик Иван"); gen - его род
        /// </summary>
        public static Token FindByName(Token t, out MorphGender gen)
        {
            gen = MorphGender.Undefined;
            ReferentToken rt = t as ReferentToken;
            if (rt == null)
                return null;
            CharacterVariant cv = rt.Referent as CharacterVariant;
            if (cv != null)
            {
                // A variant that begins with an attribute, such as старик alone, is not a named
                // character.
                if (cv.Items.Count == 0 || cv.Items[0].IsAttr)
                    return null;
                gen = cv.Gender;
                return t;
            }
            CharacterEx ce = rt.Referent as CharacterEx;
            if (ce == null || ce.Names.Count == 0 || ce.Typ == CharacterExType.FirstPerson)
                return null;
            gen = ce.Gender;
            return t;
        }

        /// <summary>
        /// Ближайший предшествующий персонаж (не раньше minBeginChar), согласованный по роду
        /// с местоимением anaforRef
        /// </summary>
        public static CharacterEx FindAnafor(Token t, Token anaforRef, int minBeginChar)
        {
            if (t == null || anaforRef == null)
                return null;
            // A pronoun without gender resolves to nothing.
            MorphGender gen = anaforRef.Morph.Gender;
            if (gen == MorphGender.Undefined)
                return null;
            int cou = 0;
            // Scans back at most 200 tokens and never before minBeginChar. When Real is set, that
            // record is checked instead. First-person and genderless characters are skipped, so
            // the nearest gender-compatible character wins.
            for (Token tt = t.Previous; tt != null && tt.BeginChar >= minBeginChar && cou < 200; tt = tt.Previous, cou++)
            {
                CharacterEx ce = tt.GetReferent() as CharacterEx;
                if (ce == null)
                    continue;
                if (ce.Real != null)
                    ce = ce.Real;
                if (ce.Typ == CharacterExType.FirstPerson || ce.Gender == MorphGender.Undefined)
                    continue;
                if ((ce.Gender & gen) != MorphGender.Undefined)
                    return ce;
            }
            return null;
        }
    }
}
