/*
 * Keeps an in-memory two-way map between term spellings and repository ids, filled from the term
 * table of a LocalRepository. Initialize stores the repository, reads the curse word list from a
 * resource and loads every term; Reinitialize reloads the maps later. AddTerms merges incoming
 * terms into existing records or uploads new ones, and updates the same maps and the DenomManager.
 * Lookups read the maps under lock(this), and repository access locks the table object. Initialize
 * must run first, because every method that touches m_Index depends on the repository it assigns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using Dratalix.Ner.Core;
using Dratalix.Morph;
using Dratalix.Ner;
using EP.Repository;
using ITS.Repository;
using ITS.Ex;
using ITS.Internal;

namespace ITS
{
    /// <summary>
    /// Сервис терминов. Реализует всё, что касается работы с терминами.
    /// </summary>
    public class TermService
    {
        /// <summary>
        /// Optimizes the term table only when _addTerms has uploaded at least one record since
        /// creation.
        /// </summary>
        public void Dispose()
        {
            if (m_Changed)
                m_Index.Terms.Optimize(0);
        }

        /// <summary>
        /// Holds the last string given to LoadUserDenoms, so a repeat call with the same text does
        /// nothing.
        /// </summary>
        public string UserDenomsList;

        /// <summary>
        /// Set by _addTerms after every upload and read by Dispose.
        /// </summary>
        bool m_Changed = false;

        /// <summary>
        /// Менеджер псевдоденоминаций
        /// </summary>
        public class DenomManager
        {
            /// <summary>
            /// Maps the leading-letter prefix of a spelling to a map from the remaining suffix to
            /// the full spelling, so "AB12" is stored as m_Hash["AB"]["12"] = "AB12".
            /// </summary>
            Dictionary<string, Dictionary<string, string>> m_Hash = new Dictionary<string, Dictionary<string, string>>();

            /// <summary>
            /// Добавлять только псевдоденоминации (буквенно-цифровые комбинации)
            /// </summary>
            /// <param name="term">добавляемый псевдотермин</param>
            /// <returns>удачно ли добавили</returns>
            public bool AddTerm(string term)
            {
                // Finds where the leading run of letters ends.
                int i;
                for (i = 0; i < term.Length; i++)
                    if (!char.IsLetter(term[i]))
                        break;
                // Rejects spellings with no leading letter (i == 0) and spellings made only of
                // letters, so "AB" and "5A" return false and "A5" is accepted. An empty string
                // also gives i == 0.
                if (i >= term.Length || i == 0)
                    return false;
                string stList = term.Substring(0, i);
                string stNum = term.Substring(i);
                Dictionary<string, string> li;
                if (!m_Hash.TryGetValue(stList, out li))
                    m_Hash.Add(stList, li = new Dictionary<string, string>());
                // When a prefix already has this suffix, the first full spelling is kept.
                if (!li.ContainsKey(stNum))
                    li.Add(stNum, term);
                string add;
                // Registers the prefix a second time in the other alphabet, so the same suffix
                // matches either script. Only the first character decides which direction is used.
                if (LanguageHelper.IsCyrillicChar(stList[0]))
                    add = SemanticHelper.CorrectRussianTransliteralToLatin(stList);
                else
                    add = SemanticHelper.CorrectLatinTransliteralToRussian(stList);
                // Skips the alias when transliteration leaves the prefix unchanged.
                if (add != stList)
                {
                    if (!m_Hash.TryGetValue(add, out li))
                        m_Hash.Add(add, li = new Dictionary<string, string>());
                    if (!li.ContainsKey(stNum))
                        li.Add(stNum, term);
                }
                return true;
            }

            /// <summary>
            /// Проверяет, может ли быть присоединена к последовательности токенов
            /// последующая псевдоденоминация
            /// </summary>
            /// <param name="first">токен, с которого начинается цепочка или токен-буквенное слово</param>
            /// <returns>токен - когда можно присоединить псевдоденоминацию</returns>
            public Token TryAttach(Token first)
            {
                TextToken w = first as TextToken;
                if (w == null)
                    return null;
                // The word must be in letters, not all lower case, not followed by a line break,
                // and not the last token.
                if (w.IsNewlineAfter || !w.Chars.IsLetter || w.Chars.IsAllLower
                    || w.Next == null)
                    return null;
                Token t = w.Next;
                // One hyphen between the word and the suffix is skipped, so both "AB-12" and "AB
                // 12" can match.
                if (t.IsHiphen)
                    t = t.Next;
                if (t == null || t.IsNewlineBefore)
                    return null;
                // A letter token after the word cannot serve as the suffix.
                if (t.Chars.IsLetter)
                    return null;
                Dictionary<string, string> li;
                // The token's Term must equal a prefix exactly as AddTerm stored it.
                if (!m_Hash.TryGetValue(w.Term, out li))
                    return null;
                string num = null;
                if (t is NumberToken)
                    num = (t as NumberToken).Value.ToString();
                else if (t is TextToken)
                    num = (t as TextToken).Term;
                if (num == null)
                    return null;
                if (!li.ContainsKey(num))
                    return null;
                // Stores the full spelling in the suffix token's Tag and returns that token as the
                // end of the match.
                t.Tag = li[num];
                return t;
            }

        }

        /// <summary>
        /// Менеджер псевдоденоминации
        /// </summary>
        public DenomManager Denoms = new DenomManager();

        /// <summary>
        /// Пользовательские псевдоденоминации
        /// </summary>
        public TerminCollection UserDenoms = new TerminCollection();

        /// <summary>
        /// Загружет в менеджер пользовательские псевдоденоминации
        /// </summary>
        public void LoadUserDenoms(string str)
        {
            // Even a null or empty string returns early when it equals the stored list.
            if (str == UserDenomsList)
                return;
            // Builds a new collection rather than clearing the old one, so anyone holding the old
            // reference keeps its contents.
            UserDenoms = new TerminCollection();
            UserDenomsList = str;
            if (!string.IsNullOrEmpty(str))
            {
                // Words are split on space, tab and newline, trimmed, which also removes a
                // trailing carriage return, and upper-cased. Empty pieces are dropped.
                foreach (string s in str.Split(' ', '\t', '\n'))
                {
                    string v = s.Trim().ToUpper();
                    if (!string.IsNullOrEmpty(v))
                        UserDenoms.Add(new Termin(v) { CanonicText = v });
                }
            }
        }

        /// <summary>
        /// Инициировать. Загрузить все термины.
        /// </summary>
        public void Initialize(LocalRepository repository, LoadConfig cfg)
        {
            // Must be assigned before _loadAllTerms, which reads from it.
            m_Index = repository;

            m_Timer.Reset();
            m_Timer.Start();

            Dratalix.Util.ConsoleHelper.Write("\r\nInitializing TermService ...");

            // загружаем обсценную лексику
            m_CurseWords = new Dictionary<string, bool>();
            // Any non-letter acts as a separator, so "abc, de" yields "abc" and "de". Duplicates
            // are stored once.
            string txt = Internal.ResourceHelper.GetString("Curse.txt");
            if (txt != null)
            {
                for (int i = 0; i < txt.Length; i++)
                {
                    if (char.IsLetter(txt[i]))
                    {
                        int ii = i + 1;
                        for (; ii < txt.Length; ii++)
                        {
                            if (!char.IsLetter(txt[ii]))
                                break;
                        }
                        string termstr = txt.Substring(i, ii - i);
                        if (!m_CurseWords.ContainsKey(termstr))
                            m_CurseWords.Add(termstr, true);
                        // The loop's i++ then steps past the non-letter at ii.
                        i = ii;
                    }
                }
            }

            // Only this call passes true. Reinitialize leaves Denoms as it is.
            _loadAllTerms(true);

            if (!string.IsNullOrEmpty(cfg.UserTerms))
                LoadUserDenoms(cfg.UserTerms);

            m_Timer.Stop();
            // Reports the number of distinct spellings loaded.
            Dratalix.Util.ConsoleHelper.Write(" {0} terms by {1} sec ", m_SpellingId.Count, m_Timer.Elapsed.TotalSeconds);
        }

        /// <summary>
        /// Возвращает общее число терминов
        /// </summary>
        public int TermsCount 
        {
            get { return m_IdSpelling.Count; }
        }


        /// <summary>
        /// Clears the maps and the buffer, then pages through the whole table from record 1, 1000
        /// at a time, until FetchTerms returns null.
        /// </summary>
        void _loadAllTerms(bool addDenom)
        {
            m_SpellingId.Clear();
            m_IdSpelling.Clear();
            m_IdSignific.Clear();
            m_TempBufTerms.Clear();

            m_Index.Terms.BeginFetchAllTerms(1, null);
            while (true)
            {
                List<Term> terms = m_Index.Terms.FetchTerms(null, 1000);
                if (terms == null)
                    break;
                foreach (Term t in terms)
                {
                    if (addDenom)
                        Denoms.AddTerm(t.Spelling);
                    // The first record with a given spelling wins. Later duplicates are not mapped
                    // in either direction, but they still reach Denoms.
                    if (!m_SpellingId.ContainsKey(t.Spelling))
                    {
                        m_SpellingId.Add(t.Spelling, t.Id);
                        m_IdSpelling.Add(t.Id, t.Spelling);
                        // Only positive significance is stored, so GetTermSignific returns 0 for
                        // the rest.
                        if (t.Signific > 0)
                            m_IdSignific.Add(t.Id, t.Signific);
                    }
                }
            }
        }


        /// <summary>
        /// Выполняет обратное действие инициированию
        /// </summary>
        public void Deinitialize()
        {
            // Replaces the maps and Denoms with empty ones and closes the table. m_TempBufTerms,
            // m_CurseWords and UserDenoms stay as they are.
            m_SpellingId = new Dictionary<string, int>();
            m_IdSpelling = new Dictionary<int, string>();
            m_IdSignific = new Dictionary<int, float>();
            Denoms = new DenomManager();
            m_Index.Terms.Close();
        }

        /// <summary>
        /// Добавить новый термин
        /// </summary>
        public void AddTerms(ICollection<Term> terms)
        {
            // Uses the same lock as the lookups and Reinitialize, so an add never runs during a
            // reload.
            lock (this)
            {
                _addTerms(terms); 
            }
        }

        /// <summary>
        /// For each term with a spelling, finds the stored record through the buffer or the
        /// spelling map. It merges samples into an existing record or uploads a new one, and writes
        /// the id back into the incoming term.
        /// </summary>
        void _addTerms(ICollection<Term> terms)
        {
            m_Timer.Start();
            foreach (Term r in terms)
            {
                if (string.IsNullOrEmpty(r.Spelling))
                    continue;

                Term ei = null;
                // A buffer hit reuses the loaded record and skips LoadTerm when the same spelling
                // repeats.
                if (!m_TempBufTerms.TryGetValue(r.Spelling, out ei))
                {
                    int id;
                    if (m_SpellingId.TryGetValue(r.Spelling, out id))
                    {
                        Term e = new Term() { Id = id };
                        ei = e;
                        // If loading fails, ei stays null and the term is uploaded again as a new
                        // record.
                        if (!m_Index.Terms.LoadTerm(ei, false))
                            ei = null;
                        else
                            m_TempBufTerms.Add(r.Spelling, ei);
                    }
                }
                if (ei != null)
                {
                    r.Id = ei.Id;
                    // The record is written only when merging actually changed its samples. The
                    // lock on the table matches the other readers and writers of m_Index.Terms.
                    if (ei.MergeSamples(r.Samples))
                    {
                        lock (m_Index.Terms)
                        {
                            m_Index.Terms.UploadTerm(ei, false);
                            m_Index.Terms.Flush();
                        }
                        m_Changed = true;
                    }
                    continue;
                }

                // A new record takes only the spelling and samples. The curse flag is set on an
                // exact, case-sensitive match with the loaded list.
                ei = new Term() { Spelling = r.Spelling, Samples = r.Samples };
                if (m_CurseWords.ContainsKey(r.Spelling))
                    ei.IsCurse = true;
                lock (m_Index.Terms)
                {
                    m_Index.Terms.UploadTerm(ei, false);
                    m_Index.Terms.Flush();
                }
                m_Changed = true;
                // Buffering the new record makes a later occurrence of the same spelling merge
                // into it instead of creating a duplicate.
                m_TempBufTerms.Add(ei.Spelling, ei);

                // The spelling maps to the id of the newly uploaded record.
                m_SpellingId[ei.Spelling] = ei.Id;
                // The id map is filled only if the id is not there yet.
                if (!m_IdSpelling.ContainsKey(ei.Id))
                    m_IdSpelling.Add(ei.Id, ei.Spelling);
                Denoms.AddTerm(ei.Spelling);
                r.Id = ei.Id;
                // The caller's term receives both the new id and the curse flag.
                r.IsCurse = ei.IsCurse;
                m_NewTerms++;
            }

            // When the buffer grows past 100000 entries, it is cleared after the batch, and later
            // spellings are loaded from the table again. The table is optimized only if
            // NeedOptimize(200) says so.
            if (m_TempBufTerms.Count > 100000)
            {
                m_TempBufTerms.Clear();
                if (m_Index.Terms.NeedOptimize(200))
                {
                    lock (m_Index.Terms)
                    {
                        m_Index.Terms.Optimize(10);
                    }
                }
            }


            m_Timer.Stop();
        }


        /// <summary>
        /// Incremented once for each new record created by _addTerms.
        /// </summary>
        int m_NewTerms = 0;

        /// <summary>
        /// Перезагружает индекс терминов (вызывается синхронизатором)
        /// </summary>
        public void Reinitialize()
        {
            // Takes lock(this) first and the table lock second, the same order FindTermBySpelling
            // uses. Keeping that order keeps the two from waiting on each other.
            lock (this)
            {
                lock (m_Index.Terms)
                {
                    // Passes false, so Denoms entries are not added a second time.
                    _loadAllTerms(false);
                }
            }
        }

        /// <summary>
        /// Словарь написание - ид, загруженный в память
        /// </summary>
        Dictionary<string, int> m_SpellingId = new Dictionary<string, int>();

        /// <summary>
        /// The reverse of m_SpellingId, filled in the same places.
        /// </summary>
        Dictionary<int, string> m_IdSpelling = new Dictionary<int, string>();

        /// <summary>
        /// Curse words from the resource, matched exactly against new spellings.
        /// </summary>
        Dictionary<string, bool> m_CurseWords = new Dictionary<string, bool>();

        /// <summary>
        /// Holds only terms with positive significance.
        /// </summary>
        Dictionary<int, float> m_IdSignific = new Dictionary<int, float>();

        /// <summary>
        /// Shared by Initialize and _addTerms. Only Initialize resets it, so time spent adding
        /// builds up.
        /// </summary>
        Stopwatch m_Timer = new Stopwatch();
        LocalRepository m_Index;

        /// <summary>
        /// Найти термин по строковоу написанию
        /// </summary>
        /// <param name="spelling">написание</param>
        /// <returns>термин</returns>
        public Term FindTermBySpelling(string spelling)
        {
            lock (this)
            {
                int id;
                // The match is exact and case-sensitive, because the dictionary uses the default
                // string comparer. An unknown spelling returns null without touching the table.
                if (!m_SpellingId.TryGetValue(spelling, out id))
                    return null;
                Term e = new Term() { Id = id };
                lock (m_Index.Terms)
                {
                    // Also returns null when the record cannot be loaded for a known id.
                    if (!m_Index.Terms.LoadTerm(e, true))
                        return null;
                }
                return e;
            } 
        }

        /// <summary>
        /// Найти термин по идентификатору
        /// </summary>
        /// <param name="id">идентификтаор</param>
        /// <returns>запись термина</returns>
        public string FindTermSpelling(int id)
        {
            lock (this)
            {
                string spel;
                // Reads only the in-memory map; no repository access.
                if (!m_IdSpelling.TryGetValue(id, out spel))
                    return null;
                return spel;
            }
        }


        /// <summary>
        /// Получить сигничность термина
        /// </summary>
        public float GetTermSignific(int id)
        {
            lock (this)
            {
                float sign;
                // Missing ids give 0.
                if (!m_IdSignific.TryGetValue(id, out sign))
                    return 0;
                return sign;
            }
        }




        /// <summary>
        /// Отобрать термины
        /// </summary>
        public List<Term> GetTerms(GetItemsParameters p)
        {
            // A null p is replaced by defaults. A FirstIndex below 1 is raised to 1 and written
            // back into the caller's object.
            if (p == null)
                p = new GetItemsParameters();
            List<Term> res = new List<Term>();
            string substr = null;
            // The filter ignores case by upper-casing both the pattern and each spelling.
            if (!string.IsNullOrEmpty(p.Substring))
                substr = p.Substring.ToUpper();
            lock (m_Index.Terms)
            {
                if (p.FirstIndex < 1)
                    p.FirstIndex = 1;
                m_Index.Terms.BeginFetchAllTerms(p.FirstIndex, null);
                while (true)
                {
                    // A MaxCount of 0 or less means no limit. The limit is checked before each
                    // page and after each added term.
                    if (res.Count >= p.MaxCount && p.MaxCount > 0)
                        break;
                    var list = m_Index.Terms.FetchTerms(p, 1000);
                    if (list == null)
                        break;
                    foreach (Term r in list)
                    {
                        if (substr != null && !r.Spelling.ToUpper().Contains(substr))
                            continue;
                        res.Add(r);
                        if (res.Count >= p.MaxCount && p.MaxCount > 0)
                            break;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Отобрать биграммы
        /// </summary>
        public List<Bigram> GetBigrams(GetItemsParameters p)
        {
            // Each buffer row gives a base term id plus Count pairs. Int column 0 is the second
            // term id, int 1 the persons count, int 2 the total count, and float 0 the
            // significance. A pair is skipped when it falls below a positive minimum or either id
            // has no spelling.
            if (p == null)
                p = new GetItemsParameters();
            List<Bigram> res = new List<Bigram>();
            string substr = null;
            if (!string.IsNullOrEmpty(p.Substring))
                substr = p.Substring.ToUpper();
            lock (m_Index.Bigrams)
            {
                if (p.FirstIndex < 1)
                    p.FirstIndex = 1;
                m_Index.Bigrams.BeginFetchAllFixRecordsBuffer(p.FirstIndex);
                do
                {
                    var list = m_Index.Bigrams.FetchFixRecordsBuffer(1000);
                    if (list == null)
                        break;
                    foreach (FixRecordBaseTable.FixRecordsBuffer r in list)
                    {
                        // FindTermSpelling takes lock(this) while the bigram table lock is held.
                        string baseStr = FindTermSpelling(r.BaseKey);
                        if (baseStr == null)
                            continue;
                        // With MaxCount 2 and a first buffer of 5 passing pairs, this loop stops
                        // after 2 and the do-while condition then ends the fetch.
                        for (int i = 0; i < r.Count && (p.MaxCount <= 0 || res.Count < p.MaxCount); i++)
                        {
                            int tot = r.GetInt(2, i);
                            if (p.MinTotalCount > 0 && tot < p.MinTotalCount)
                                continue;
                            int pers = r.GetInt(1, i);
                            if (p.MinPersonsCount > 0 && pers < p.MinPersonsCount)
                                continue;
                            float sign = r.GetFloat(0, i);
                            if (p.MinSignific > 0 && sign < p.MinSignific)
                                continue;
                            int id = r.GetInt(0, i);
                            string v2 = FindTermSpelling(id);
                            if (v2 == null)
                                continue;
                            // The bigram's spelling joins both terms with one space, and the
                            // substring filter is applied to this joined text.
                            string res1 = string.Format("{0} {1}", baseStr, v2);
                            if (substr != null && !res1.ToUpper().Contains(substr))
                                continue;

                            Bigram bigr = new Bigram() { Id1 = r.BaseKey, Id2 = id, TotalCount = tot, PersonsCount = pers, Signific = sign, Spelling = res1 };
                            res.Add(bigr);
                        }
                    }
                } while (p.MaxCount <= 0 || res.Count < p.MaxCount);
            }
            return res;
        }

        /// <summary>
        /// Буфера термов, которые уже видели
        /// </summary>
        Dictionary<string, Term> m_TempBufTerms = new Dictionary<string, Term>();
    }
}
