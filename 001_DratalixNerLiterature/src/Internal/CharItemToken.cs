/*
 * Recognizes the pieces of a character mention in Russian text without a name dictionary.
 * TryParseList is the entry point: it tries an attribute word only at the first position, then up
 * to three names, and drops trailing pieces that need a name after them. Attributes come from a
 * fixed word table, built once into m_Attrs and matched by exact word or by stem plus noun ending.
 * Names are capitalized Cyrillic words that the morphology dictionary does not know and that are
 * not attributes. Patronymic-looking words are accepted at once; other names need support from
 * capitalization statistics computed once per AnalysisKit. Case and gender of names are guessed
 * from endings and stored as synthetic word forms.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Dratalix.Morph;
using Dratalix.Ner.Core;
using Dratalix.Ner.Person;

namespace Dratalix.Ner.Literature.Internal
{
    /// <summary>
    /// Тип элемента персонажа
    /// </summary>
    enum CharItemType
    {
        Undefined,
        /// <summary>
        /// Имя, фамилия, отчество или инициал
        /// </summary>
        Name,
        /// <summary>
        /// Атрибут (старик, собака, господин ...)
        /// </summary>
        Attr
    }

    /// <summary>
    /// Подтип атрибута
    /// </summary>
    enum CharItemAttrSubtype
    {
        Undefined,
        /// <summary>
        /// Эмоциональная оценка (бедняга, негодяй)
        /// </summary>
        Emotion,
        /// <summary>
        /// Обращение перед именем (господин, мистер)
        /// </summary>
        Mister,
        /// <summary>
        /// После может стоять персона в родительном (брат Ивана)
        /// </summary>
        PersonAfter,
        /// <summary>
        /// Нарицательное существительное
        /// </summary>
        NounInDict
    }

    /// <summary>
    /// Возраст
    /// </summary>
    [Flags]
    enum CharacterAge
    {
        /// <summary>
        /// Values are powers of two so ages can be combined with |.
        /// </summary>
        Undefined = 0,
        Child = 1,
        Young = 2,
        Adult = 4,
        Old = 8
    }

    /// <summary>
    /// Тип рабочей записи персонажа
    /// </summary>
    enum CharacterExType
    {
        Undefined,
        /// <summary>
        /// Рассказчик от первого лица
        /// </summary>
        FirstPerson
    }

    /// <summary>
    /// Элемент упоминания персонажа: имя, фамилия, отчество, инициал или атрибут.
    /// Словаря имён нет: имя - слово с большой буквы, которое в тексте пишется с большой буквы
    /// и не в начале предложения; род и падеж угадываются по окончанию.
    /// </summary>
    class CharItemToken : MetaToken
    {
        public CharItemToken(Token begin, Token end) : base(begin, end)
        {
        }

        public CharItemType Typ;
        public CharItemAttrSubtype Subtyp;
        public CharacterType CharTyp;
        public CharacterAge Age;
        /// <summary>
        /// Значения (первое - нормальная форма)
        /// </summary>
        public List<string> Values = new List<string>();
        /// <summary>
        /// Полные значения для сокращённых форм (словаря нет - пусто)
        /// </summary>
        public List<string> FullValues = new List<string>();
        /// <summary>
        /// IsUniWithNext is set for Mister attributes and initials. TryParseList trims such pieces
        /// from the end of its list.
        /// </summary>
        public bool IsUniWithNext;
        public bool IsUniWithPrev;
        public bool CanBeFirstName;
        public bool CanBeLastName;
        public bool CanBeMiddleName;
        /// <summary>
        /// Имя стоит после "по имени", "по кличке" ...
        /// </summary>
        public bool IsAfterByName;
        public bool IsInitial;
        /// <summary>
        /// Местоимение, на владельца которого указывает атрибут ("его брат")
        /// </summary>
        public Token AnaforRef;
        public PersonPropertyReferent PersProp;
        /// <summary>
        /// Ends up as Masculine, Feminie or Undefined; _tryParseName reduces a mix of both genders
        /// to Undefined.
        /// </summary>
        public MorphGender Gender;

        /// <summary>
        /// Значение для статистики вхождений (у инициалов - null)
        /// </summary>
        public string GetTermValue()
        {
            // Attributes return their table word, so every case form of ОТЕЦ counts under one
            // value. Names return the raw term of their last token.
            if (this.IsInitial)
                return null;
            if (this.Typ == CharItemType.Attr)
                return this.Values[0];
            TextToken tt = this.EndToken as TextToken;
            return tt == null ? null : tt.Term;
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", this.Typ, string.Join("/", this.Values), this.Gender);
        }

        /// <summary>
        /// Слова перед обращением: прилагательные (Tag = null) и пропускаемые междометия (Tag != null)
        /// </summary>
        public static TerminCollection m_EmptyWords;

        /// <summary>
        /// One row of the attribute table per word, with its parsed gender, type, age and subtype.
        /// _findAttr matches text against Key and Stem.
        /// </summary>
        class AttrInfo
        {
            public string Word;
            /// <summary>
            /// Слово с Е вместо Ё и его основа (с беглой гласной: ОТЕЦ - ОТЦ)
            /// </summary>
            public string Key;
            public string Stem;
            public MorphGender Gender;
            public CharacterType Typ;
            public CharacterAge Age;
            public CharItemAttrSubtype Subtyp;
        }

        /// <summary>
        /// Built lazily by _init from m_AttrData and then kept. Its order follows the table, and
        /// _findAttr returns the first match.
        /// </summary>
        static List<AttrInfo> m_Attrs;

        // слова через запятую : род (м/ж) : тип (Ч - человек, Ж - животное, М - мифическое) : возраст (Д, Ю, В, С) : подтип (Э, Г, П)
        static readonly string[] m_AttrData = new string[] {
            "СТАРИК,ДЕД,ДЕДУШКА:м:Ч:С:", "СТАРУХА,БАБУШКА,БАБКА:ж:Ч:С:",
            "МАЛЬЧИК,МАЛЬЧИШКА:м:Ч:Д:", "ДЕВОЧКА:ж:Ч:Д:", "ЮНОША,ПАРЕНЬ:м:Ч:Ю:", "ДЕВУШКА:ж:Ч:Ю:",
            "МУЖЧИНА,ДОКТОР,УЧИТЕЛЬ,КУЧЕР,КАПИТАН,СОЛДАТ,ОФИЦЕР,КНЯЗЬ,ГРАФ,КОРОЛЬ,ЦАРЬ,СТОРОЖ,СВЯЩЕННИК,КРЕСТЬЯНИН,МЕЛЬНИК:м:Ч::",
            "ЖЕНЩИНА,НЯНЯ,УЧИТЕЛЬНИЦА,КНЯГИНЯ,ГРАФИНЯ,КОРОЛЕВА,ЦАРИЦА:ж:Ч::",
            "ОТЕЦ,СЫН,БРАТ,ДРУГ,ПРИЯТЕЛЬ,МУЖ,СЛУГА,ХОЗЯИН,СОСЕД,ДЯДЯ:м:Ч::П", "МАТЬ,ДОЧЬ,СЕСТРА,ПОДРУГА,ЖЕНА,ХОЗЯЙКА,СОСЕДКА,ТЁТЯ,ТЕТЯ:ж:Ч::П",
            "ГОСПОДИН,МИСТЕР,СУДАРЬ,БАРИН:м:Ч::Г", "ГОСПОЖА,МИССИС,СУДАРЫНЯ,БАРЫНЯ:ж:Ч::Г",
            "НЕГОДЯЙ,ДУРАК,МЕРЗАВЕЦ,ГОЛУБЧИК:м:Ч::Э", "ДУРА,БЕДНЯЖКА,БЕДНЯГА:ж:Ч::Э",
            "ПЁС,ПЕС,КОТ,КОНЬ,ВОЛК,МЕДВЕДЬ,ЗАЯЦ,ЁЖ,ЕЖ:м:Ж::", "СОБАКА,КОШКА,ЛОШАДЬ,КОРОВА,ЛИСА,ПТИЦА,ВОРОНА,МЫШЬ:ж:Ж::",
            "ДРАКОН,ЧЁРТ,ЧЕРТ,АНГЕЛ,ДЕМОН,ПРИЗРАК,ВОЛШЕБНИК,КОЛДУН,ЛЕШИЙ:м:М::", "ВЕДЬМА,ФЕЯ,РУСАЛКА:ж:М::"
        };

        static void _init()
        {
            // Runs once; every later call returns here.
            if (m_Attrs != null)
                return;
            List<AttrInfo> res = new List<AttrInfo>();
            foreach (string d in m_AttrData)
            {
                // Every row has four colons, so pp always has five fields, some of them empty.
                string[] pp = d.Split(':');
                foreach (string w in pp[0].Split(','))
                {
                    // Gender is Masculine only for "м"; any other value becomes Feminie.
                    AttrInfo a = new AttrInfo() { Word = w, Key = w.Replace('Ё', 'Е'), Gender = pp[1] == "м" ? MorphGender.Masculine : MorphGender.Feminie };
                    // GetStem leaves ОТЕЦ unchanged because it ends in a consonant. The next step
                    // shortens it to ОТЦ, so ОТЦА and ОТЦУ match as stem plus ending. МЕРЗАВЕЦ
                    // becomes МЕРЗАВЦ the same way.
                    a.Stem = GetStem(a.Key);
                    // беглая гласная: ОТЕЦ - ОТЦА
                    if (a.Stem.EndsWith("ЕЦ", StringComparison.Ordinal))
                        a.Stem = a.Stem.Substring(0, a.Stem.Length - 2) + "Ц";
                    a.Typ = pp[2] == "Ж" ? CharacterType.Animal : (pp[2] == "М" ? CharacterType.Mythic : CharacterType.Man);
                    // An empty age field gives Undefined.
                    a.Age = pp[3] == "С" ? CharacterAge.Old : (pp[3] == "Д" ? CharacterAge.Child : (pp[3] == "Ю" ? CharacterAge.Young : CharacterAge.Undefined));
                    // An empty subtype field gives NounInDict.
                    a.Subtyp = pp[4] == "Э" ? CharItemAttrSubtype.Emotion : (pp[4] == "Г" ? CharItemAttrSubtype.Mister : (pp[4] == "П" ? CharItemAttrSubtype.PersonAfter : CharItemAttrSubtype.NounInDict));
                    res.Add(a);
                }
            }
            m_Attrs = res;
        }

        static CharItemToken()
        {
            m_EmptyWords = new TerminCollection();
            foreach (string w in new string[] { "МИЛЫЙ", "МИЛАЯ", "ДОРОГОЙ", "ДОРОГАЯ", "УВАЖАЕМЫЙ", "УВАЖАЕМАЯ", "БЕДНЫЙ", "БЕДНАЯ", "ЛЮБЕЗНЫЙ", "ЛЮБЕЗНАЯ" })
                m_EmptyWords.Add(new Termin(w));
            foreach (string w in new string[] { "О", "АХ", "ОХ", "ЭЙ", "НУ" })
                m_EmptyWords.Add(new Termin(w) { Tag = true });
        }

        /// <summary>
        /// Case endings that may follow an attribute stem. The empty entry never matches on its
        /// own, because _findAttr also requires the term to be longer than the stem.
        /// </summary>
        static readonly string[] m_NounEndings = new string[] { "", "А", "Я", "У", "Ю", "Е", "И", "Ы", "ОЙ", "ЕЙ", "ОЮ", "ЕЮ", "ОМ", "ЕМ", "ЁМ", "АМ", "ЯМ", "АХ", "ЯХ", "АМИ", "ЯМИ", "ОВ", "ЕВ", "Ь", "ЬЮ", "ЕРИ", "ЕРЬЮ" };

        /// <summary>
        /// Основа слова: без конечных гласных, Й и Ь (не короче 3 букв), Ё заменяется на Е
        /// </summary>
        internal static string GetStem(string term)
        {
            // Examples: ДЕДУШКА loses its final А and stops at К, giving ДЕДУШК. ФЕЯ has only
            // three letters and stays ФЕЯ, so ФЕИ cannot match it by stem.
            string s = term.Replace('Ё', 'Е');
            while (s.Length > 3 && "АЕИОУЫЭЮЯЙЬ".IndexOf(s[s.Length - 1]) >= 0)
                s = s.Substring(0, s.Length - 1);
            return s;
        }

        static AttrInfo _findAttr(Token t)
        {
            TextToken tt = t as TextToken;
            // A capitalized word counts as an attribute only at a sentence start. A capitalized
            // attribute word in mid-sentence is rejected here.
            if (tt == null || !tt.Chars.IsLetter || (!tt.Chars.IsAllLower && !MiscHelper.CanBeStartOfSentence(tt) && !_isSentenceStart(tt)))
                return null;
            _init();
            string term = tt.Term.Replace('Ё', 'Е');
            foreach (AttrInfo a in m_Attrs)
            {
                if (term == a.Key)
                    return a;
                // A stem match needs the rest of the term to be a listed ending and not empty.
                // СОБАКОЙ is СОБАК + ОЙ and matches. ДУРАК does not match ДУРА's stem ДУР, since
                // АК is not an ending, but it has its own earlier row.
                if (term.StartsWith(a.Stem, StringComparison.Ordinal) && Array.IndexOf(m_NounEndings, term.Substring(a.Stem.Length)) >= 0 && term.Length > a.Stem.Length)
                    return a;
            }
            return null;
        }

        /// <summary>
        /// Stems of words in the text, split by spelling: Capital holds stems seen capitalized away
        /// from sentence and line starts, Lower holds stems seen fully in lowercase.
        /// </summary>
        class NameStats
        {
            public HashSet<string> Capital = new HashSet<string>();
            public HashSet<string> Lower = new HashSet<string>();
        }

        /// <summary>
        /// Keyed weakly by the analysis kit, so each text's statistics are computed once and the
        /// entry is released together with the kit.
        /// </summary>
        static ConditionalWeakTable<AnalysisKit, NameStats> m_Stats = new ConditionalWeakTable<AnalysisKit, NameStats>();

        /// <summary>
        /// Начало предложения, в том числе реплики после тире или кавычки в начале строки
        /// </summary>
        static bool _isSentenceStart(Token t)
        {
            if (MiscHelper.CanBeStartOfSentence(t))
                return true;
            Token p = t.Previous;
            // Walks back over dashes and brackets. If any of them begins a line, t opens a
            // dialogue line such as — Старик, ...
            for (; p != null && (p.IsHiphen || BracketHelper.IsBracket(p, true)); p = p.Previous)
            {
                if (p.IsNewlineBefore)
                    return true;
            }
            // Otherwise t counts only when at least one dash or bracket was skipped and the token
            // before them is one of . ! ? … :
            return p != t.Previous && p != null && p.IsCharOf(".!?…:");
        }

        static NameStats _getStats(AnalysisKit kit)
        {
            NameStats res;
            if (m_Stats.TryGetValue(kit, out res))
                return res;
            res = new NameStats();
            // Walks every token of the text once. One-letter words are ignored, so initials never
            // enter the statistics.
            for (Token t = kit.FirstToken; t != null; t = t.Next)
            {
                TextToken tt = t as TextToken;
                if (tt == null || !tt.Chars.IsLetter || tt.Term.Length < 2)
                    continue;
                string key = GetStem(tt.Term);
                // A lowercase occurrence anywhere puts the stem in Lower. A capitalized word adds
                // its stem to Capital only when it is neither at a sentence start nor at a line
                // start.
                if (tt.Chars.IsAllLower)
                    res.Lower.Add(key);
                else if (tt.Chars.IsCapitalUpper && !_isSentenceStart(tt) && !tt.IsNewlineBefore)
                    res.Capital.Add(key);
            }
            m_Stats.Add(kit, res);
            return res;
        }

        /// <summary>
        /// Разобрать упоминание персонажа, начинающееся с t: атрибут (только первым) и до трёх имён
        /// </summary>
        public static List<CharItemToken> TryParseList(Token t)
        {
            List<CharItemToken> res = null;
            for (Token tt = t; tt != null; )
            {
                // Only the first piece may be an attribute. Once res exists _tryParseAttr is
                // skipped, so "Иван старик" yields just Иван.
                CharItemToken it = (res == null ? _tryParseAttr(tt) : null) ?? _tryParseName(tt);
                if (it == null)
                    break;
                (res ?? (res = new List<CharItemToken>())).Add(it);
                // Only names are counted, so an attribute plus three names (four pieces) is
                // allowed before the loop stops. A token starting a new line also ends the
                // mention.
                int names = res.FindAll(x => x.Typ == CharItemType.Name).Count;
                tt = it.EndToken.Next;
                if (names >= 3 || tt == null || tt.IsNewlineBefore)
                    break;
            }
            if (res == null)
                return null;
            // обращение и инициал без имени после них не бывают
            while (res.Count > 0 && res[res.Count - 1].IsUniWithNext)
                res.RemoveAt(res.Count - 1);
            // Example: "господин И." loses the initial and then the Mister attribute, leaving
            // nothing, so null is returned.
            return res.Count > 0 ? res : null;
        }

        static CharItemToken _tryParseAttr(Token t)
        {
            Token ana = null;
            Token tt = t;
            // A possessive pronoun before the attribute (его брат) is taken into the token and
            // kept as AnaforRef. The attribute must then be a PersonAfter word or an animal, so
            // его старик is rejected.
            if (t is TextToken && t.Morph.Class.IsPersonalPronoun && (t.IsValue("ЕГО") || t.IsValue("ЕЕ") || t.IsValue("ЕЁ") || t.IsValue("ИХ")))
            {
                ana = t;
                tt = t.Next;
                if (tt == null || tt.IsNewlineBefore)
                    return null;
            }
            AttrInfo a = _findAttr(tt);
            if (a == null || (ana != null && a.Subtyp != CharItemAttrSubtype.PersonAfter && a.Typ != CharacterType.Animal))
                return null;
            // The token spans from the pronoun, if there is one, to the attribute word.
            CharItemToken res = new CharItemToken(t, tt) { Typ = CharItemType.Attr, Subtyp = a.Subtyp, CharTyp = a.Typ, Age = a.Age, Gender = a.Gender, AnaforRef = ana };
            res.Values.Add(a.Word);
            res.IsUniWithNext = a.Subtyp == CharItemAttrSubtype.Mister;
            // Morph is replaced by one synthetic singular noun form with the table gender, so
            // later agreement sees the attribute's gender. Case is set to nominative only when the
            // text word equals the table word exactly; otherwise it is not assigned.
            MorphWordForm wf = new MorphWordForm() { NormalCase = a.Word, Gender = a.Gender, Number = MorphNumber.Singular };
            wf.Class.IsNoun = true;
            if ((tt as TextToken).Term == a.Word)
                wf.Case = MorphCase.Nominative;
            res.Morph = new MorphCollection();
            res.Morph.AddItem(wf);
            return res;
        }

        static CharItemToken _tryParseName(Token t)
        {
            TextToken tt = t as TextToken;
            // A name must be Cyrillic, not fully lowercase and unknown to the morphology
            // dictionary. Dictionary words and attribute words are never names here.
            if (tt == null || !tt.Chars.IsLetter || !tt.Chars.IsCyrillicLetter || tt.Chars.IsAllLower)
                return null;
            MorphClass mc = tt.GetMorphClassInDictionary();
            if (!mc.IsUndefined || _findAttr(tt) != null)
                return null;
            // A single uppercase letter followed directly by a period, with no space between them,
            // is an initial spanning both tokens. It may only be a first name and must be followed
            // by another name.
            if (tt.Term.Length == 1)
            {
                // инициал
                if (!tt.Chars.IsAllUpper || tt.Next == null || !tt.Next.IsChar('.') || tt.IsWhitespaceAfter)
                    return null;
                CharItemToken ini = new CharItemToken(tt, tt.Next) { Typ = CharItemType.Name, IsInitial = true, CanBeFirstName = true, IsUniWithNext = true };
                ini.Values.Add(tt.Term);
                return ini;
            }
            if (!tt.Chars.IsCapitalUpper)
                return null;
            bool last, middle, first;
            List<MorphWordForm> forms = _guessForms(tt.Term, out first, out last, out middle);
            // Patronymic-looking words skip the statistics. Any other name needs its stem seen
            // capitalized in mid-sentence and never in lowercase. Example: Жучка written
            // mid-sentence and never as жучка passes; a word capitalized only at sentence starts
            // is rejected.
            if (!middle)
            {
                NameStats st = _getStats(tt.Kit);
                string key = GetStem(tt.Term);
                if (!st.Capital.Contains(key) || st.Lower.Contains(key))
                    return null;
            }
            CharItemToken res = new CharItemToken(tt, tt) { Typ = CharItemType.Name, CanBeFirstName = first, CanBeLastName = last, CanBeMiddleName = middle };
            // имя после "по имени", "по кличке", "по прозвищу", "по фамилии"
            if (tt.Previous != null && tt.Previous.Previous != null && tt.Previous.Previous.IsValue("ПО")
                && (tt.Previous.IsValue("ИМЕНИ") || tt.Previous.IsValue("КЛИЧКЕ") || tt.Previous.IsValue("ПРОЗВИЩУ") || tt.Previous.IsValue("ФАМИЛИИ")))
                res.IsAfterByName = true;
            res.Morph = new MorphCollection();
            // Values collects distinct normal forms in guess order and then the raw term, so
            // Values[0] is the first guessed normal form whenever there is one.
            MorphGender nomGen = MorphGender.Undefined, allGen = MorphGender.Undefined;
            foreach (MorphWordForm wf in forms)
            {
                res.Morph.AddItem(wf);
                if (!res.Values.Contains(wf.NormalCase))
                    res.Values.Add(wf.NormalCase);
                allGen |= wf.Gender;
                if (wf.Case.IsNominative)
                    nomGen |= wf.Gender;
            }
            if (!res.Values.Contains(tt.Term))
                res.Values.Add(tt.Term);
            // Gender comes from the nominative forms if there are any, otherwise from all forms;
            // if both genders remain, the result is Undefined. Example: САША gives feminine
            // nominative САША and masculine genitive/accusative САШ, so Feminie. НИКИТУ gives
            // feminine accusative НИКИТА and masculine dative НИКИТ with no nominative, so
            // Masculine|Feminie becomes Undefined.
            MorphGender g = nomGen != MorphGender.Undefined ? nomGen : allGen;
            res.Gender = (g == MorphGender.Masculine || g == MorphGender.Feminie) ? g : MorphGender.Undefined;
            return res;
        }

        static void _add(List<MorphWordForm> res, string normal, MorphGender gen, string cases, int cla)
        {
            MorphWordForm wf = new MorphWordForm() { NormalCase = normal, NormalFull = normal, Gender = gen, Number = MorphNumber.Singular };
            foreach (char c in cases)
                wf.Case.Value |= (short)(1 << (c - '0'));
            // cla 1 sets IsProperName, cla 2 sets IsProperSecname (used for the ВИЧ/ВН guesses),
            // and any other value sets IsProperSurname.
            if (cla == 1)
                wf.Class.IsProperName = true;
            else if (cla == 2)
                wf.Class.IsProperSecname = true;
            else
                wf.Class.IsProperSurname = true;
            wf.Class.IsProper = true;
            wf.Class.IsNoun = true;
            res.Add(wf);
        }

        // окончание : падежи (0 им, 1 род, 2 дат, 3 вин, 4 тв, 5 пр)
        static readonly string[] m_MascEndings = new string[] { ":03", "А:13", "У:2", "ЫМ:4", "ОМ:4", "ЕМ:4", "Е:5" };
        /// <summary>
        /// The empty masculine ending matches every word, treating the bare form as nominative or
        /// accusative.
        /// </summary>
        static readonly string[] m_FemEndings = new string[] { "А:0", "Ы:1", "И:1", "Е:25", "У:3", "ОЙ:1245", "ЕЙ:1245" };

        static bool _tryBase(List<MorphWordForm> res, string term, string[] bases, string[] endings, MorphGender gen, int cla, string normalEnding)
        {
            bool ok = false;
            foreach (string e in endings)
            {
                string[] pp = e.Split(':');
                if (!term.EndsWith(pp[0], StringComparison.Ordinal))
                    continue;
                string stem = term.Substring(0, term.Length - pp[0].Length);
                foreach (string b in bases)
                    if (stem.EndsWith(b, StringComparison.Ordinal) && stem.Length > b.Length + 1)
                    {
                        _add(res, stem + normalEnding, gen, pp[1], cla);
                        ok = true;
                        break;
                    }
            }
            return ok;
        }

        /// <summary>
        /// Угадать словоформы имени по окончанию (словаря нет)
        /// </summary>
        static List<MorphWordForm> _guessForms(string term, out bool first, out bool last, out bool middle)
        {
            List<MorphWordForm> res = new List<MorphWordForm>();
            first = last = false;
            // The non-short-circuit | runs both checks, so every word is tested against the
            // masculine and the feminine patterns. Example: ИВАНОВИЧА with А leaves ИВАНОВИЧ (base
            // ВИЧ), masculine genitive/accusative. ИВАНОВНЫ with Ы leaves ИВАНОВН (base ВН) and
            // normalizes to ИВАНОВНА.
            middle = _tryBase(res, term, new string[] { "ВИЧ", "ЬИЧ", "ЬМИЧ" }, m_MascEndings, MorphGender.Masculine, 2, "")
                | _tryBase(res, term, new string[] { "ВН", "ИЧН" }, m_FemEndings, MorphGender.Feminie, 2, "А");
            if (middle)
                return res;
            // Surnames in -СКИЙ/-ЦКИЙ and -СКАЯ/-ЦКАЯ are recognized only as the nominative form,
            // and they end the guessing.
            if (term.EndsWith("СКИЙ", StringComparison.Ordinal) || term.EndsWith("ЦКИЙ", StringComparison.Ordinal))
            {
                _add(res, term, MorphGender.Masculine, "0", 3);
                last = true;
                return res;
            }
            if (term.EndsWith("СКАЯ", StringComparison.Ordinal) || term.EndsWith("ЦКАЯ", StringComparison.Ordinal))
            {
                _add(res, term, MorphGender.Feminie, "0", 3);
                last = true;
                return res;
            }
            // Both genders are tried with |. Example: ПЕТРОВА gives masculine genitive/accusative
            // ПЕТРОВ and feminine nominative ПЕТРОВА, so _tryParseName picks Feminie from the
            // nominative form.
            last = _tryBase(res, term, new string[] { "ОВ", "ЕВ", "ЁВ", "ИН", "ЫН" }, m_MascEndings, MorphGender.Masculine, 3, "")
                | _tryBase(res, term, new string[] { "ОВ", "ЕВ", "ЁВ", "ИН", "ЫН" }, m_FemEndings, MorphGender.Feminie, 3, "А");
            // A surname guess ends the search unless ИН or ЫН occurs anywhere in the word; in that
            // case the first-name guesses are added too. Example: МАРИНА gets surname forms and
            // then also the first-name forms.
            if (last && !term.Contains("ИН") && !term.Contains("ЫН"))
                return res;
            first = true;
            char ch = term[term.Length - 1];
            string stem = term.Substring(0, term.Length - 1);
            // soft is true when the letter before the last is Е, И, Ю, Я or Ь. With soft or a
            // vowel there, the masculine form of an -Я word takes Й, otherwise Ь: ВАНЯ gives ВАНЬ,
            // ИЛЬЯ gives ИЛЬЙ.
            bool soft = stem.Length > 0 && "ЕИЮЯЬ".IndexOf(stem[stem.Length - 1]) >= 0;
            // А/Я: feminine nominative plus masculine genitive/accusative.
            if (ch == 'А' || ch == 'Я')
            {
                _add(res, term, MorphGender.Feminie, "0", 1);
                _add(res, ch == 'А' ? stem : stem + (soft || LanguageHelper.IsCyrillicVowel(stem[stem.Length - 1]) ? "Й" : "Ь"), MorphGender.Masculine, "13", 1);
            }
            else if (ch == 'У' || ch == 'Ю')
            {
                // У/Ю: feminine accusative with А or Я restored, plus masculine dative.
                _add(res, stem + (ch == 'У' ? "А" : "Я"), MorphGender.Feminie, "3", 1);
                _add(res, ch == 'У' ? stem : stem + "Й", MorphGender.Masculine, "2", 1);
            }
            else if (term.EndsWith("ОЙ", StringComparison.Ordinal) || term.EndsWith("ИЕЙ", StringComparison.Ordinal))
                _add(res, term.Substring(0, term.Length - 2) + (term.EndsWith("ОЙ", StringComparison.Ordinal) ? "А" : "Я"), MorphGender.Feminie, "4", 1);
            else if (term.EndsWith("ОМ", StringComparison.Ordinal) || term.EndsWith("ЕМ", StringComparison.Ordinal) || term.EndsWith("ЁМ", StringComparison.Ordinal))
            {
                // ОМ is dropped, while ЕМ/ЁМ are replaced by Й: СЕРГЕЕМ gives masculine
                // instrumental СЕРГЕЙ.
                string st = term.Substring(0, term.Length - 2);
                _add(res, term.EndsWith("ОМ", StringComparison.Ordinal) ? st : st + "Й", MorphGender.Masculine, "4", 1);
            }
            else if (ch == 'Ы' || ch == 'И')
                _add(res, stem + ("ГКХ".IndexOf(stem[stem.Length - 1]) >= 0 || ch == 'Ы' ? "А" : "Я"), MorphGender.Feminie, "1", 1);
            else if (ch == 'Е')
            {
                // Е: feminine dative/prepositional with А restored, plus masculine prepositional
                // with the bare stem.
                _add(res, stem + "А", MorphGender.Feminie, "25", 1);
                _add(res, stem, MorphGender.Masculine, "5", 1);
            }
            else if (!LanguageHelper.IsCyrillicVowel(ch))
                _add(res, term, MorphGender.Masculine, "03", 1);
            else
                _add(res, term, MorphGender.Undefined, "0", 1);
            // In the last two branches, a word ending in another consonant becomes masculine
            // nominative/accusative, and one ending in another vowel gets a single nominative form
            // of Undefined gender.
            return res;
        }
    }
}
