/*
 * Finds organization type words and organization numbers in a token stream without a dictionary.
 * The first time TryAttach runs, _init expands m_Data into one TypeItem per spelling, and every
 * spelling maps to its canonical lower-case type and profile. TryAttach then tries the items
 * longest first and matches each word either exactly or as its stem plus an ending from a fixed
 * list. OrgItemNumberToken recognizes "№ 5"-style numbers after a type, and OrgOwnershipHelper
 * decides whether one organization can be placed above another.
 */
using System;
using System.Collections.Generic;
using Dratalix.Ner.Core;

namespace Dratalix.Ner.Org.Internal
{
    /// <summary>
    /// Тип организации или подразделения ("ООО", "компания", "отдел" ...)
    /// </summary>
    class OrgItemTypeToken : MetaToken
    {
        public OrgItemTypeToken(Token begin, Token end) : base(begin, end)
        {
        }

        /// <summary>
        /// Тип в нижнем регистре
        /// </summary>
        public string Typ;
        /// <summary>
        /// Номер, если есть
        /// </summary>
        public string Number;
        /// <summary>
        /// Это подразделение
        /// </summary>
        public bool IsDep;
        /// <summary>
        /// Taken from the profile letter of the matched m_Data entry.
        /// </summary>
        public OrgProfile Profile;

        class TypeItem
        {
            public string[] Words;
            /// <summary>
            /// Основы слов (null - слово сравнивается только целиком)
            /// </summary>
            public string[] Stems;
            public string Typ;
            public OrgProfile Profile;
        }

        /// <summary>
        /// Null until _init builds it on the first TryAttach call.
        /// </summary>
        static List<TypeItem> m_Types;

        // тип[/синоним...]:профиль; первое написание - каноническое
        static readonly string[] m_Data = new string[] {
            "ООО/ОБЩЕСТВО С ОГРАНИЧЕННОЙ ОТВЕТСТВЕННОСТЬЮ/ТОВ/ТОВАРИСТВО З ОБМЕЖЕНОЮ ВІДПОВІДАЛЬНІСТЮ:E",
            "ОАО/ОТКРЫТОЕ АКЦИОНЕРНОЕ ОБЩЕСТВО:E", "ЗАО/ЗАКРЫТОЕ АКЦИОНЕРНОЕ ОБЩЕСТВО:E", "ПАО/ПУБЛИЧНОЕ АКЦИОНЕРНОЕ ОБЩЕСТВО:E",
            "АО/АКЦИОНЕРНОЕ ОБЩЕСТВО:E", "ФГУП:E", "МУП:E", "НКО:E",
            "КОМПАНИЯ:E", "КОРПОРАЦИЯ:E", "ПРЕДПРИЯТИЕ:E", "КОМБИНАТ:E", "ЗАВОД:E", "ФАБРИКА:E", "ОБЪЕДИНЕНИЕ:E", "КОНЦЕРН:E",
            "ХОЛДИНГ:E", "АГЕНТСТВО:E", "ФОНД:E", "ТОВАРИЩЕСТВО:E", "КООПЕРАТИВ:E", "КОМПАНІЯ:E", "ПІДПРИЄМСТВО:E",
            "БАНК:F", "БИРЖА:F",
            "УНИВЕРСИТЕТ:S", "ИНСТИТУТ:S", "АКАДЕМИЯ:S", "ШКОЛА:S", "ЛИЦЕЙ:S", "ГИМНАЗИЯ:S", "КОЛЛЕДЖ:S", "ТЕХНИКУМ:S", "УЧИЛИЩЕ:S",
            "ДЕТСКИЙ САД:S", "УНІВЕРСИТЕТ:S", "ІНСТИТУТ:S", "АКАДЕМІЯ:S",
            "МИНИСТЕРСТВО:G", "ПРАВИТЕЛЬСТВО:G", "АДМИНИСТРАЦИЯ:G", "МЭРИЯ:G", "ИНСПЕКЦИЯ:G", "КОМИТЕТ:G", "СУД:G", "МІНІСТЕРСТВО:G",
            "ОТДЕЛ:U", "ДЕПАРТАМЕНТ:U", "УПРАВЛЕНИЕ:U", "ЛАБОРАТОРИЯ:U", "КАФЕДРА:U", "СЕКТОР:U", "СЛУЖБА:U", "ФИЛИАЛ:U",
            "ОТДЕЛЕНИЕ:U", "ЦЕХ:U", "ФАКУЛЬТЕТ:U", "ДИРЕКЦИЯ:U", "БЮРО:U", "ГРУППА:U", "ПРЕДСТАВИТЕЛЬСТВО:U",
            "ВІДДІЛ:U", "УПРАВЛІННЯ:U", "ЛАБОРАТОРІЯ:U", "ФІЛІЯ:U", "ВІДДІЛЕННЯ:U"
        };

        static void _init()
        {
            if (m_Types != null)
                return;
            List<TypeItem> res = new List<TypeItem>();
            foreach (string d in m_Data)
            {
                string[] pp = d.Split(':');
                string[] vars = pp[0].Split('/');
                // U, F, S and G select Unit, Finance, Education and State; any other letter, such
                // as E, gives Enterprise.
                OrgProfile prof = pp[1] == "U" ? OrgProfile.Unit : (pp[1] == "F" ? OrgProfile.Finance : (pp[1] == "S" ? OrgProfile.Education : (pp[1] == "G" ? OrgProfile.State : OrgProfile.Enterprise)));
                foreach (string v in vars)
                {
                    string[] words = v.Split(' ');
                    // Typ always comes from the first spelling, so "ТОВ" is reported as "ооо".
                    res.Add(new TypeItem() { Words = words, Stems = Array.ConvertAll(words, _stem), Typ = vars[0].ToLower(), Profile = prof });
                }
            }
            // длинные варианты проверяются первыми
            res.Sort((a, b) => b.Words.Length.CompareTo(a.Words.Length));
            // The list is published only after it is fully built and sorted.
            m_Types = res;
        }

        /// <summary>
        /// The empty ending lets a bare stem match as well.
        /// </summary>
        static readonly string[] m_Endings = new string[] { "", "А", "Я", "У", "Ю", "Е", "И", "Ы", "ОЙ", "ЕЙ", "ОМ", "ЕМ", "АМ", "ЯМ", "АХ", "ЯХ", "АМИ", "ЯМИ", "ОВ", "ЕВ", "Ь", "Й", "О", "ИЮ", "ИИ", "ИЯ", "ИЕЙ", "ИЕ", "ИЕМ", "ИЙ", "ИЯМ", "ИЯХ", "ИЯМИ", "ІЇ", "ІЮ" };

        /// <summary>
        /// Основа слова типа без конечных гласных (null - короткое слово сравнивается только целиком)
        /// </summary>
        static string _stem(string word)
        {
            // Words shorter than four letters get no stem and must match exactly; for example,
            // "ООО" has no stem.
            if (word.Length < 4 || word.ToUpper() != word)
                return null;
            string stem = word;
            // Trailing vowels are cut while more than three letters remain: "КОМПАНИЯ" becomes
            // "КОМПАН", so "КОМПАНИИ" matches with the ending "ИИ".
            while (stem.Length > 3 && ("АЕИОУЫЭЮЯЬЙІЇЄ".IndexOf(stem[stem.Length - 1]) >= 0))
                stem = stem.Substring(0, stem.Length - 1);
            return stem;
        }

        /// <summary>
        /// Слово текста - форма слова типа: основа та же, окончание из списка (словаря нет)
        /// </summary>
        static bool _isForm(Token t, string word, string stem)
        {
            TextToken tt = t as TextToken;
            // Tokens that are not text, or are not letters, never match.
            if (tt == null || !tt.Chars.IsLetter)
                return false;
            string term = tt.Term;
            if (term == word)
                return true;
            // A word without a stem can match only by equality.
            if (stem == null || !term.StartsWith(stem, StringComparison.Ordinal))
                return false;
            return Array.IndexOf(m_Endings, term.Substring(stem.Length)) >= 0;
        }

        /// <summary>
        /// Выделить тип, начинающийся с t
        /// </summary>
        /// <param name="t">токен</param>
        /// <param name="canBeFirstLetterLower">тип может быть написан с маленькой буквы</param>
        public static OrgItemTypeToken TryAttach(Token t, bool canBeFirstLetterLower)
        {
            if (!(t is TextToken) || !t.Chars.IsLetter)
                return null;
            // A token in all lower case is rejected unless the caller allows a lower-case type.
            if (!canBeFirstLetterLower && t.Chars.IsAllLower)
                return null;
            _init();
            foreach (TypeItem it in m_Types)
            {
                Token tt = t;
                Token end = null;
                // Single words of up to four letters outside Unit are treated as abbreviations,
                // for example "ООО" or "ФГУП", except for the four words listed.
                bool abbr = it.Words.Length == 1 && it.Words[0].Length <= 4 && it.Profile != OrgProfile.Unit && it.Words[0] != "БАНК" && it.Words[0] != "СУД" && it.Words[0] != "ЦЕХ" && it.Words[0] != "ФОНД";
                for (int i = 0; i < it.Words.Length; i++, tt = tt.Next)
                {
                    // A type of several words may not cross a line break; on a mismatch the loop
                    // moves on to the next TypeItem.
                    if (tt == null || !_isForm(tt, it.Words[i], it.Stems[i]) || (i > 0 && tt.IsNewlineBefore))
                        break;
                    end = tt;
                    // The match ends and the check below runs only after the last word of the
                    // item.
                    if (i < it.Words.Length - 1)
                        continue;
                    // аббревиатура пишется большими буквами
                    if (abbr && !t.Chars.IsAllUpper)
                        break;
                    // The first item that fully matches wins, which is why longer items are sorted
                    // first; Number is left unset here.
                    return new OrgItemTypeToken(t, end) { Typ = it.Typ, Profile = it.Profile, IsDep = it.Profile == OrgProfile.Unit };
                }
            }
            return null;
        }

        public override string ToString()
        {
            return string.Format("{0}{1} {2}", this.IsDep ? "dep: " : "", this.Typ, this.Number);
        }
    }

    /// <summary>
    /// Номер организации или подразделения ("№ 5", "N 5", "номер 5")
    /// </summary>
    class OrgItemNumberToken : MetaToken
    {
        public OrgItemNumberToken(Token begin, Token end) : base(begin, end)
        {
        }

        /// <summary>
        /// Номер
        /// </summary>
        public string Number;

        /// <summary>
        /// Выделить номер, начинающийся с t
        /// </summary>
        /// <param name="t">токен</param>
        /// <param name="canBePureNumber">номер может быть просто числом</param>
        /// <param name="typ">тип, после которого стоит номер (может быть null)</param>
        public static OrgItemNumberToken TryAttach(Token t, bool canBePureNumber, OrgItemTypeToken typ)
        {
            if (t == null)
                return null;
            // A bare number is accepted only when the caller allows it, a type comes before it,
            // and it has fewer than two whitespaces before it.
            if (t is NumberToken)
            {
                if (canBePureNumber && typ != null && t.WhitespacesBeforeCount < 2)
                    return new OrgItemNumberToken(t, t) { Number = (t as NumberToken).Value };
                return null;
            }
            // The accepted markers are "№", "N" and "НОМЕР", optionally followed by a dot, as in
            // "N. 5".
            if (!t.IsChar('№') && !t.IsValue("N") && !t.IsValue("НОМЕР"))
                return null;
            Token tt = t.Next;
            if (tt != null && tt.IsChar('.'))
                tt = tt.Next;
            // The number must come with at most one whitespace before it.
            if (!(tt is NumberToken) || tt.WhitespacesBeforeCount > 1)
                return null;
            return new OrgItemNumberToken(t, tt) { Number = (tt as NumberToken).Value };
        }

        public override string ToString()
        {
            return "№" + this.Number;
        }
    }

    /// <summary>
    /// Правила подчинённости организаций
    /// </summary>
    static class OrgOwnershipHelper
    {
        /// <summary>
        /// Может ли higher быть вышестоящей для lower: lower - подразделение, и подчинение не даёт цикла
        /// </summary>
        /// <param name="robust">строго: подразделение не подчиняется подразделению</param>
        public static bool CanBeHigher(OrganizationReferent higher, OrganizationReferent lower, bool robust)
        {
            // Null arguments and self-subordination are rejected.
            if (higher == null || lower == null || higher == lower)
                return false;
            // Only a unit can have a higher organization.
            if (!lower.Profiles.Contains(OrgProfile.Unit))
                return false;
            if (robust && higher.Profiles.Contains(OrgProfile.Unit))
                return false;
            // The chain above higher is walked; if lower is already above higher, the link would
            // form a cycle. For example, with D1.Higher equal to D2, CanBeHigher(D1, D2) is false.
            for (OrganizationReferent h = higher; h != null; h = h.Higher)
                if (h == lower)
                    return false;
            return true;
        }
    }
}
