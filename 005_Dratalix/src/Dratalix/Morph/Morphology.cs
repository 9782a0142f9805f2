// Заменитель морфологического словаря: словаря нет, слово само является своей нормальной формой.
// Известны только служебные слова (предлоги, союзы, местоимения, частицы и некоторые наречия)
// и правильные формы глаголов прошедшего времени единственного числа (по окончанию -л, -ла).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace Dratalix.Morph
{
    /// <summary>
    /// Морфологический анализ (заменитель)
    /// </summary>
    public static class Morphology
    {
        /// <summary>
        /// Maps an upper-case term to its word forms; it stays null until Initialize fills it and
        /// is never rebuilt afterwards.
        /// </summary>
        static Dictionary<string, List<MorphWordForm>> m_Words;

        /// <summary>
        /// Инициализация (формирует список служебных слов)
        /// </summary>
        public static void Initialize(MorphLang langs = null)
        {
            // Later calls return at once, so Process and CreateToken can call Initialize every
            // time.
            if (m_Words != null)
                return;
            Dictionary<string, List<MorphWordForm>> dic = new Dictionary<string, List<MorphWordForm>>();
            // слова:класс:род:число:падежи
            string[] data = new string[] {
                "В,ВО,НА,С,СО,К,КО,ПО,О,ОБ,ОБО,ОТ,ДО,ИЗ,ЗА,ПОД,НАД,ПРИ,ПРО,ДЛЯ,БЕЗ,ЧЕРЕЗ,ПЕРЕД,МЕЖДУ,У,ОКОЛО,ВОЗЛЕ,КРОМЕ,ПОСЛЕ,СРЕДИ,ВМЕСТО,ВОКРУГ,МИМО,ПРОТИВ,ВДОЛЬ,СКВОЗЬ,З,ВІД,БІЛЯ:p",
                "И,А,НО,ИЛИ,ДА,ЛИБО,ЧТО,ЧТОБЫ,КАК,ЕСЛИ,КОГДА,ХОТЯ,ПОКА,ТОЖЕ,ТАКЖЕ,ЗАТО,ОДНАКО,ПОТОМУ,ПОЭТОМУ,ЧЕМ,НИ,І,ТА,АЛЕ,АБО,ЩО,ЯК:c",
                "НЕ,ЖЕ,ЛИ,БЫ,Б,ВОТ,ДАЖЕ,ЛИШЬ,ТОЛЬКО,ВЕДЬ,УЖ,НУ,ДАВАЙ,НЕТ,ДА:m",
                "ЗДЕСЬ,ТАМ,ТУТ,ТЕПЕРЬ,ТОГДА,ОЧЕНЬ,ОПЯТЬ,СНОВА,ЕЩЕ,ЕЩЁ,УЖЕ,ТАК,ПОТОМ,СЕЙЧАС,ВСЕГДА,НИКОГДА,ТОЖЕ,СЮДА,ТУДА,ВДРУГ,ТИХО,ГРОМКО,БЫСТРО,МЕДЛЕННО,ДОЛГО,СКОРО:a",
                "ЭТОТ,ТОТ,КОТОРЫЙ,СВОЙ,МОЙ,ТВОЙ,НАШ,ВАШ,САМ,ВЕСЬ,КАЖДЫЙ,ТАКОЙ,КАКОЙ,ЧЕЙ,КТО,НИКТО,НИЧТО,КТО-ТО,ЧТО-ТО,СЕБЯ,СЕБЕ,СОБОЙ:r",
                "ДАННЫЙ:r",
                "Я:P:0:1:0", "ТЫ:P:0:1:0", "МЫ:P:0:2:0", "ВЫ:P:0:2:0", "ОНИ:P:0:2:0",
                "ОН:P:1:1:0", "ОНА:P:2:1:0", "ОНО:P:4:1:0",
                "МЕНЯ,ТЕБЯ:P:0:1:1,3", "МНЕ,ТЕБЕ:P:0:1:2,5", "МНОЙ,ТОБОЙ:P:0:1:4",
                "НАС,ВАС:P:0:2:1,3,5", "НАМ,ВАМ:P:0:2:2", "НАМИ,ВАМИ:P:0:2:4",
                "ЕГО,НЕГО:P:5:1:1,3", "ЕМУ,НЕМУ:P:5:1:2", "ИМ,НИМ:P:5:1:4", "НЕМ,НЁМ:P:5:1:5",
                "ЕЕ,ЕЁ,НЕЕ,НЕЁ:P:2:1:1,3", "ЕЙ,НЕЙ:P:2:1:2,4,5", "ЕЮ,НЕЮ:P:2:1:4",
                "ИХ,НИХ:P:0:2:1,3", "ИМИ,НИМИ:P:0:2:4"
            };
            // Each entry gives words and a class letter (p preposition, c conjunction, m misc, a
            // adverb, r pronoun, P personal pronoun), and for pronouns also gender, number and
            // case bit indexes; "МЕНЯ,ТЕБЯ:P:0:1:1,3" gives two singular forms with no gender and
            // Case Value 2|8 = 10, genitive and accusative.
            foreach (string d in data)
            {
                string[] pp = d.Split(':');
                foreach (string w in pp[0].Split(','))
                {
                    MorphWordForm wf = new MorphWordForm() { NormalCase = w, NormalFull = w, IsInDictionary = true };
                    // A word counts as RU when it is Cyrillic and holds none of І, Ї, Є, Ґ, and as
                    // UA otherwise, so "ВІД" becomes UA.
                    wf.Language = LanguageHelper.IsCyrillic(w) && "ІЇЄҐ".IndexOfAny(w.ToCharArray()) < 0 ? MorphLang.RU : MorphLang.UA;
                    switch (pp[1])
                    {
                        case "p": wf.Class.IsPreposition = true; break;
                        case "c": wf.Class.IsConjunction = true; break;
                        case "m": wf.Class.IsMisc = true; break;
                        case "a": wf.Class.IsAdverb = true; break;
                        case "r": wf.Class.IsPronoun = true; break;
                        case "P": wf.Class.IsPronoun = true; wf.Class.IsPersonalPronoun = true; break;
                    }
                    if (pp.Length > 2)
                    {
                        // Gender and number are cast straight from the numbers, so 5 means
                        // Masculine|Neuter for "ЕГО"; an entry that gives a gender must also give
                        // number and cases, or the indexing and parsing here throw.
                        wf.Gender = (MorphGender)short.Parse(pp[2]);
                        wf.Number = (MorphNumber)short.Parse(pp[3]);
                        foreach (string c in pp[4].Split(','))
                            wf.Case.Value |= (short)(1 << int.Parse(c));
                        // NormalCase becomes the nominative pronoun, while NormalFull keeps the
                        // word as written.
                        wf.NormalCase = _normalPronoun(w, wf);
                    }
                    List<MorphWordForm> li;
                    // A word listed in several entries, such as "ДА" (conjunction and misc) or
                    // "ТОЖЕ", collects one form per entry under the same key.
                    if (!dic.TryGetValue(w, out li))
                        dic.Add(w, li = new List<MorphWordForm>());
                    li.Add(wf);
                }
            }
            m_Words = dic;
        }

        /// <summary>
        /// Picks the nominative from number, gender and first letter: "ИХ" is plural and found in
        /// "ЕГОИХНИХИМИНИМИ", giving "ОНИ"; "НАС" starts with "Н", giving "МЫ"; "ЕЁ" is feminine,
        /// giving "ОНА"; "ЕГО" has gender 5, giving "ОН"; genderless "МЕНЯ" starts with "М", giving
        /// "Я", and "ТЕБЕ" gives "ТЫ".
        /// </summary>
        static string _normalPronoun(string w, MorphWordForm wf)
        {
            if (wf.Case.IsNominative)
                return w;
            if (wf.Number == MorphNumber.Plural)
                return "ЕГОИХНИХИМИНИМИ".Contains(w) ? "ОНИ" : (w.StartsWith("Н", StringComparison.Ordinal) ? "МЫ" : "ВЫ");
            if (wf.Gender == MorphGender.Feminie)
                return "ОНА";
            if (wf.Gender != MorphGender.Undefined)
                return "ОН";
            return w.StartsWith("М", StringComparison.Ordinal) ? "Я" : "ТЫ";
        }

        /// <summary>
        /// Разбить текст на слова и получить их словоформы
        /// </summary>
        /// <param name="text">текст</param>
        /// <param name="lang">язык (не используется)</param>
        /// <param name="progress">индикатор прогресса (не используется)</param>
        public static List<MorphToken> Process(string text, MorphLang lang = null, ProgressChangedEventHandler progress = null)
        {
            // A null text gives null rather than an empty list.
            if (text == null)
                return null;
            Initialize();
            List<MorphToken> res = new List<MorphToken>();
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (char.IsWhiteSpace(ch) || char.IsControl(ch))
                    continue;
                // j ends as the token's last index, inclusive; a character that is not a letter,
                // digit, space or control character becomes a one-character token.
                int j = i;
                if (char.IsLetter(ch))
                {
                    // слово, возможно с ударениями и апострофом внутри
                    for (j = i + 1; j < text.Length; j++)
                    {
                        char c = text[j];
                        // The combining acute accent U+0301 stays inside the word; CreateToken
                        // removes it from Term.
                        if (char.IsLetter(c) || c == '\u0301')
                            continue;
                        // An apostrophe (' or ’) stays inside the word only when the next
                        // character is a letter that LanguageHelper.IsCyrillicChar accepts;
                        // otherwise the word ends before it.
                        if ((c == '\'' || c == '’') && j + 1 < text.Length && char.IsLetter(text[j + 1]) && LanguageHelper.IsCyrillicChar(text[j + 1]))
                            continue;
                        break;
                    }
                    j--;
                }
                else if (char.IsDigit(ch))
                {
                    for (j = i + 1; j < text.Length && char.IsDigit(text[j]); j++) { }
                    j--;
                }
                // For "Москва, 25%" this yields "Москва" (0..5), "," (6..6), "25" (8..9) and "%"
                // (10..10); letter runs never absorb digits, so "abc123" gives two tokens.
                res.Add(CreateToken(text.Substring(i, j - i + 1), i, j));
                // i jumps to the token's last index, and the loop's i++ then moves past it.
                i = j;
            }
            return res;
        }

        /// <summary>
        /// Создать слово со словоформами
        /// </summary>
        public static MorphToken CreateToken(string word, int begin, int end)
        {
            Initialize();
            // The stress mark is dropped before upper-casing, so the forms with and without the
            // accent share a Term and a dictionary key, while CharInfo is built from the word as
            // written.
            string term = word.Replace("\u0301", "").ToUpper();
            MorphToken mt = new MorphToken() { BeginChar = begin, EndChar = end, Term = term, CharInfo = CharsInfo.Create(word) };
            // Cyrillic with any of І, Ї, Є, Ґ gives UA, other Cyrillic gives RU, and Latin gives
            // EN; anything else keeps the empty MorphLang.
            if (mt.CharInfo.IsCyrillicLetter)
                mt.Language = term.IndexOfAny("ІЇЄҐ".ToCharArray()) >= 0 ? MorphLang.UA : MorphLang.RU;
            else if (mt.CharInfo.IsLatinLetter)
                mt.Language = MorphLang.EN;
            // Digits and punctuation return with no word forms.
            if (!mt.CharInfo.IsLetter)
                return mt;
            List<MorphWordForm> li;
            if (m_Words.TryGetValue(term, out li))
            {
                foreach (MorphWordForm wf in li)
                    mt.WordForms.Add(wf);
            }
            else
            {
                // Only all-lower-case Cyrillic words are tried as past-tense verbs, so a
                // capitalised "Сказал" stays a plain form.
                MorphWordForm verb = mt.CharInfo.IsAllLower && mt.CharInfo.IsCyrillicLetter ? _pastVerb(term) : null;
                // In the fallback form the term is its own normal form, Class is empty and
                // IsInDictionary is false.
                mt.WordForms.Add(verb ?? new MorphWordForm() { NormalCase = term, NormalFull = term, Language = mt.Language });
            }
            return mt;
        }

        // существительные с такими же окончаниями, как у глаголов прошедшего времени
        static readonly HashSet<string> m_NotVerbs = new HashSet<string>(("ОТДЕЛ РАЗДЕЛ ПРЕДЕЛ ЗАЛ ВОКЗАЛ КАНАЛ ЖУРНАЛ СИГНАЛ КАПИТАЛ МАТЕРИАЛ ФИНАЛ ИДЕАЛ " +
            "ПЕРСОНАЛ ФИЛИАЛ ГЕНЕРАЛ АДМИРАЛ ОРИГИНАЛ ИНТЕРВАЛ ПОДВАЛ ПЕРЕВАЛ СТУЛ ГУЛ КАРАУЛ ТЫЛ ПЫЛ ШКОЛА СИЛА ДЕЛА СКАЛА СТРЕЛА ПЧЕЛА " +
            "ПИЛА ЖИЛА ШКАЛА МОГИЛА ЮЛА").Split(' '));

        /// <summary>
        /// Форма глагола прошедшего времени единственного числа по окончанию (СКАЗАЛ, СКАЗАЛА, УЛЫБНУЛСЯ), иначе null
        /// </summary>
        static MorphWordForm _pastVerb(string term)
        {
            // Reflexive endings are stripped first, so "УЛЫБНУЛСЯ" is tested as "УЛЫБНУЛ" (У
            // before Л, so masculine), while NormalCase keeps the full term.
            string s = term.EndsWith("СЯ", StringComparison.Ordinal) || term.EndsWith("СЬ", StringComparison.Ordinal) ? term.Substring(0, term.Length - 2) : term;
            MorphGender gen;
            // Masculine needs at least three letters ending in Л after one of А, Я, Е, И, Ы, У, or
            // an ending in ШЁЛ or ШЕЛ; feminine needs at least four letters ending in ЛА after one
            // of those vowels or О, or an ending in ШЛА, so "ПРИШЛА" passes through ШЛА.
            if (s.Length >= 3 && s.EndsWith("Л", StringComparison.Ordinal) && ("АЯЕИЫУ".IndexOf(s[s.Length - 2]) >= 0 || s.EndsWith("ШЁЛ", StringComparison.Ordinal) || s.EndsWith("ШЕЛ", StringComparison.Ordinal)))
                gen = MorphGender.Masculine;
            else if (s.Length >= 4 && s.EndsWith("ЛА", StringComparison.Ordinal) && ("АЯЕИЫУО".IndexOf(s[s.Length - 3]) >= 0 || s.EndsWith("ШЛА", StringComparison.Ordinal)))
                gen = MorphGender.Feminie;
            else
                return null;
            // Feminine forms are also checked with the final А removed, so "ЗАЛА" is rejected
            // through "ЗАЛ", while "ШКОЛА" is rejected directly.
            if (m_NotVerbs.Contains(s) || (gen == MorphGender.Feminie && m_NotVerbs.Contains(s.Substring(0, s.Length - 1))))
                return null;
            // Verb forms are always singular RU with IsInDictionary set.
            MorphWordForm res = new MorphWordForm() { NormalCase = term, NormalFull = term, IsInDictionary = true, Gender = gen, Number = MorphNumber.Singular, Language = MorphLang.RU };
            res.Class.IsVerb = true;
            return res;
        }
    }

    /// <summary>
    /// Группа однокоренных слов толкового словаря (заменитель: словаря нет)
    /// </summary>
    public class DerivateGroup
    {
        public List<DerivateWord> Words = new List<DerivateWord>();
    }

    /// <summary>
    /// Слово группы однокоренных
    /// </summary>
    public class DerivateWord
    {
        public string Spelling;
    }

    /// <summary>
    /// Толковый словарь (заменитель: словаря нет, однокоренные слова не находятся)
    /// </summary>
    public static class Explanatory
    {
        public static List<DerivateGroup> FindDerivates(string word, bool tryVariants = true, MorphLang lang = null)
        {
            // Returns null for every input, so callers must handle null rather than an empty list.
            return null;
        }
    }
}
