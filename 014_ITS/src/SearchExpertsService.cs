/*
 * Ranks people against a free text by matching the text's terms and term pairs to weighted index
 * tables held by an Engine. Initialize must run first, because every search path reads the stored
 * engine. Both public search methods call _process. It analyzes the text, collects terms and
 * bigrams, and can add associated terms from TermsTerms. It then gathers per-person weights from
 * the TermsPersons, BigramsPersons and TermsEmployees tables. These are combined into one Rank per
 * person, normalized to sum to 1, sorted, and filled in from Staff. GetTextItems reuses the
 * analysis step only, and each shared index table is locked while it is read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Dratalix.Ner.Core;
using Dratalix.Morph;
using Dratalix.Unitext;
using EP.Repository;
using Dratalix.Util;
using ITS.Ex;
using ITS.Repository;
using ITS.Internal;

namespace ITS
{
    public class SearchExpertsService:IDisposable
    {
        /// <summary>
        /// Set by Initialize; _process and GetTextItems dereference it, so calling them before
        /// Initialize throws a NullReferenceException.
        /// </summary>
        private Engine m_Engine;//ссылка на экземпляр полного класса

        /// <summary>
        /// Конструктор
        /// </summary>
        public SearchExpertsService()
        {
        }

        /// <summary>
        /// Инициализация сервиса
        /// </summary>
        /// <param name="engine">ссылка на экземпляр полного класса</param>
        public void Initialize(Engine engine)
        {
            m_Engine = engine;
            ConsoleHelper.Write("\r\nInitializing SearchExpertsService ... ");
            // Prepares the static text analyzer with the loading settings; the same Loading config
            // is passed again to AnalizeSearchText on each search.
            TextAnalyzeHelper.Initialize(engine.Config.Loading);
            ConsoleHelper.Write(" OK");
            // Classify mode is only reported here; in _process it disables TermsTerms expansion,
            // the TermsMaxCount trim and the TermsEmployees pass, forces bigram collection, and
            // enables the per-person floor value used by AlgoClass.
            if (m_Engine.Config.ClassifyRegim == true)
            {
                ConsoleHelper.Write("\r\nRegim: classify");
            }
        }

        #region IDisposable Members

        /// <summary>
        ///  Освобождение памяти, отключение обработчиков событий
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        /// <summary>
        /// Поиск экспертов по тексту
        /// </summary>
        /// <param name="text">текст</param>
        /// <param name="settings">конфигурация поиска (если не указана, то взять конфигурацию из файла)</param>
        /// <returns>эксперты (null, если не удалось распознать текст)</returns>
        public List<Person> SearchExperts(string text, SearchConfig settings = null)
        {
            // minInfo is true, so per-expert contribution lists are not built; they are not needed
            // for the plain Person result.
            SearchExpertsResultEx res = _process(text, settings ?? m_Engine.Config.Search, null, null, true);
            if (res == null)
                return null;
            List<Person> list = new List<Person>();
            // Staff data was already copied onto each SearchExpert inside _process; Rank is
            // assigned after CopyTo so the normalized score is what the caller receives.
            foreach (SearchExpert ex in res.Experts)
            {
                Person r = new Person();
                ex.CopyTo(r);
                r.Rank = ex.Rank;
                list.Add(r);
            }
            return list;
        }

        /// <summary>
        /// Поиск экспертов по тексту
        /// </summary>
        /// <param name="text">текст</param>
        /// <param name="settings">настройки (если не указаны, то взять из файла)</param>
        /// <returns>результаты в расширенном виде</returns>
        public SearchExpertsResultEx SearchExpertsEx(string text, SearchConfig settings)
        {
            // minInfo is false, so each expert's Items records every search item that contributed
            // and its raw coefficient.
            return _process(text, settings ?? m_Engine.Config.Search, null, null, false);
        }

        /// <summary>
        /// userTermCoefs maps term spelling to a coefficient: 0 drops the term, a positive value
        /// replaces its significance. Both public callers pass null for it.
        /// </summary>
        private SearchExpertsResultEx _process(string text, SearchConfig settings, Dictionary<string, float> userTermCoefs = null, string userName = null, bool minInfo = false)
        {
            // Null or empty text yields null, the same result as a failed analysis, so callers get
            // null rather than an empty list.
            if (string.IsNullOrEmpty(text))
                return null;
            if (settings == null)
                settings = m_Engine.Config.Search;
            // The stopwatches stay null when LogSilent is set; each later use of sw is guarded by
            // LogSearchProcessDetail and not LogSilent, and sw_all by not LogSilent, matching how
            // they are created here.
            Stopwatch sw_all = null; Stopwatch sw = null;
            if (settings.LogSilent == false)
            {
                // Only the first 100 characters of a long text are logged, followed by the full
                // length.
                if (text.Length > 100)
                    ConsoleHelper.Write("\r\nSearch text: {0}... ({1} chars)", text.Substring(0, 100), text.Length);
                else ConsoleHelper.Write("\r\nSearch text: {0} ", text);
                if (userTermCoefs != null && userTermCoefs.Count > 0 && settings.LogSearchProcessDetail == true)
                {
                    ConsoleHelper.Write("\r\nParams: ");
                    foreach (KeyValuePair<string, float> pair in userTermCoefs)
                        ConsoleHelper.Write("({0}:{1}) ", pair.Key, pair.Value);
                }
                sw_all = Stopwatch.StartNew();
                if (settings.LogSearchProcessDetail == true)
                {
                    sw = Stopwatch.StartNew();
                }
            }

            List<TextAnalyzeHelper.TermEntryEx> tes = null;
            try
            {
                // An analysis exception is logged and turned into a null result instead of
                // propagating to the caller.
                tes = TextAnalyzeHelper.AnalizeSearchText(text, m_Engine.Term, m_Engine.Config.Loading);
                if (tes == null)
                    return null;
            }
            catch (Exception ex)
            {
                ConsoleHelper.Write("\r\nERROR by analize text: {0} ", ex.ToString());
                return null;
            }

            SearchExpertsResultEx res = new SearchExpertsResultEx();
            // Keyed by term Id, so a term repeated in the text keeps the character positions of
            // its first occurrence.
            Dictionary<int, SearchItem> terms = new Dictionary<int, SearchItem>();
            foreach (TextAnalyzeHelper.TermEntryEx te in tes)
            {
                // Entries with Term2 set are bigrams and are handled in the second pass; here only
                // single terms not yet seen are taken.
                if (te.Term != null && te.Term2 == null && !terms.ContainsKey(te.Term.Id))
                {
                    if (te.Term.IsCurse && m_Engine.Config.CurseControl)
                        continue;
                    // Correction.TermsCoef is checked after the user coefficient and writes the
                    // same variable, so it wins. For example, user 0.5 and correction 2 give
                    // Signific 2. A zero from either source drops the term, and a negative value
                    // leaves the stored Signific, because only values above 0 replace it.
                    float userTermCoef = 0;
                    if (userTermCoefs != null && userTermCoefs.ContainsKey(te.Term.Spelling))
                    {
                        if ((userTermCoef = userTermCoefs[te.Term.Spelling]) == 0)
                            continue;
                    }
                    if (settings.Correction != null && settings.Correction.TermsCoef.ContainsKey(te.Term.Id))
                    {
                        if ((userTermCoef = settings.Correction.TermsCoef[te.Term.Id]) == 0)
                            continue;
                    }
                    SearchItem si = new SearchItem { Typ = SearchItemType.Term, Id = te.Term.Id, Spelling = te.Term.Spelling, Signific = te.Term.Signific, };
                    si.BeginChar = te.BeginChar; si.EndChar = te.EndChar;
                    if (userTermCoef > 0)
                    {
                        si.Signific = userTermCoef;
                    }
                    terms.Add(te.Term.Id, si);
                }
            }
            // Nested map from first term Id to second term Id to a bigram item; bgrCount counts
            // distinct pairs added.
            Dictionary<int, Dictionary<int, SearchItem>> bgrs = new Dictionary<int, Dictionary<int, SearchItem>>(); int bgrCount = 0;
            if (settings.CoefBP > 0)
            {
                // Bigrams are collected in classify mode, or when the threshold is 0 (no limit),
                // or when the term count is at most a positive threshold. With a threshold of 20,
                // a text with 15 terms uses bigrams and one with 25 does not.
                if (m_Engine.Config.ClassifyRegim || settings.UseBigramsIfTotalTermsLessThan == 0 || (terms.Count <= settings.UseBigramsIfTotalTermsLessThan && settings.UseBigramsIfTotalTermsLessThan > 0))
                {
                    foreach (TextAnalyzeHelper.TermEntryEx te in tes)
                    {
                        // Both halves must have survived term filtering above, so a pair
                        // containing a dropped term is never used.
                        if (te.Term != null && te.Term2 != null && terms.ContainsKey(te.Term.Id) && terms.ContainsKey(te.Term2.Id))
                        {
                            // Unlike single terms, pairs with a curse part are skipped even when
                            // CurseControl is off.
                            if (te.Term.IsCurse || te.Term2.IsCurse)
                                continue;
                            // Signific stays 0 unless a correction supplies a nonzero value; a
                            // zero Signific is later derived from the index data when the bigram
                            // first matches a person.
                            float userBigramCoef = 0;
                            if (settings.Correction != null && settings.Correction.BigrsCoef.ContainsKey(te.Term.Id))
                            {
                                SortedDictionary<int, float> sbc = settings.Correction.BigrsCoef[te.Term.Id];
                                if (sbc.ContainsKey(te.Term2.Id))
                                {
                                    if ((userBigramCoef = sbc[te.Term2.Id]) == 0)
                                        continue;
                                }
                            }

                            Dictionary<int, SearchItem> bgrs2;
                            if (!bgrs.TryGetValue(te.Term.Id, out bgrs2))
                                bgrs.Add(te.Term.Id, bgrs2 = new Dictionary<int, SearchItem>());
                            // The first occurrence of a pair keeps its positions; later repeats
                            // are ignored.
                            if (!bgrs2.ContainsKey(te.Term2.Id))
                            {
                                bgrs2.Add(te.Term2.Id, new SearchItem
                                {
                                    Typ = SearchItemType.Bigram,
                                    Id = te.Term.Id,
                                    Id2 = te.Term2.Id,
                                    BeginChar = te.BeginChar,
                                    EndChar = te.EndChar,
                                    Signific = userBigramCoef,
                                });
                                bgrCount++;
                            }
                        }
                    }
                }
            }
            if (settings.LogSearchProcessDetail == true && settings.LogSilent == false)
            {
                sw.Stop();
                ConsoleHelper.Write("\r\nFind {0} terms and about {1} bigrams in search text ", terms.Count, bgrCount);
                ConsoleHelper.Write(" - {0} sec ", (int)sw.Elapsed.TotalSeconds);
            }
            //запросить биграммы термов из базы
            if (m_Engine.Config.ClassifyRegim == false && settings.CoefTT > 0 && terms.Count < settings.UseTermsTermsIfTotalTermsLessThan)
            {
                Dictionary<int, float> ttterms = new Dictionary<int, float>();
                if (settings.LogSearchProcessDetail == true && settings.LogSilent == false)
                {
                    ConsoleHelper.Write("\r\n  Get TermsTerms for {0} terms", terms.Count);
                    sw.Reset();
                    sw.Start();
                }
                FixRecordBaseTable.FixRecordsBuffer fixRecords;
                // The table object is used as the lock, so other users of it must lock the same
                // object.
                lock (m_Engine.Index.TermsTerms)
                {
                    foreach (SearchItem si in terms.Values)
                    {
                        fixRecords = m_Engine.Index.TermsTerms.GetFixRecords(si.Id);
                        if (fixRecords != null)
                        {
                            for (int i = 0; i < fixRecords.Count; i++)
                            {
                                // Column 0 holds an associated term Id; terms already in the query
                                // are never candidates.
                                int termIndex = fixRecords.GetInt(0, i);
                                if (!terms.ContainsKey(termIndex))
                                {
                                    if (!ttterms.ContainsKey(termIndex))
                                        ttterms.Add(termIndex, 0);
                                    float weight = 0;
                                    // With gamma 1 the stored weight in float column 2 is used
                                    // directly. Otherwise the weight is log(frequency)^(1-gamma)
                                    // times significance^(1+gamma). For example, gamma 0.5,
                                    // frequency e^4 and significance 0.5 give 2 times about 0.354,
                                    // so about 0.707. A candidate with zero significance gets
                                    // weight 0.
                                    if (settings.TermsTermsGamma == 1)
                                        weight = fixRecords.GetFloat(2, i);
                                    else
                                    {
                                        weight = fixRecords.GetFloat(1, i);//Frequency
                                        if (weight > 0)
                                            weight = (float)Math.Pow((double)Math.Log(weight), (double)(1 - settings.TermsTermsGamma));
                                        float termSignific = m_Engine.Term.GetTermSignific(termIndex);
                                        if (termSignific == 0)
                                            weight = 0;
                                        else weight *= (float)Math.Pow(termSignific, 1 + settings.TermsTermsGamma);
                                    }
                                    // Scaling by the source term's significance lets heavier query
                                    // terms pull in their associates more strongly.
                                    weight *= si.Signific; //some impact
                                    // Scores add up over every query term that links to the same
                                    // candidate.
                                    ttterms[termIndex] += weight;
                                }
                            }
                        }
                    }
                }
                if (settings.LogSearchProcessDetail == true && settings.LogSilent == false)
                {
                    sw.Stop();
                    ConsoleHelper.Write(" - {0} sec ", (int)sw.Elapsed.TotalSeconds);
                }
                if (ttterms.Count > 0)
                {
                    // Computes the mean and population standard deviation of candidate scores,
                    // then keeps only those whose z-score exceeds TermsTermsSigmaLevel. For scores
                    // 1, 2, 3 and 6: mean 3, deviation about 1.87; at level 1 only 6 (z about 1.6)
                    // is kept.
                    float avgValue = 0;
                    foreach (float tf in ttterms.Values)
                        avgValue += (float)tf;
                    avgValue /= ttterms.Count;

                    float sum = 0;
                    foreach (float tf in ttterms.Values)
                        sum += (float)(tf - avgValue) * (float)(tf - avgValue);
                    sum /= ttterms.Count; //variance
                    sum = (float)Math.Sqrt(sum); //standard deviation

                    List<TempStatPair> lst = new List<TempStatPair>();
                    foreach (KeyValuePair<int, float> pair in ttterms)
                    {
                        float sigma = (pair.Value - avgValue) / sum;
                        if (sigma > settings.TermsTermsSigmaLevel)
                        {
                            lst.Add(new TempStatPair { Ind = pair.Key, Val = pair.Value });
                        }
                    }
                    // Sorted by descending score so the cap below keeps the strongest candidates.
                    lst.Sort(new TempStatPairComparer());
                    if (settings.TermsTermsMaxCount > 0 && lst.Count > settings.TermsTermsMaxCount)
                        lst.RemoveRange(settings.TermsTermsMaxCount, lst.Count - settings.TermsTermsMaxCount);
                    Term tempTerm;
                    lock (m_Engine.Index.Terms)
                    {
                        foreach (TempStatPair p in lst)
                        {
                            tempTerm = new Term { Id = p.Ind };
                            // Candidates that LoadTerm cannot fill are skipped. The Add cannot
                            // collide, because candidates exclude Ids already in terms. Expanded
                            // terms carry no character positions.
                            if (m_Engine.Index.Terms.LoadTerm(tempTerm, true) == true)
                            {
                                if (tempTerm.IsCurse && m_Engine.Config.CurseControl)
                                    continue;
                                float sign = GetTermSignific(tempTerm, userTermCoefs);
                                terms.Add(tempTerm.Id, new SearchItem { Typ = SearchItemType.TermTerm, Id = tempTerm.Id, Spelling = tempTerm.Spelling, Signific = sign, });
                            }
                        }
                    }
                }
            }

            // At this point Items holds single and expanded terms; bigrams are appended only after
            // the TermsPersons pass.
            foreach (SearchItem si in terms.Values)
                res.Items.Add(si);

            // Sort uses SearchItem's own ordering, and the first TermsMaxCount items are kept;
            // terms.Count equals Items.Count here.
            if (m_Engine.Config.ClassifyRegim == false && settings.TermsMaxCount > 0 && terms.Count > settings.TermsMaxCount)
            {
                res.Items.Sort();
                res.Items.RemoveRange(settings.TermsMaxCount, res.Items.Count - settings.TermsMaxCount);
            }
            if (settings.LogSearchProcessDetail == true && settings.LogSilent == false)
            {
                ConsoleHelper.Write("\r\n  Get TermsPersons for {0} terms", res.Items.Count);
                sw.Reset();
                sw.Start();
            }
            Dictionary<SearchItem, Dictionary<int, float>> terms_persons_db = new Dictionary<SearchItem, Dictionary<int, float>>();
            // The lock covers the whole loop, so every TermsPersons lookup for this search runs
            // under one lock.
            lock (m_Engine.Index.TermsPersons)
            foreach (SearchItem si in res.Items)
            {
                if (si.Id <= 0)
                    continue;
                FixRecordBaseTable.FixRecordsBuffer fixRecords = null;
                // Each row gives a person Id (int column 0) and a weight (float column 0); if a
                // person repeats within one term, the first row wins.
                fixRecords = m_Engine.Index.TermsPersons.GetFixRecords(si.Id);
                if (fixRecords != null)
                {
                    Dictionary<int, float> foundPers = new Dictionary<int, float>();
                    terms_persons_db.Add(si, foundPers);
                    SortedDictionary<int, float> elems = null;
                    // TermsPersCoef maps term Id to person Id to a replacement weight. Persons
                    // listed there but absent from the index are still added after the loop.
                    if (settings.Correction != null)
                        settings.Correction.TermsPersCoef.TryGetValue(si.Id, out elems);
                    for (int i = 0; i < fixRecords.Count; i++)
                    {
                        int expertId = 0;
                        if (!foundPers.ContainsKey(expertId = fixRecords.GetInt(0, i)))
                        {
                            float coef = fixRecords.GetFloat(0, i);
                            if (elems != null && elems.ContainsKey(expertId))
                            {
                                coef = elems[expertId];
                            }
                            foundPers.Add(expertId, coef);
                        }
                    }
                    if (elems != null) //если тут есть элементы; которых нет в базе; нужно добавить
                        foreach (KeyValuePair<int, float> pair in elems)
                            if (!foundPers.ContainsKey(pair.Key))
                                foundPers.Add(pair.Key, pair.Value);
                }
            }
            if (settings.LogSearchProcessDetail == true && settings.LogSilent == false)
            {
                sw.Stop();
                ConsoleHelper.Write(" - {0} sec ", (int)sw.Elapsed.TotalSeconds);
            }

            // In classify mode, all lists every known person, and nepArea = ln(1/(2N)) serves as
            // the log-value floor. For N = 50 it is ln(0.01), about -4.605. Outside classify mode
            // all stays empty and nepArea stays 0.
            List<int> all = new List<int>(); float nepArea = 0;
            if (m_Engine.Config.ClassifyRegim)
            {
                foreach (Person p in m_Engine.GetPersons())
                    all.Add(p.Id);
                if (all.Count > 0)
                    nepArea = (float)Math.Log((float)1 / ((float)all.Count * 2));
            }

            Dictionary<int, SearchExpert> peopleMap = new Dictionary<int, SearchExpert>();
            // Reused for each item to mark which persons had evidence for it, so the rest can
            // receive the floor value.
            Dictionary<int, bool> alreadyFound = new Dictionary<int, bool>();
            foreach (KeyValuePair<SearchItem, Dictionary<int, float>> pair in terms_persons_db)
            {
                alreadyFound.Clear();
                foreach (KeyValuePair<int, float> pair2 in pair.Value)
                {
                    SearchExpert se;
                    if (!peopleMap.TryGetValue(pair2.Key, out se))
                        peopleMap.Add(pair2.Key, se = new SearchExpert { Id = pair2.Key, });
                    float curValForItem = pair2.Value;
                    float rank = 0;
                    // With AlgoClass the rank is the log of the weight, with weights up to 0.01
                    // floored to nepArea. Otherwise it is weight times the item's significance.
                    // With AlgoClass outside classify mode the floor is 0.
                    if (settings.AlgoClass)
                    {
                        if (pair2.Value <= 0.01)
                            rank = nepArea;
                        else rank = (float)Math.Log(pair2.Value);
                        alreadyFound.Add(pair2.Key, true);
                    }
                    else rank = pair2.Value * pair.Key.Signific;
                    // Expanded terms feed RankTT; direct terms feed RankTP, so the two can be
                    // weighted separately later.
                    if (pair.Key.Typ == SearchItemType.TermTerm)
                        se.RankTT += rank;
                    else se.RankTP += rank;
                    // Coef records the raw index weight, before the log or significance scaling.
                    if (minInfo == false)
                        se.Items.Add(new SearchItemPerson { Item = pair.Key, Coef = curValForItem });
                }
                // Every known person without evidence for this item gets nepArea added, so in
                // classify mode each item contributes to every person's sum of log values.
                if (settings.AlgoClass)
                {
                    foreach (int ind in all)
                    {
                        if (!alreadyFound.ContainsKey(ind))
                        {
                            SearchExpert se;
                            if (!peopleMap.TryGetValue(ind, out se))
                                peopleMap.Add(ind, se = new SearchExpert { Id = ind, });
                            se.RankTP += nepArea;
                        }
                    }
                }
            }

            // Keyed by the joined spellings, so each displayed bigram appears once in the result
            // items.
            Dictionary<string, SearchItem> bigramsForDisplay = new Dictionary<string, SearchItem>();
            if (settings.CoefBP > 0 && bgrs.Count > 0)
            {
                if (settings.LogSearchProcessDetail == true && settings.LogSilent == false)
                {
                    ConsoleHelper.Write("\r\n  Get BigramsPersons for {0} bigrams", bgrCount);
                    sw.Reset();
                    sw.Start();
                }
                foreach (KeyValuePair<int, Dictionary<int, SearchItem>> pair in bgrs)
                {
                    FixRecordBaseTable.FixRecordsBuffer records = null;
                    // The lock is held only for the fetch; the returned buffer is read after the
                    // lock is released.
                    lock (m_Engine.Index.BigramsPersons)
                        records = m_Engine.Index.BigramsPersons.GetFixRecords(pair.Key);
                    if (records != null)
                    {
                        foreach (KeyValuePair<int, SearchItem> pair2 in pair.Value)
                        {
                            // Find gives the first row for the second term; the while loop below
                            // walks consecutive rows while column 0 still equals that Id.
                            int ind = records.Find(pair2.Key);
                            if (ind >= 0)
                            {
                                alreadyFound.Clear();
                                SortedDictionary<int, float> elems = null;
                                if (settings.Correction != null && settings.Correction.BigrsPersCoef.ContainsKey(pair.Key))
                                {
                                    SortedDictionary<int, SortedDictionary<int, float>> bigrs = settings.Correction.BigrsPersCoef[pair.Key];
                                    bigrs.TryGetValue(pair2.Key, out elems); //если не нашлось - то не страшно; elems - такой же(null)
                                }

                                while (ind < records.Count && records.GetInt(0, ind) == pair2.Key)
                                {
                                    float bigramCoef = records.GetFloat(0, ind);
                                    // Rows with a non-positive coefficient are skipped entirely,
                                    // and those persons are not marked as found.
                                    if (bigramCoef > 0)
                                    {
                                        int peopleIndex = records.GetInt(1, ind);
                                        // A correction value replaces the index coefficient and is
                                        // scaled by the bigram's significance.
                                        if (elems != null && elems.ContainsKey(peopleIndex))
                                        {
                                            bigramCoef = elems[peopleIndex] * pair2.Value.Signific;
                                        }
                                        // m sums the logs of the counts in int columns 2 and 3
                                        // when they exceed 1. For counts 10 and 1, m is ln 10,
                                        // about 2.303.
                                        double mTerm = 0;
                                        int mTerm2 = 0;
                                        if ((mTerm2 = records.GetInt(2, ind)) > 1)
                                            mTerm += Math.Log(mTerm2);
                                        if ((mTerm2 = records.GetInt(3, ind)) > 1)
                                            mTerm += Math.Log(mTerm2);
                                        float m = (float)mTerm;

                                        SearchExpert se;
                                        if (!peopleMap.TryGetValue(peopleIndex, out se))
                                            peopleMap.Add(peopleIndex, se = new SearchExpert { Id = peopleIndex, });
                                        SearchItem hashMapItem = pair2.Value;
                                        // The first matched person for a bigram builds its
                                        // spelling and, if it has no significance yet, sets it to
                                        // coefficient/m. For coefficient 0.46 and m 2.303 this
                                        // gives 0.2. The terms lookups succeed because both Ids
                                        // were required to be in terms when the pair was
                                        // collected.
                                        if (hashMapItem.Spelling == null)
                                        {
                                            if(hashMapItem.Signific == 0 && mTerm > 0)
                                                hashMapItem.Signific = (float)(bigramCoef / mTerm);
                                            hashMapItem.Spelling = string.Format("{0} {1}", terms[hashMapItem.Id].Spelling, terms[hashMapItem.Id2].Spelling);
                                            if (!bigramsForDisplay.ContainsKey(hashMapItem.Spelling))
                                                bigramsForDisplay.Add(hashMapItem.Spelling, hashMapItem);
                                        }
                                        // With AlgoClass, m is replaced by the coefficient for
                                        // display, and the rank uses the log with the nepArea
                                        // floor. Otherwise the raw coefficient is added without
                                        // the bigram's significance.
                                        if (settings.AlgoClass)
                                        {
                                            m = bigramCoef;
                                            if (bigramCoef < 0.01)
                                                se.RankBP += nepArea;
                                            else se.RankBP += (float)Math.Log(bigramCoef);
                                            alreadyFound.Add(peopleIndex, true);
                                        }
                                        else
                                        {
                                            se.RankBP += bigramCoef;
                                            alreadyFound.Add(peopleIndex, true);
                                        }
                                        if (minInfo == false)
                                            se.Items.Add(new SearchItemPerson { Item = hashMapItem, Coef = m});
                                    }
                                    ind++;
                                }
                                // Persons without a positive row for this pair get nepArea, or the
                                // scaled correction value if one exists for them.
                                if (settings.AlgoClass)
                                {
                                    foreach (int peopleIndex in all)
                                    {
                                        if (!alreadyFound.ContainsKey(peopleIndex))
                                        {
                                            float curValForItem = nepArea;
                                            SearchExpert se;
                                            if (!peopleMap.TryGetValue(peopleIndex, out se))
                                                peopleMap.Add(peopleIndex, se = new SearchExpert { Id = peopleIndex, });
                                            if (elems != null && elems.ContainsKey(peopleIndex))
                                                curValForItem = elems[peopleIndex] * pair2.Value.Signific;
                                            se.RankBP += curValForItem;
                                        }
                                    }
                                }
                                else if (elems != null)
                                    foreach (int peopleIndex in all)
                                        if (!alreadyFound.ContainsKey(peopleIndex))
                                        {
                                            float curValForItem = 0;
                                            if (elems != null && elems.ContainsKey(peopleIndex))
                                            {
                                                curValForItem = elems[peopleIndex] * pair2.Value.Signific;
                                                SearchExpert se;
                                                if (!peopleMap.TryGetValue(peopleIndex, out se))
                                                    peopleMap.Add(peopleIndex, se = new SearchExpert { Id = peopleIndex, });
                                                se.RankBP += curValForItem;
                                            }
                                        }
                            }
                        }
                    }
                }

                // Bigrams are appended after the TermsMaxCount trim, so they do not count against
                // that cap.
                foreach (SearchItem si in bigramsForDisplay.Values)
                    res.Items.Add(si);
                if (settings.LogSearchProcessDetail == true && settings.LogSilent == false)
                {
                    sw.Stop();
                    ConsoleHelper.Write(", use {0} bigrams - {1} sec ", bigramsForDisplay.Count, (int)sw.Elapsed.TotalSeconds);
                }

            }
            // Only direct terms feed the employees table; expanded terms and bigrams are excluded.
            // Each positive relation is scaled by the term's significance.
            if (settings.CoefTE > 0 && m_Engine.Config.ClassifyRegim == false)
            {
                foreach (SearchItem si in res.Items)
                {
                    if (si.Typ == SearchItemType.Term)
                    {
                        FixRecordBaseTable.FixRecordsBuffer fixRecords = null;
                        lock (m_Engine.Index.TermsEmployees)
                            fixRecords = m_Engine.Index.TermsEmployees.GetFixRecords(si.Id);
                        if (fixRecords != null)
                        {
                            for (int i = 0; i < fixRecords.Count; i++)
                            {
                                int empInd = fixRecords.GetInt(0, i);
                                float empRel = fixRecords.GetFloat(0, i);
                                if (empRel > 0)
                                {
                                    SearchExpert se;
                                    if (!peopleMap.TryGetValue(empInd, out se))
                                        peopleMap.Add(empInd, se = new SearchExpert { Id = empInd, });
                                    empRel *= si.Signific;
                                    se.RankTE += empRel;
                                }
                            }
                        }
                    }
                }
            }
            res.Experts.AddRange(peopleMap.Values);
            // Sorted again because bigram items were appended after the earlier sort.
            res.Items.Sort();
            // In this branch RankTP and RankBP are log sums. Each is shifted by its maximum,
            // exponentiated with +10 so the top value is e^10 (about 22026), and divided by the
            // column sum. For log ranks -3 and -5 the shares are about 0.881 and 0.119. RankTT and
            // RankTE do not enter this branch.
            if (settings.AlgoClass)
            {
                // The minimum starts at 0, and the maximum search starts from that minimum, so the
                // maximum is found even when all log sums are negative.
                float minTP = 0, minBP = 0;
                foreach (SearchExpert se in res.Experts)
                {
                    if (se.RankTP < minTP)
                        minTP = se.RankTP;
                    if (se.RankBP < minBP)
                        minBP = se.RankBP;
                }
                float tp = minTP, bp = minBP;
                foreach (SearchExpert se in res.Experts)
                {
                    if (se.RankTP > tp)
                        tp = se.RankTP;
                    if (se.RankBP > bp)
                        bp = se.RankBP;
                }
                float sumTP = 0, sumBP = 0;
                foreach (SearchExpert se in res.Experts)
                {
                    double aa = se.RankTP - tp + 10;//не получается без нижней границы -> слишком маленькие числа; e^-10 - в самый раз
                    aa = Math.Exp(aa);
                    // If exp overflows to infinity in double or in float, that component is set to
                    // 0 and left out of the sum.
                    if (!double.IsInfinity(aa))
                    {
                        float bb = (float)aa;
                        if (!float.IsInfinity(bb))
                        {
                            se.RankTP = bb;
                            sumTP += se.RankTP;
                        }
                        else se.RankTP = 0;
                    }
                    else se.RankTP = 0;
                    aa = se.RankBP - bp + 10;
                    aa = Math.Exp(aa);
                    if (!double.IsInfinity(aa))
                    {
                        float bb = (float)aa;
                        if (!float.IsInfinity(bb))
                        {
                            se.RankBP = bb;
                            sumBP += se.RankBP;
                        }
                        else se.RankBP = 0;
                    }
                    else se.RankBP = 0;
                }
                float t = 0;
                foreach (SearchExpert se in res.Experts)
                {
                    float TP = se.RankTP;
                    float BP = se.RankBP;
                    if (sumTP > 0)
                    {
                        TP = TP / sumTP;
                        // A zero coefficient also clears the stored component, so it does not
                        // appear in the expert's detail.
                        if (settings.CoefTP == 0)
                            TP = se.RankTP = 0;
                    }
                    if (sumBP > 0)
                    {
                        BP = BP / sumBP;
                        if (settings.CoefBP == 0)
                            BP = se.RankBP = 0;
                    }
                    se.Rank = BP * settings.CoefBP + TP * settings.CoefTP;
                    t += se.Rank;
                }
                // AbsRank keeps the pre-normalization score, and Rank becomes a share of the
                // total; when the total is 0 neither changes.
                if(t > 0)
                foreach (SearchExpert se in res.Experts)
                {
                    se.AbsRank = se.Rank;
                    se.Rank /= t;
                }
            }
            else
            {
                // Each component is scaled by its coefficient and divided by its maximum across
                // experts, so the best expert in a component gets exactly that coefficient. For
                // CoefTP 1, RankTP 3 and a maximum of 6, the contribution is 0.5.
                float maxForTP = -100000, maxForTT = -1000000, maxForBP = -1000000, maxForTE = -1000000;
                foreach (SearchExpert se in res.Experts)
                {
                    if (se.RankTP > maxForTP)
                        maxForTP = se.RankTP;
                    if (se.RankTT > maxForTT)
                        maxForTT = se.RankTT;
                    if (se.RankBP > maxForBP)
                        maxForBP = se.RankBP;
                    if (se.RankTE > maxForTE)
                        maxForTE = se.RankTE;
                }

                float avgSign = 0, avgTermTermSign = 0;
                int countSigned = 0, countTermSigned = 0;
                // Averages significance over items that are not expanded terms; avgSign is what
                // MultTPAverageSignTerms multiplies in.
                foreach (SearchItem si in terms.Values)
                {
                    if (si.Typ == SearchItemType.TermTerm)
                    {
                        avgTermTermSign += si.Signific;
                        countTermSigned++;
                    }
                    else
                    {
                        avgSign += si.Signific;
                        countSigned++;
                    }
                }
                if (countSigned > 0)
                    avgSign /= countSigned;
                if (countTermSigned > 0)
                    avgTermTermSign /= countTermSigned;

                float avgBSign = 0;
                foreach (SearchItem si in bigramsForDisplay.Values)
                    avgBSign += si.Signific;
                if (bigramsForDisplay.Count > 0)
                    avgBSign /= bigramsForDisplay.Count;

                float sumRank = 0;
                foreach (SearchExpert se in res.Experts)
                {
                    float aa = se.RankTP * settings.CoefTP;
                    if (maxForTP != 0)
                        aa /= maxForTP;
                    // Scales the direct-term part by the average significance of the text's own
                    // terms, so a text made of weak terms lowers that part.
                    if (settings.MultTPAverageSignTerms)
                        aa *= avgSign;
                    if (settings.CoefTP == 0)
                        se.RankTP = 0;
                    se.Rank = aa;
                    aa = se.RankTT * settings.CoefTT;
                    if (maxForTT != 0)
                        aa /= maxForTT;
                    se.Rank += aa;
                    aa = se.RankBP * settings.CoefBP;
                    if (maxForBP != 0)
                        aa /= maxForBP;
                    if (settings.CoefBP == 0)
                        se.RankBP = 0;
                    se.Rank += aa;
                    // The employee part is added only when its maximum is nonzero.
                    if (maxForTE != 0)
                    {
                        aa = se.RankTE * settings.CoefTE / maxForTE;
                        se.Rank += aa;
                    }
                    sumRank += se.Rank;
                }

                // Normalizes ranks to sum to 1, keeping the unnormalized value in AbsRank.
                if (sumRank > 0)
                    foreach (SearchExpert se in res.Experts)
                    {
                        se.AbsRank = se.Rank;
                        se.Rank /= sumRank;
                    }
            }
            // Descending by Rank, so the truncation below keeps the best experts.
            res.Experts.Sort(new RankComparer { Typ = RankComparer.CompTyp.Rank });
            for (int i = 0; i < res.Experts.Count; i++)
            {
                // Stops at the first non-positive rank or at MaxExperts. Removing persons missing
                // from Staff, or expired ones, shifts later experts down. If MaxExperts is 3 and
                // the second expert is missing, the next one takes its place and three are still
                // kept.
                if (res.Experts[i].Rank <= 0 || (settings.MaxExperts > 0 && i >= settings.MaxExperts))
                {
                    res.Experts.RemoveRange(i, res.Experts.Count - i);
                    break;
                }
                Person dbPerson = m_Engine.Staff.FindPersonById(res.Experts[i].Id);
                if (dbPerson == null)
                {
                    res.Experts.RemoveAt(i);
                    i--;
                }
                else if (m_Engine.Config.Loading.IgnoreExpiredPersons && dbPerson.IsExpired)
                {
                    res.Experts.RemoveAt(i);
                    i--;
                }
                else
                {
                    // Fills the expert with the stored person's data; this is what SearchExperts
                    // later copies into its Person.
                    dbPerson.CopyTo(res.Experts[i]);
                }
            }
            if(settings.LogSilent == false)
            {
                sw_all.Stop();
                if (settings.LogSearchProcessDetail == true)
                    ConsoleHelper.Write("\r\nFind {0} experts - {1} sec", res.Experts.Count, sw_all.Elapsed.TotalSeconds);
                else ConsoleHelper.Write(" - {0} experts by {1} sec", res.Experts.Count, sw_all.Elapsed.TotalSeconds);
            }
            return res;
        }

        /// <summary>
        /// Candidate associated term Id with its accumulated score, used for sorting and capping.
        /// </summary>
        private class TempStatPair
        {
            public int Ind;
            public float Val;
        }

        private class TempStatPairComparer : IComparer<TempStatPair>
        {
			#region IComparer Members

            /// <summary>
            /// Orders by descending Val, so the highest scores come first.
            /// </summary>
            public int Compare(TempStatPair x, TempStatPair y)
			{
				if(x.Val > y.Val)
                    return - 1;
                if (x.Val < y.Val)
                    return 1;
                return 0;
			}

            #endregion
        }

        /// <summary>
        /// Compares experts only by Rank; Typ only reverses the order, to ascending for Rank2.
        /// </summary>
        private class RankComparer : IComparer<SearchExpert>
        {
            #region IComparer Members

            public enum CompTyp
            {
                Rank, Rank2, Terms, TermsTerms, Bigrams, Entities
            }

            public CompTyp Typ;

            private float getVal(SearchExpert x)
            {
                return x.Rank;
            }

            public int Compare(SearchExpert x, SearchExpert y)
            {
                float xval = getVal(x);
                float yval = getVal(y);
                if (xval > yval)
                    return Typ != CompTyp.Rank2 ? -1 : 1;
                if (xval < yval)
                    return Typ != CompTyp.Rank2 ? 1 : -1;
                return 0;
            }

            #endregion
        }

        /// <summary>
        /// Curse terms get 0 whatever the settings. Otherwise a user coefficient keyed by spelling
        /// overrides the stored significance, including a 0.
        /// </summary>
        private static float GetTermSignific(Term t, Dictionary<string, float> userTermCoefs)
        {
            if (t.IsCurse)
                return 0;
            if (userTermCoefs == null)
                return t.Signific;
            if (!userTermCoefs.ContainsKey(t.Spelling))
                return t.Signific;
            return userTermCoefs[t.Spelling];
        }

        #region GetTextItems
        
        /// <summary>
        /// Метод для взаимодействия с DS 
        /// </summary>
        /// <param name="text">Текстовый документ, загружаемый в DS</param>
        /// <returns>Список термов</returns>
        public List<DataItem> GetTextItems(string text, int maxCount)
        {
            List<TextAnalyzeHelper.TermEntryEx> tes = null;
            try
            {
                tes = TextAnalyzeHelper.AnalizeSearchText(text, m_Engine.Term, m_Engine.Config.Loading);
                if (tes == null)
                    return null;
            }
            catch (Exception ex)
            {
                ConsoleHelper.Write("\r\nERROR by analize text: {0} ", ex.ToString());
                return null;
            }
            
            Dictionary<int, DataItem> terms = new Dictionary<int, DataItem>();
            
            foreach (TextAnalyzeHelper.TermEntryEx te in tes)
            {
                if (te.Term != null && te.Term2 == null && !terms.ContainsKey(te.Term.Id))
                {
                    if (te.Term.IsCurse && m_Engine.Config.CurseControl)
                        continue;
                    // The Term itself is stored as the item, so the returned list holds the
                    // analyzer's Term instances.
                    terms.Add(te.Term.Id, te.Term);
                }
            }
            {
                List<DataItem> items = new List<DataItem>(terms.Values);
                // Sorted before trimming so that the cap keeps the items first in DataItem's
                // ordering.
                items.Sort();
                if (maxCount > 0 && items.Count > maxCount)
                    items.RemoveRange(maxCount, items.Count - maxCount);

                return items;
            }            
        }
        #endregion
    } 
}
