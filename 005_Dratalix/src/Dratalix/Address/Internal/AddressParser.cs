/*
 * Parses free-form address text into a TextAddress and, when a GarIndex is given, binds each
 * element to GAR objects. Parse creates a parser whose constructor fills a context list from the
 * default object and the previous address, plus the default regions. _process then takes the parts
 * produced by _split in order, keeping the candidates of the last matched element as parents for
 * the next one. Names are looked up through _findNames and numbers among children through
 * _findNumbers. Both narrow with _narrow, which adds to m_Penalty and sets the first error
 * message; these feed the final Coef.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Dratalix.Address.Internal
{
    /// <summary>
    /// Разбор текста адреса: части по запятым, слова-типы ("г.", "ул.", "д." ...), поиск наименований
    /// и номеров среди потомков объекта вышестоящего уровня в индексе ГАР
    /// </summary>
    internal class AddressParser
    {
        /// <summary>
        /// What one keyword spelling resolves to; _addKw makes a separate instance for each
        /// spelling, so two spellings of one type have equal fields but are different references.
        /// </summary>
        internal class Keyword
        {
            public AddrLevel Level;
            public string Typ;
        }

        /// <summary>
        /// A chunk of the address text: an optional keyword and the words that form its name or
        /// number; Kw null means untyped.
        /// </summary>
        class Part
        {
            public Keyword Kw;
            public List<string> Words = new List<string>();
        }

        /// <summary>
        /// Keys are upper-case spellings without trailing dots, matching what FindKeyword produces;
        /// Dictionary.Add throws on a repeated spelling, so every variant must be unique across all
        /// _addKw calls or the static constructor fails.
        /// </summary>
        static readonly Dictionary<string, Keyword> m_Keywords = new Dictionary<string, Keyword>();
        /// <summary>
        /// Matched against the normalized text of a whole untyped part, so "РОССИЙСКАЯ ФЕДЕРАЦИЯ"
        /// is found only when the part consists of exactly those two words.
        /// </summary>
        static readonly Dictionary<string, string> m_Countries = new Dictionary<string, string>()
        {
            { "РОССИЯ", "RU" }, { "РФ", "RU" }, { "РОССИЙСКАЯ ФЕДЕРАЦИЯ", "RU" }, { "УКРАИНА", "UA" }, { "БЕЛАРУСЬ", "BY" }, { "КАЗАХСТАН", "KZ" }
        };

        static AddressParser()
        {
            _addKw(AddrLevel.Region, "обл.", "ОБЛ ОБЛАСТЬ");
            _addKw(AddrLevel.Region, "край", "КРАЙ");
            _addKw(AddrLevel.Region, "респ.", "РЕСП РЕСПУБЛИКА");
            _addKw(AddrLevel.District, "р-н", "Р-Н РАЙОН");
            _addKw(AddrLevel.Settlement, "с/п", "С/П ПОСЕЛЕНИЕ");
            _addKw(AddrLevel.City, "г.", "Г ГОР ГОРОД");
            _addKw(AddrLevel.Locality, "с.", "С СЕЛО");
            _addKw(AddrLevel.Locality, "п.", "П ПОС ПОСЕЛОК");
            _addKw(AddrLevel.Locality, "дер.", "ДЕР ДЕРЕВНЯ");
            _addKw(AddrLevel.Territory, "мкр.", "МКР МИКРОРАЙОН");
            _addKw(AddrLevel.Territory, "тер.", "ТЕР ТЕРРИТОРИЯ");
            _addKw(AddrLevel.Territory, "кв-л", "КВ-Л КВАРТАЛ");
            _addKw(AddrLevel.Territory, "снт", "СНТ");
            _addKw(AddrLevel.Street, "ул.", "УЛ УЛИЦА");
            _addKw(AddrLevel.Street, "пр-кт", "ПР-КТ ПР-Т ПР ПРОСПЕКТ");
            _addKw(AddrLevel.Street, "пер.", "ПЕР ПЕРЕУЛОК");
            _addKw(AddrLevel.Street, "ш.", "Ш ШОССЕ");
            _addKw(AddrLevel.Street, "пл.", "ПЛ ПЛОЩАДЬ");
            _addKw(AddrLevel.Street, "наб.", "НАБ НАБЕРЕЖНАЯ");
            _addKw(AddrLevel.Street, "б-р", "Б-Р БУЛЬВАР");
            _addKw(AddrLevel.Street, "проезд", "ПРОЕЗД");
            // Keywords at Plot level or higher make a part count as a number in _split and
            // _process, which test Level >= AddrLevel.Plot.
            _addKw(AddrLevel.Plot, "уч.", "УЧ УЧАСТОК З/У");
            _addKw(AddrLevel.Building, "д.", "Д ДОМ");
            _addKw(AddrLevel.Building, "влд.", "ВЛД ВЛАДЕНИЕ");
            _addKw(AddrLevel.Apartment, "кв.", "КВ КВАРТИРА");
            _addKw(AddrLevel.Apartment, "оф.", "ОФ ОФИС");
            _addKw(AddrLevel.Apartment, "пом.", "ПОМ ПОМЕЩЕНИЕ");
        }

        /// <summary>
        /// Variants are split on single spaces and each becomes a key; for example (Street, "ул.",
        /// "УЛ УЛИЦА") adds "УЛ" and "УЛИЦА", both with Typ "ул.".
        /// </summary>
        static void _addKw(AddrLevel lev, string typ, string variants)
        {
            foreach (string v in variants.Split(' '))
                m_Keywords.Add(v, new Keyword() { Level = lev, Typ = typ });
        }

        /// <summary>
        /// Слово-тип адресного элемента ("ул", "Улица", "г." ...) или null
        /// </summary>
        internal static Keyword FindKeyword(string word)
        {
            Keyword res;
            // Normalized the same way the keys are written: "Ул." becomes "УЛ", Ё becomes Е, and
            // all trailing dots are removed; null becomes the empty string, which is not a key, so
            // the result is null.
            m_Keywords.TryGetValue((word ?? "").ToUpper().Replace('Ё', 'Е').TrimEnd('.'), out res);
            return res;
        }

        GarIndex m_Index;
        ProcessTextParams m_Pars;
        TextAddress m_Res = new TextAddress();
        /// <summary>
        /// Objects to search under before anything has matched: the default object first, then the
        /// previous address's GAR objects from its lowest item upward.
        /// </summary>
        List<GarObject> m_Context = new List<GarObject>();
        List<GarObject> m_Regions = new List<GarObject>();
        /// <summary>
        /// Grows by 10 for each _narrow call that finds nothing matching its condition and has a
        /// message.
        /// </summary>
        int m_Penalty;
        /// <summary>
        /// A run of characters other than whitespace, dot, comma and semicolon, with an optional
        /// trailing dot, so "г.Энск" gives the tokens "г." and "Энск".
        /// </summary>
        static readonly Regex m_Tokens = new Regex(@"[^\s\.,;]+\.?");

        AddressParser(GarIndex index, ProcessTextParams pars)
        {
            m_Index = index;
            m_Pars = pars;
            // Without parameters or an index, context and regions stay empty and parsing runs with
            // no GAR binding.
            if (pars == null || index == null)
                return;
            if (pars.DefaultObject != null)
                m_Context.Add(pars.DefaultObject);
            // Items are walked from last to first, so the lowest element's objects come earlier in
            // m_Context and _findNumbers tries them first.
            if (pars.PrevAddress != null)
                for (int i = pars.PrevAddress.Items.Count - 1; i >= 0; i--)
                    m_Context.AddRange(pars.PrevAddress.Items[i].Gars);
            m_Regions = index.GetRegions().FindAll(r => pars.DefaultRegions.Contains(r.RegionCode));
        }

        /// <summary>
        /// Выделить адрес из текста (index может быть null - тогда без привязки к ГАР)
        /// </summary>
        public static TextAddress Parse(string text, GarIndex index, ProcessTextParams pars)
        {
            AddressParser ap = new AddressParser(index, pars);
            // A null text is treated as empty; that yields no items and Coef 0.
            ap._process(text ?? "");
            return ap.m_Res;
        }

        /// <summary>
        /// Splits on commas, semicolons and line breaks, then groups each piece's tokens into
        /// parts: a keyword opens a part and the following non-keyword tokens become its words.
        /// </summary>
        List<Part> _split(string text)
        {
            List<Part> res = new List<Part>();
            foreach (string str in text.Split(',', ';', '\n', '\r'))
            {
                List<string> toks = new List<string>();
                foreach (Match m in m_Tokens.Matches(str))
                    toks.Add(m.Value.Trim('"', '«', '»', '(', ')'));
                // Dropping tokens that were only quotes or brackets keeps every word non-empty;
                // later code reads its first character.
                toks.RemoveAll(t => t.Length == 0);
                Part cur = null;
                for (int i = 0; i < toks.Count; i++)
                {
                    Keyword kw = FindKeyword(toks[i]);
                    // A keyword after an untyped name that ends the piece or is followed by
                    // another keyword types that name, as in "Тестовая обл."; cur is reset so the
                    // next token opens a new part.
                    if (kw != null && cur != null && cur.Kw == null && (i + 1 == toks.Count || FindKeyword(toks[i + 1]) != null))
                    {
                        // тип после наименования: "Тестовая обл."
                        cur.Kw = kw;
                        cur = null;
                        continue;
                    }
                    // A keyword that follows a keyword with no words yet falls through and is
                    // added as that part's name.
                    if (kw != null && (cur == null || cur.Words.Count > 0))
                    {
                        res.Add(cur = new Part() { Kw = kw });
                        continue;
                    }
                    if (cur == null)
                        res.Add(cur = new Part());
                    cur.Words.Add(toks[i]);
                }
            }
            // номера после наименования: "ул. Ленина 5", "Садовая 1" - отдельный элемент
            for (int i = 0; i < res.Count; i++)
            {
                Part p = res[i];
                if (p.Kw != null && p.Kw.Level >= AddrLevel.Plot)
                    continue;
                int j = p.Words.Count;
                // j stops at 1, so the first word always stays; for "Ленина 5 7" j ends at 1.
                while (j > 1 && char.IsDigit(p.Words[j - 1][0]))
                    j--;
                // Inserting at i+1 in reverse order keeps the original order: "7" is inserted
                // first, then "5" is placed before it.
                for (int k = p.Words.Count - 1; k >= j; k--)
                {
                    Part np = new Part();
                    np.Words.Add(p.Words[k]);
                    res.Insert(i + 1, np);
                    p.Words.RemoveAt(k);
                }
            }
            // Removes parts that got a keyword but no words, such as a lone "кв." at the end of a
            // piece.
            res.RemoveAll(p => p.Words.Count == 0);
            return res;
        }

        void _process(string text)
        {
            // parents holds the candidates of the last matched element; an unmatched element
            // leaves it unchanged, so the next element is still searched under the last match.
            List<GarObject> parents = new List<GarObject>();
            AddrObject prev = null;
            int unmatched = 0;
            List<string> free = new List<string>();
            List<Part> parts = this._split(text);
            for (int pi = 0; pi < parts.Count; pi++)
            {
                Part p = parts[pi];
                string name = string.Join(" ", p.Words.ToArray());
                string norm = GarIndex.NormalizeName(name);
                string alpha2;
                // A six-digit untyped part is taken as the postcode only before any item has been
                // added.
                if (p.Kw == null && m_Res.Items.Count == 0 && Regex.IsMatch(name, @"^\d{6}$"))
                {
                    m_Res.Params[ParamType.Zip] = name;
                    continue;
                }
                if (p.Kw == null && m_Countries.TryGetValue(norm, out alpha2))
                {
                    m_Res.Items.Add(new AddrObject() { Level = AddrLevel.Country, Text = name });
                    m_Res.Alpha2 = alpha2;
                    continue;
                }
                // An untyped part is a number when it starts with a digit; a part with a keyword
                // is a number when its level is Plot or higher.
                bool isNum = p.Kw == null ? char.IsDigit(name[0]) : p.Kw.Level >= AddrLevel.Plot;
                AddrObject it = new AddrObject() { Level = p.Kw == null ? AddrLevel.Undefined : p.Kw.Level, Typ = p.Kw?.Typ, Text = name };
                List<GarObject> cands = m_Index == null ? new List<GarObject>() :
                    (isNum ? this._findNumbers(it, parents.Count > 0 ? parents : m_Context) : this._findNames(it, parents));
                // An untyped multi-word name with no candidates is cut into its first word and the
                // rest; pi-- reprocesses the shortened part, so "Энск Садовая" is tried as "Энск"
                // and then "Садовая".
                if (cands.Count == 0 && p.Kw == null && !isNum && p.Words.Count > 1)
                {
                    // слова без типов: "Энск Садовая" - пробуем по одному
                    Part rest = new Part();
                    rest.Words.AddRange(p.Words.GetRange(1, p.Words.Count - 1));
                    p.Words.RemoveRange(1, p.Words.Count - 1);
                    parts.Insert(pi + 1, rest);
                    pi--;
                    continue;
                }
                if (cands.Count == 0)
                {
                    // An unmatched untyped name goes to free text and does not lower Coef.
                    if (p.Kw == null && !isNum)
                    {
                        free.Add(name);
                        continue;
                    }
                    // An unmatched number with no type becomes an apartment when the first current
                    // parent is a house, and a building otherwise.
                    if (it.Level == AddrLevel.Undefined)
                        it.Level = parents.Count > 0 && parents[0].Attrs is HouseAttributes ? AddrLevel.Apartment : AddrLevel.Building;
                    unmatched++;
                    if (m_Res.ErrorMessage == null)
                        m_Res.ErrorMessage = string.Format("Не найден объект '{0}'", it);
                }
                else
                {
                    it.Gars.AddRange(cands);
                    if (it.Level == AddrLevel.Undefined)
                        it.Level = AddrObject.GetLevel(cands[0].Level);
                    if (prev != null)
                        prev.Gars.RemoveAll(g => !cands.Exists(c => m_Index.IsUnder(c, g)));
                    prev = it;
                    parents = cands;
                }
                m_Res.Items.Add(it);
            }
            if (free.Count > 0)
                m_Res.Params[ParamType.Freehand] = string.Join(", ", free.ToArray());
            // When nothing matched, Coef is 0; without an index this also replaces any earlier
            // message.
            if (prev == null)
            {
                m_Res.Coef = 0;
                if (m_Index == null && m_Res.Items.Count > 0)
                    m_Res.ErrorMessage = "Индекс ГАР не открыт";
            }
            else
            {
                // For example, two unmatched elements and one failed narrowing give 100 - 20 - 10
                // = 70; the result is floored at 0.
                m_Res.Coef = Math.Max(0, 100 - 10 * unmatched - m_Penalty);
                if (m_Res.Alpha2 == null)
                    m_Res.Alpha2 = "RU";
            }
        }

        static string _normNumber(string num)
        {
            // Spaces are removed as well, so "12 А" and "12а" both normalize to "12А".
            return GarIndex.NormalizeName(num).Replace(" ", "");
        }

        /// <summary>
        /// Scans every child of each parent and counts each one in ReadCount; area objects are
        /// skipped and the level is checked only when it is known.
        /// </summary>
        List<GarObject> _findNumbers(AddrObject it, List<GarObject> parents)
        {
            List<GarObject> res = new List<GarObject>();
            string num = _normNumber(it.Text);
            foreach (GarObject par in parents)
            {
                foreach (GarObject ch in m_Index.GetChildren(par.Id))
                {
                    m_Res.ReadCount++;
                    if (ch.Attrs is AreaAttributes || _normNumber(ch.Name) != num)
                        continue;
                    if (it.Level == AddrLevel.Undefined || it.CanBeEqualsGLevel(ch))
                        res.Add(ch);
                }
                // When the search runs over context objects, it stops at the first one with
                // matches, so nearer context wins; real parents are all scanned.
                if (res.Count > 0 && parents == m_Context)
                    break;
            }
            return this._narrow(res, c => !c.Expired, "Объект неактуален");
        }

        /// <summary>
        /// Starts from every object whose current or former name matches and narrows step by step;
        /// each later _narrow keeps only what passes if anything does.
        /// </summary>
        List<GarObject> _findNames(AddrObject it, List<GarObject> parents)
        {
            List<GarObject> res = new List<GarObject>(m_Index.FindByName(it.Text));
            m_Res.ReadCount += res.Count;
            if (parents.Count > 0)
                res = res.FindAll(c => parents.Exists(par => m_Index.IsUnder(c, par)));
            else
            {
                res = this._narrow(res, c => m_Context.Exists(par => par == c || m_Index.IsUnder(c, par)), null);
                res = this._narrow(res, c => m_Regions.Exists(par => par == c || m_Index.IsUnder(c, par)), null);
            }
            if (it.Level != AddrLevel.Undefined)
                res = this._narrow(res, it.CanBeEqualsGLevel, "Тип объекта не совпадает");
            string norm = GarIndex.NormalizeName(it.Text);
            res = this._narrow(res, c => GarIndex.NormalizeName(c.Name) == norm, "Найдено по прежнему наименованию");
            return this._narrow(res, c => !c.Expired, "Объект неактуален");
        }

        /// <summary>
        /// Оставить объекты, удовлетворяющие условию, если такие есть; иначе оставить всё (со штрафом и сообщением, если оно задано)
        /// </summary>
        List<GarObject> _narrow(List<GarObject> list, Predicate<GarObject> cond, string message)
        {
            // For example, with three candidates and none passing, all three are returned and 10
            // is added to the penalty; an empty list returns empty without a penalty.
            List<GarObject> res = list.FindAll(cond);
            if (res.Count > 0)
                return res;
            if (list.Count > 0 && message != null)
            {
                m_Penalty += 10;
                if (m_Res.ErrorMessage == null)
                    m_Res.ErrorMessage = message;
            }
            return list;
        }
    }
}
