/*
 * Folds newly loaded communications, calls and their term data into the index's aggregate tables,
 * and then rebuilds the statistics that depend on those totals. Process copies the affected main
 * tables into an "Upload" subdirectory and opens a second repository there. It adds each
 * communication's and call's contributions, then runs the recalculation passes in a fixed order,
 * because later passes read state that earlier ones leave in m_PersonsWithNewStat and
 * m_TermsSignific. Finally it moves the rebuilt tables back into the main index, uploads person
 * statistics and contacts, and empties the new-data tables. Setting Stop before the move phase
 * makes Process return early, so the main tables are left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.DirectoryServices;
using ITS.Repository;
using ITS.Load;

using Dratalix.Util;
using Dratalix.Morph;
using Dratalix.Unitext;
using Dratalix.Ner;
using EP.Repository;
using Dratalix.Ner.Person;
using Dratalix.Ner.Person.Internal;
using FixRecordsBuffer = EP.Repository.FixRecordBaseTable.FixRecordsBuffer;

namespace ITS
{
    /// <summary>
    /// Holds per-run state in its fields, so one instance should run one Process call at a time.
    /// IsBusy is true only while the rebuilt tables are being moved back, from just before the
    /// restore phase until its finally block.
    /// </summary>
    public class UploadIndexService : IDisposable
    {
        /// <summary>
        /// Person id to a Person object that carries only recalculated statistics. TermsCount is
        /// set by the TermsPersons coefficient pass and later read by the term-significance pass.
        /// BigramsCount is set by the bigram pass, and SignificItemsCount by the persons-persons
        /// pass. The values are sent to Staff.UploadPersonStatistics at the end. Tag is reused as a
        /// scratch marker during the significance passes.
        /// </summary>
        private SortedDictionary<int, Person> m_PersonsWithNewStat = new SortedDictionary<int, Person>();
        /// <summary>
        /// Term id to the significance computed in _recalculateTermsInfo. It stays empty until that
        /// pass runs, and both _recalculateTermsTermsLog and _recalculatePersonsTerms depend on it.
        /// </summary>
        private SortedDictionary<int, float> m_TermsSignific = new SortedDictionary<int, float>();
        /// <summary>
        /// Mail address (a term spelling with its "mailto:" prefix removed) to term id, filled
        /// while terms are recalculated. The first term seen for an address wins.
        /// </summary>
        private Dictionary<string, int> m_TermsByMail = new Dictionary<string, int>();
        public bool IsBusy = false;
        /// <summary>
        /// Repository opened over the upload directory. Process assigns it before any helper that
        /// reads or writes it is called.
        /// </summary>
        protected LocalRepository UploadIndex;
        /// <summary>
        /// Raised by StopProcess and polled between steps and inside long loops. Once it is set,
        /// Process returns without restoring tables or clearing the new-data tables, provided the
        /// restore phase has not started yet.
        /// </summary>
        protected bool Stop = false;
        protected Engine m_Engine;

        /// <summary>
        /// Collects term co-occurrence weights for TermsTerms. Per communication, the caller adds
        /// terms with their positions, then calls FixRecord, which turns every pair close enough
        /// together into weights in Data. Data grows across communications until the caller writes
        /// it out and calls Clear.
        /// </summary>
        private class TermsTermsBuffer
        {
            /// <summary>
            /// m_Terms and m_Inds are parallel lists: entry k is a term id and its position in the
            /// text.
            /// </summary>
            private List<int> m_Terms = new List<int>();
            private List<int> m_Inds = new List<int>();

            /// <summary>
            /// Number of distinct (t1, t2) entries in Data. It is not the number of co-occurrences,
            /// and the caller uses it to decide when to flush.
            /// </summary>
            public int TotalRecords = 0;
            public SortedDictionary<int, SortedDictionary<int, TermsTermsInfo>> Data = new SortedDictionary<int, SortedDictionary<int, TermsTermsInfo>>();

            /// <summary>
            /// Positions should be added in ascending order, because FixRecord stops scanning at
            /// the first partner that is too far away.
            /// </summary>
            public void AddTerm(int t, int i)
            {
                m_Terms.Add(t);
                m_Inds.Add(i);
            }

            /// <summary>
            /// Pairs each term with every later term within maxDist positions. The forward
            /// direction adds to both Coef and Coef0, and the reverse adds only to Coef. Example: A
            /// at 3 and B at 5 with maxDist 4 gives dist 2 and weight 1/log2(3) ≈ 0.631. A→B gets
            /// Coef and Coef0 of 0.631, and B→A gets Coef 0.631 only. A term paired with itself is
            /// added once.
            /// </summary>
            public void FixRecord(int maxDist)
            {
                if (m_Terms.Count == 0) return;
                for (int i = 0; i < m_Terms.Count - 1; i++)
                {
                    for (int j = i + 1; j < m_Terms.Count; j++)
                    {
                        int dist = m_Inds[j] - m_Inds[i];
                        // Relies on ascending positions: every later j is at least as far away, so
                        // the scan of this i can end here.
                        if (dist > maxDist) break;
                        Add(m_Terms[i], m_Terms[j], dist, true);
                        if (m_Terms[i] != m_Terms[j])
                            Add(m_Terms[j], m_Terms[i], dist, false);
                    }
                }
                // Only the per-communication lists are reset. Data keeps accumulating until Clear.
                m_Terms.Clear();
                m_Inds.Clear();
            }
            /// <summary>
            /// Adds one directed weight for t2 seen near t1. addCoef0 marks the direction in which
            /// t1 came first.
            /// </summary>
            private void Add(int t1, int t2, int dist, bool addCoef0)
            {
                // Equal positions give dist 0. Skipping them also avoids 1/log2(1) = 1/0.
                if (dist < 1) return;

                SortedDictionary<int, TermsTermsInfo> items = null;
                if (!Data.TryGetValue(t1, out items))
                    Data.Add(t1, items = new SortedDictionary<int, TermsTermsInfo>());

                float coef = 1f;
                // Weight falls with distance: dist 1 gives 1, dist 3 gives 0.5 and dist 7 gives
                // 1/3.
                coef /= (float)Math.Log(1 + dist, 2);

                TermsTermsInfo info;
                if (items.TryGetValue(t2, out info))
                {
                    info.Coef += coef;
                    if (addCoef0) 
                        info.Coef0 += coef;
                    // TermsTermsInfo is a struct, so the changed copy must be stored back, or the
                    // update is lost.
                    items[t2] = info;
                }
                else
                {
                    // Counts only first-time pairs, which keeps TotalRecords equal to the number
                    // of entries across all inner dictionaries.
                    TotalRecords++;
                    items.Add(t2, new TermsTermsInfo() { Coef = coef, Coef0 = (addCoef0 ? coef : 0) });
                }
            }

            public void Clear()
            {
                Data.Clear();
                TotalRecords = 0;
            }
        }

        /// <summary>
        /// Coef is the distance-weighted co-occurrence in both orders. Coef0 holds only the part
        /// where the key term preceded the inner term.
        /// </summary>
        struct TermsTermsInfo
        {
            public float Coef;
            public float Coef0;
        }


        /// <summary>
        /// Temporary table keyed by person, holding either single significant terms (second key 0)
        /// or pairs of terms. Entries are buffered in memory and written when the buffer passes
        /// 1,000,000 entries, or on Flush and Close.
        /// </summary>
        class PersonItemMiscTable : FixRecordBaseTable
        {
            /// <summary>
            /// Number of distinct buffered entries: one per single term, or one per distinct second
            /// term of a pair.
            /// </summary>
            int m_BufCount = 0;

            /// <summary>
            /// Person id to first term to either null (the entry came from the single-term Add) or
            /// the list of second terms seen with it.
            /// </summary>
            SortedDictionary<int, SortedDictionary<int, List<int>>> m_Buf = new SortedDictionary<int, SortedDictionary<int, List<int>>>();

            internal PersonItemMiscTable(IRepository index, string name)
                : base(index, name)
            {
                // Both fields are keys, so within a person's record each row is identified by its
                // (term, term2) combination.
                m_FixRecordFields.Add(new FieldDefinition() { Name = "term", IsKey = true });
                m_FixRecordFields.Add(new FieldDefinition() { Name = "term2", IsKey = true });
            }

            /// <summary>
            /// Writes the buffer as fixed records and empties it. Because the dictionaries are
            /// sorted, rows go out by ascending person and then ascending first term. A null list
            /// becomes one row whose second value is 0.
            /// </summary>
            private void _saveBuf()
            {
                foreach (var kp in m_Buf)
                {
                    foreach (var item in kp.Value)
                    {
                        if (item.Value == null)
                            base.AddFixRecord(kp.Key, item.Key, 0, 0, 0, 0, 0, 0);
                        else
                        {
                            foreach (int t in item.Value)
                            {
                                base.AddFixRecord(kp.Key, item.Key, t, 0, 0, 0, 0, 0);
                            }
                        }
                    }
                }
                m_Buf.Clear();
                m_BufCount = 0;
            }

            /// <summary>
            /// The buffer is written before the base class closes, so entries added since the last
            /// save are not lost.
            /// </summary>
            public override void Close()
            {
                _saveBuf();
                base.Close();
            }

            /// <summary>
            /// Same ordering as Close: the buffered rows must reach the base table before it
            /// flushes.
            /// </summary>
            public override void Flush()
            {
                _saveBuf();
                base.Flush();
            }

            /// <summary>
            /// Records that a person has a significant term. Adding the same term again for the
            /// same person changes nothing.
            /// </summary>
            public void Add(int personId, int termId)
            {
                SortedDictionary<int, List<int>> personItems = null;
                if (!m_Buf.TryGetValue(personId, out personItems))
                {
                    m_Buf.Add(personId, personItems = new SortedDictionary<int, List<int>>());
                }
                if (!personItems.ContainsKey(termId))
                {
                    personItems.Add(termId, null);
                    m_BufCount++;
                }
                // Caps memory: once more than a million distinct entries are held, they are
                // written out, and the count restarts at 0.
                if (m_BufCount > 1000000)
                    _saveBuf();
            }

            /// <summary>
            /// Records that a person has a significant pair of terms. Duplicate pairs are ignored
            /// through a linear Contains check on the pair list.
            /// </summary>
            public void Add(int personId, int term1, int term2)
            {
                SortedDictionary<int, List<int>> personItems = null;
                if (!m_Buf.TryGetValue(personId, out personItems))
                {
                    m_Buf.Add(personId, personItems = new SortedDictionary<int, List<int>>());
                }
                List<int> termItems = null;
                if (!personItems.TryGetValue(term1, out termItems))
                {
                    personItems.Add(term1, termItems = new List<int>());
                }
                if (!termItems.Contains(term2))
                {
                    termItems.Add(term2);
                    m_BufCount++;
                }
                if (m_BufCount > 1000000)
                    _saveBuf();
            }
        }

        /// <summary>
        /// Orchestrates one run: copy tables, load new data, recalculate, restore, then clear the
        /// new-data tables. engine must expose the index tables and config used throughout. The
        /// restore phase runs only if no step returned because of Stop.
        /// </summary>
        public void Process(Engine engine)
        {
            m_Engine = engine;

            bool calls = (engine.Index.Calls0.RecordsCount > 0);
            bool coms = (engine.Index.Communications0.RecordsCount > 0);
            bool terms = (engine.Index.TermsCommunications0.RecordsCount > 0);

            // Quits only when all three new-data tables are empty. NeedProcess, by contrast, looks
            // only at communications and calls.
            if ((!calls) && (!coms) && (!terms))
            {
                ConsoleHelper.Write("\r\n\r\nUpload Index Process not need (no new data) ");
                return;
            }

            ConsoleHelper.Write("\r\n\r\nUpload Index Process started: {0} ", DateTime.Now);
            ConsoleHelper.WriteMemory(true);

            if (engine.Config.ClassifyRegim)
            {
                ConsoleHelper.Write("\r\nRegim: classify ");
            }

            Stopwatch watch_all = Stopwatch.StartNew();
            Stopwatch watch = Stopwatch.StartNew();

            // The upload directory is emptied so that files left from an earlier run cannot be
            // picked up by the restore phase. Only top-level files are deleted.
            string uploadDir = Path.Combine(engine.Index.BaseDir, "Upload");
            if (!Directory.Exists(uploadDir)) Directory.CreateDirectory(uploadDir);
            else
            {
                foreach (string fil in Directory.GetFiles(uploadDir))
                    File.Delete(fil);
            }

            // скопировать нужные таблицы на upload
            if (terms)
            {
                // Copies the current main tables, so that new contributions are added on top of
                // the existing totals while the main index keeps serving its old data.
                _copyTable(engine.Index.Terms, engine.Index.BaseDir, uploadDir);
                if (Stop) return;
                _copyTable(engine.Index.TermsPersons, engine.Index.BaseDir, uploadDir);
                if (Stop) return;
                // In classify regime TermsPersonsPersons, TermsTerms and TermsEmployees are not
                // copied, and the passes that would fill them are skipped.
                if (!engine.Config.ClassifyRegim)
                    _copyTable(engine.Index.TermsPersonsPersons, engine.Index.BaseDir, uploadDir);
                if (Stop) return;
                if (!engine.Config.ClassifyRegim)
                    _copyTable(engine.Index.TermsTerms, engine.Index.BaseDir, uploadDir);
                if (Stop) return;
                if (!engine.Config.ClassifyRegim)
                    _copyTable(engine.Index.TermsEmployees, engine.Index.BaseDir, uploadDir);
                if (Stop) return;
                _copyTable(engine.Index.BigramsPersons, engine.Index.BaseDir, uploadDir);
                if (Stop) return;
            }
            // Always true at this point, given the early return above, so PersonsPersons is copied
            // on every run.
            if (calls || coms || terms)
            {
                _copyTable(engine.Index.PersonsPersons, engine.Index.BaseDir, uploadDir);
            }

            if (Stop) return;
            _copyOtherTables();

            if (Stop) return;
            // The using block disposes this repository when the loading and recalculation phase
            // ends. UploadIndex keeps the reference for the later steps.
            using (LocalRepository uploadIndex = LogicFactory.GlobalInstance.CreateRepository())
            {
                UploadIndex = uploadIndex;
                uploadIndex.Initialize(uploadDir, false);
                uploadIndex.Progress += new ProgressChangedEventHandler(uploadIndex_Progress);

                // Adding communications comes first, because it fills TermsPersons,
                // TermsPersonsPersons, TermsTerms, BigramsPersons, PersonsPersons and Contacts,
                // which every later pass reads.
                if (coms)
                {
                    watch.Reset(); watch.Start();
                    ConsoleHelper.Write("\r\nNow {0} terms, {1} bigrams, {2} communications for load to index ",
                        engine.Index.TermsCommunications0.RecordsCount, engine.Index.BigramsCommunications0.RecordsCount, engine.Index.Communications0.GetMaxKey());
                    _uploadTermsCommunications();
                    watch.Stop();
                    ConsoleHelper.Write("\r\nTime for loading {0} terms, {1} bigrams, {2} communications - {3} min\r\n", 
                        engine.Index.TermsCommunications0.RecordsCount, engine.Index.BigramsCommunications0.RecordsCount, engine.Index.Communications0.GetMaxKey(),
                        watch.Elapsed.TotalMinutes);
                    if (Stop) return;
                }
                // Calls only add person-to-person links and contacts, so this step is independent
                // of the term passes.
                if (calls)
                {
                    watch.Reset(); watch.Start();
                    ConsoleHelper.Write("\r\nNow {0} calls for recalc statistics ...", m_Engine.Index.Calls0.RecordsCount);
                    _uploadCalls();
                    watch.Stop();
                    ConsoleHelper.Write(" - {0} min ", watch.Elapsed.TotalMinutes);
                }

                // These passes must keep this order. The coefficient pass sets TermsCount, which
                // term significance needs. Term significance fills m_TermsSignific, which the
                // TermsTerms log pass and PersonsTerms need. PersonsTerms and the bigram results
                // then feed PersonsPersons.
                if (terms)
                {
                    ConsoleHelper.Write("\r\nTERMS_PERSONS(coef) ");
                    watch.Reset(); watch.Start();
                    _recalculateTermsPersonsCoef();
                    watch.Stop();
                    ConsoleHelper.Write(" - {0} min\r\n", watch.Elapsed.TotalMinutes);
                    ConsoleHelper.WriteMemory(true);
                    if (Stop) return;

                    ConsoleHelper.Write("\r\nTERMS(total_count,persons_count,signific) ");
                    watch.Reset(); watch.Start();
                    _recalculateTermsInfo(engine.Config.Loading.NonzeroSignificAlgorithm);
                    watch.Stop();
                    ConsoleHelper.Write(" - {0} min ", watch.Elapsed.TotalMinutes);
                    if (Stop) return;

                    if (!engine.Config.ClassifyRegim)
                    {
                        ConsoleHelper.Write("\r\nTERMS_TERMS(lnCoef(t1,t2) * S(t2)) ");
                        watch.Reset(); watch.Start();
                        _recalculateTermsTermsLog();
                        watch.Stop();
                        ConsoleHelper.Write(" - {0} min ", watch.Elapsed.TotalMinutes);
                        if (Stop) return;
                    }

                    ConsoleHelper.Write("\r\nBIGRAMS start ");
                    watch.Reset(); watch.Start();
                    _recalculateBigrams(engine.Config.Loading.NonzeroSignificAlgorithm);
                    watch.Stop();
                    ConsoleHelper.Write("\r\nBIGRAMS end - {0} min ", watch.Elapsed.TotalMinutes);
                    if (Stop) return;

                    ConsoleHelper.Write("\r\nPERSONS_TERMS start ");
                    watch.Reset(); watch.Start();
                    _recalculatePersonsTerms();
                    watch.Stop();
                    ConsoleHelper.Write("\r\nPERSONS_TERMS end - {0} min\r\n", watch.Elapsed.TotalMinutes);
                    if (Stop) return;

                    // Term-to-employee links from recognised person entities are built only when
                    // entity records exist and the run is not in classify regime.
                    if (m_Engine.Index.EntityPersonsCommunications0.RecordsCount > 0 && !engine.Config.ClassifyRegim)
                    {
                        ConsoleHelper.Write("\r\nTERMS_EMPLOYEES start ");
                        watch.Reset(); watch.Start();
                        _recalculateTermsEmployees();
                        watch.Stop();
                        ConsoleHelper.Write("\r\nTERMS_EMPLOYEES end - {0} min\r\n", watch.Elapsed.TotalMinutes);
                        if (Stop) return;
                    }

                    ConsoleHelper.Write("\r\nPERSONS_PERSONS start: ");
                    watch.Reset(); watch.Start();
                    _recalculatePersonsPersons();
                    watch.Stop();
                    ConsoleHelper.Write("\r\nPERSONS_PERSONS end - {0} min\r\n", watch.Elapsed.TotalMinutes);
                }

                ConsoleHelper.WriteMemory(true);
                if (Stop) return;

                // From here the run counts as complete. IsBusy stays true until the restore
                // attempt ends, successfully or not.
                IsBusy = true; // все, уже закачано по новой
                ConsoleHelper.Write("\r\nMove index uploading to main index ... ");

                _restoreOtherTables();
            }

            // A failure in any restore step skips the remaining restores and the clearing of the
            // new-data tables, so the next run sees the same new data again.
            try
            {
                if (m_PersonsWithNewStat.Count > 0)
                {
                    ConsoleHelper.Write("\r\nUploading PERSONS statistics ... ");
                    m_Engine.Staff.UploadPersonStatistics(m_PersonsWithNewStat.Values);
                    ConsoleHelper.Write("OK ");
                }

                // Contacts accumulated in the upload repository are copied into the main index in
                // batches of 1000, until FetchContacts returns null.
                if (UploadIndex.Contacts.RecordsCount > 0)
                {
                    UploadIndex.Contacts.Open(true);
                    ConsoleHelper.Write("\r\nUploading CONTACTS ({0})... ", UploadIndex.Contacts.RecordsCount);
                    UploadIndex.Contacts.BeginFetchAllContacts();
                    while (true)
                    {
                        List<Contact> contacts = UploadIndex.Contacts.FetchContacts(1000);
                        if (contacts == null) break;
                        foreach (Contact c in contacts)
                        {
                            m_Engine.Index.Contacts.Save(c);
                        }
                    }
                    UploadIndex.Close();
                    ConsoleHelper.Write("OK ");
                }

                if (terms)
                {
                    // Terms is restored first and the term service reinitialised, so that lookups
                    // by term see the new term statistics before the other tables are swapped in.
                    _restoreTable(engine.Index.Terms, uploadDir);
                    engine.Term.Reinitialize();
                    _restoreTable(engine.Index.TermsPersons, uploadDir);
                    // _restoreTable skips any table whose .dat file is not in the upload
                    // directory.
                    _restoreTable(engine.Index.TermsPersonsPersons, uploadDir);
                    _restoreTable(engine.Index.TermsTerms, uploadDir);
                    _restoreTable(engine.Index.TermsEmployees, uploadDir);
                    _restoreTable(engine.Index.PersonsTerms, uploadDir);
                    _restoreTable(engine.Index.BigramsPersons, uploadDir);
                    _restoreTable(engine.Index.Bigrams, uploadDir);
                    _restoreTable(engine.Index.PersonsBigrams, uploadDir);
                }

                // PersonsPersons changes on every kind of new data, so it is restored outside the
                // terms branch.
                _restoreTable(engine.Index.PersonsPersons, uploadDir);

                // Emptying the new-data tables is what marks them as consumed, so the next call to
                // Process or NeedProcess finds nothing to do.
                _clearTable(engine.Index.TermsCommunications0);
                _clearTable(engine.Index.BigramsCommunications0);
                _clearTable(engine.Index.EntityPersonsCommunications0);
                _clearTable(engine.Index.Communications0);
                _clearTable(engine.Index.Calls0);
                try
                {
                    // A failure to delete the upload directory is only reported. The next run
                    // empties the directory's files anyway.
                    Directory.Delete(uploadDir, true);
                }
                catch (Exception ex)
                {
                    ConsoleHelper.Write("\r\nERROR: {0} ", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ConsoleHelper.Write("\r\nFATAL ERROR: {0} during uploading main index ", ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
            watch_all.Stop();
            ConsoleHelper.Write("\r\nUpload Index Process is over: {0} ({1} minutes)", DateTime.Now, watch_all.Elapsed.TotalMinutes);
        }

        /// <summary>
        /// Prints a string user state as is. Otherwise it prints positive percentages, so 0%
        /// reports are dropped.
        /// </summary>
        void uploadIndex_Progress(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState is string) ConsoleHelper.Write(e.UserState as string);
            else if (e.ProgressPercentage > 0) ConsoleHelper.Write("{0}% ", e.ProgressPercentage);
        }

        /// <summary>
        /// True when new communications or calls are waiting. Pending TermsCommunications0 records
        /// alone do not count here, although Process would act on them.
        /// </summary>
        public static bool NeedProcess(Engine engine)
        {
            if (engine.Index.Communications0.RecordsCount > 0) return true;
            if (engine.Index.Calls0.RecordsCount > 0) return true;
            return false;
        }

        /// <summary>
        /// Extension point called after the standard tables are copied, for subclasses that need
        /// extra tables in the upload directory. It does nothing here.
        /// </summary>
        protected virtual void _copyOtherTables()
        {
        }

        /// <summary>
        /// Extension point called after all recalculation, just before the restore phase. It does
        /// nothing here.
        /// </summary>
        protected virtual void _restoreOtherTables()
        {
        }

        /// <summary>
        /// Called once for every communication that survives the ignored-address check, with its
        /// term data (which may be null). It does nothing here.
        /// </summary>
        protected virtual void _manageCommunicationLoad(CommunicationLoad com, CommunicationData dat)
        {
        }

        /// <summary>
        /// Copies every file whose name starts with the table name plus a dot, overwriting files of
        /// the same name. The size shown is in whole megabytes of 1,000,000 bytes, rounded down.
        /// </summary>
        protected void _copyTable(KeyBaseTable table, string srcDir, string dstDir)
        {
            ConsoleHelper.Write("\r\nCoping {0} ({1}Mb)...", table.Name, table.Size / 1000000);
            foreach (string src in Directory.GetFiles(srcDir, table.Name + ".*"))
            {
                string fil = Path.GetFileName(src);
                string dst = Path.Combine(dstDir, fil);
                File.Copy(src, dst, true);
            }
            ConsoleHelper.Write(" OK");
        }
        /// <summary>
        /// Only the .dat file decides whether a table is restored. The lock on the table object
        /// keeps other code that locks the same table, such as _clearTable, from running on it
        /// while its data is replaced.
        /// </summary>
        protected void _restoreTable(KeyBaseTable table, string srcDir)
        {
            FileInfo fi = new FileInfo(Path.Combine(srcDir, table.Name + ".dat"));
            if (!fi.Exists) return;
            ConsoleHelper.Write("\r\nRestoring {0} ({1}Mb) ... ", table.Name, fi.Length / 1000000);
            lock (table)
                table.UploadDataFromOtherDir(srcDir, true);
            ConsoleHelper.Write("OK ");
        }

        /// <summary>
        /// Clears and then reopens the table, so that it is left empty but usable rather than
        /// closed.
        /// </summary>
        protected void _clearTable(KeyBaseTable table)
        {
            ConsoleHelper.Write("\r\nClear table {0} ({1} Kb) ", table.Name, table.Size / 1000);
            lock (table)
            {
                table.Clear();
                table.Open(false);
            }
        }
        /// <summary>
        /// Flushes first, so that optimisation sees every pending write. percent is passed to
        /// Optimize, which reports whether it did anything. The forced collection afterwards
        /// returns memory freed by the optimisation.
        /// </summary>
        protected void _optimizeTable(KeyBaseTable table, int percent = 10)
        {
            table.Flush();
            ConsoleHelper.Write("\r\nOptimizing {0} {1}Mb", table.Name, table.Size / 1000000);
            if (!table.Optimize(percent))
                ConsoleHelper.Write(" - not need ");
            else
                ConsoleHelper.Write(" -> {0}Mb OK ", table.Size / 1000000);
            GC.Collect();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Only requests a stop: running steps notice Stop at their next check. The message is
        /// printed once, however many times this is called.
        /// </summary>
        public void StopProcess()
        {
            if (!Stop) ConsoleHelper.Write("\r\nBreaking Upload Index Process ... ");
            Stop = true;
        }

        /// <summary>
        /// Reads every new communication in key order. It resolves senders and recipients to staff
        /// ids, then adds person links, contacts, term-person counts, bigram-person counts and term
        /// co-occurrence weights to the upload repository. Memory and disk use are bounded by
        /// periodic flushes and optimisation.
        /// </summary>
        void _uploadTermsCommunications()
        {
            ConsoleHelper.Write("\r\nRead communications ... ");

            int totalRecs = 0;
            TermsTermsBuffer termsBuf = new TermsTermsBuffer();
            // Used only to work out the percentage printed before a mid-load optimisation.
            int numPrev = 1;
            int numMax = m_Engine.Index.Communications0.GetMaxKey();

            // Mail-term id to the ids of persons who have that address. _uploadTermsTerms uses it
            // to credit terms found near an address term to those persons. Expired persons are
            // left out when IgnoreExpiredPersons is set.
            SortedDictionary<int, List<int>> mailToPers = new SortedDictionary<int, List<int>>();
            foreach (Person p in m_Engine.GetPersons())
            {
                if (m_Engine.Config.Loading.IgnoreExpiredPersons && p.IsExpired)
                    continue;
                foreach (PersonBase.PersonAttrs attr in p.Attrs)
                {
                    if (attr.Name == PersonBase.AttrEmail)
                    {
                        // Address terms are spelled with the "mailto:" prefix, the same convention
                        // _recalculateTermsInfo relies on.
                        Term mail = m_Engine.Term.FindTermBySpelling("mailto:" + attr.Value);
                        if (mail != null)
                        {
                            List<int> perses;
                            if (!mailToPers.TryGetValue(mail.Id, out perses))
                                mailToPers.Add(mail.Id, perses = new List<int>());
                            perses.Add(p.Id);
                        }
                    }
                }
            }

            m_Engine.Index.Communications0.BeginFetchAllCommunications();
            for (int n = 0; ; )
            {
                if (Stop) return;
                List<CommunicationLoad> list = m_Engine.Index.Communications0.FetchCommunications(1000);
                if (list == null) break;

                foreach (CommunicationLoad fi in list)
                {
                    if (Stop) return;
                    // n is advanced before the ignored-address check, so that it stays equal to
                    // the communication's record number. LoadData(n) below depends on that
                    // numbering.
                    UploadIndex.OnProgress(n++, numMax);

                    if (m_Engine.Comm.CheckIgnoredAddresses(fi)) continue;

                    // Each list holds distinct resolved staff ids. Addresses that resolve to 0 or
                    // less are dropped. Fields holding several addresses are split on ';'.
                    List<int> persFrom = new List<int>();
                    List<int> persTo = new List<int>();
                    if (!string.IsNullOrEmpty(fi.From))
                    {
                        if (fi.From.IndexOf(';') < 0)
                        {
                            int id = m_Engine.Staff.FindPersonByAddress(fi.From);
                            if (id > 0 && !persFrom.Contains(id))
                                persFrom.Add(id);
                        }
                        else foreach (string fro in fi.From.Split(';'))
                            {
                                int id = m_Engine.Staff.FindPersonByAddress(fro);
                                if (id > 0 && !persFrom.Contains(id))
                                    persFrom.Add(id);
                            }
                    }
                    if (!string.IsNullOrEmpty(fi.To))
                    {
                        if (fi.To.IndexOf(';') < 0)
                        {
                            int id = m_Engine.Staff.FindPersonByAddress(fi.To);
                            if (id > 0 && !persTo.Contains(id))
                                persTo.Add(id);
                        }
                        else foreach (string fro in fi.To.Split(';'))
                            {
                                int id = m_Engine.Staff.FindPersonByAddress(fro);
                                if (id > 0 && !persTo.Contains(id))
                                    persTo.Add(id);
                            }
                    }

                    // With a limit of 0, only communications with no resolved recipients pass, so
                    // no links are added. A recipient count equal to the limit is still allowed
                    // here.
                    if (persTo.Count <= m_Engine.Config.Loading.MaxCommunicationToCount)
                    {
                        foreach (int f in persFrom)
                            foreach (int t in persTo)
                                if (f != t)
                                {
                                    // A communication counts once in each direction in the first
                                    // PersonsPersons value. Calls use the second value and shared
                                    // significant items the third.
                                    UploadIndex.PersonsPersons.Add(f, t, 1, 0, 0);
                                    UploadIndex.PersonsPersons.Add(t, f, 1, 0, 0);
                                }
                    }
                    // May be null when the communication has no term data. Everything that needs
                    // terms below checks for that.
                    CommunicationData cd = m_Engine.Index.TermsCommunications0.LoadData(n);
                    if (fi.Date != null && persFrom.Count > 0 && persTo.Count > 0)
                    {
                        // Here 0 means no limit. Otherwise the recipient count must be strictly
                        // below the limit, stricter than the link rule above.
                        if (m_Engine.Config.Loading.MaxCommunicationToCount == 0 || persTo.Count < m_Engine.Config.Loading.MaxCommunicationToCount)
                            foreach (int f in persFrom)
                                foreach (int t in persTo)
                                {
                                    if (f != t)
                                    {
                                        Contact contact = new Contact();
                                        contact.FromId = f;
                                        contact.ToId = t;
                                        contact.Date = fi.Date.Value;
                                        // The contact's value is the number of term occurrences in
                                        // the communication, or 0 when it has no term data.
                                        contact.Value = (cd != null ? cd.ItemIds.Count : 0);
                                        UploadIndex.Contacts.Save(contact);
                                    }
                                }
                    }
                    _manageCommunicationLoad(fi, cd);

                    if (cd != null)
                    {
                        if (!m_Engine.Config.ClassifyRegim)
                        {
                            // ItemIds and Values are read in parallel: a term and its position in
                            // the text.
                            for (int i = 0; i < cd.ItemIds.Count; i++)
                            {
                                termsBuf.AddTerm(cd.ItemIds[i], cd.Values[i]);
                            }
                            termsBuf.FixRecord(m_Engine.Config.Loading.TermsTermsDist);
                            // Once the buffer holds more than ten million distinct pairs, they are
                            // written out and TermsTerms is optimised if it needs it. This keeps
                            // the dictionary from growing without bound.
                            if (termsBuf.TotalRecords > 10000000)
                            {
                                _uploadTermsTerms(termsBuf, mailToPers);
                                if (UploadIndex.TermsTerms.NeedOptimize(50))
                                    _optimizeTable(UploadIndex.TermsTerms, 10);
                                ConsoleHelper.Write("\r\nContinue... ");
                            }
                        }
                        if (persFrom.Count + persTo.Count > 0)
                        {
                            _uploadTermsPersons(persFrom, persTo, cd);
                            CommunicationData bigrs = m_Engine.Index.BigramsCommunications0.LoadData(n);
                            if (bigrs != null)
                                _uploadBigrams(persFrom, persTo, bigrs);
                            // Approximates the rows just added. For example, 40 term occurrences
                            // with 1 sender and 3 recipients count as 160.
                            totalRecs += cd.ItemIds.Count * (persFrom.Count + persTo.Count);
                        }
                        // Проверка, не пора ли сделать оптимизацию
                        bool opt = false;
                        // Roughly every two million records, disk space is checked. If the free
                        // space is less than the larger of TermsPersons and BigramsPersons plus a
                        // ninth (900 MB needs 1000 MB), the tables are optimised. They are also
                        // optimised if either table reports it needs it.
                        if (totalRecs >= 2000000)
                        {
                            long maxSize = UploadIndex.BigramsPersons.Size;
                            if (UploadIndex.TermsPersons.Size > maxSize)
                                maxSize = UploadIndex.TermsPersons.Size;
                            long spaceLeav = 0;
                            try
                            {
                                DriveInfo di = new DriveInfo(Path.GetFullPath(UploadIndex.BaseDir));
                                spaceLeav = di.TotalFreeSpace;
                            }
                            catch (Exception)
                            {
                            }
                            if (spaceLeav < (maxSize * 10 / 9)) opt = true;
                            else if (UploadIndex.TermsPersons.NeedOptimize(100, false)) opt = true;
                            else if (UploadIndex.BigramsPersons.NeedOptimize(100, false)) opt = true;
                            totalRecs = 0;
                        }
                        if (opt)
                        {
                            // Percentage of the communication keys covered so far. For example, n
                            // = 501 with numMax = 1000 gives 500 × 100 / 1000 = 50%.
                            float perc = n - numPrev;
                            perc *= 100;
                            perc /= (numMax + 1 - numPrev);
                            ConsoleHelper.Write("\r\n{0}% ", (int)perc);

                            // Mid-load optimisation skips TermsTerms, which is handled separately
                            // when its buffer is flushed.
                            _optimizeTables(20, true);
                            totalRecs = 0;
                        }
                    }
                }
            }
            // Writes the pairs still buffered after the last communication.
            if (!m_Engine.Config.ClassifyRegim)
                _uploadTermsTerms(termsBuf, mailToPers);
            UploadIndex.Flush();
            _optimizeTables(5, false);
        }

        /// <summary>
        /// Optimises every table filled during loading, except those skipped in classify regime
        /// and, when ignoreTermsTerms is set, TermsTerms. Free disk space is printed before and
        /// after. Errors while reading drive information are ignored.
        /// </summary>
        void _optimizeTables(int percent, bool ignoreTermsTerms)
        {
            ConsoleHelper.WriteMemory(false);
            try
            {
                DriveInfo di = new DriveInfo(Path.GetFullPath(UploadIndex.BaseDir));
                ConsoleHelper.Write("\r\nFree disk space: {0}Mb ", di.TotalFreeSpace / 1000000.0f);
            }
            catch (Exception)
            {
            }

            _optimizeTable(UploadIndex.TermsPersons, percent);
            if (Stop) return;
            if (!ignoreTermsTerms && !m_Engine.Config.ClassifyRegim)
            {
                _optimizeTable(UploadIndex.TermsTerms, percent);
                if (Stop) return;
            }
            if (!m_Engine.Config.ClassifyRegim)
            {
                _optimizeTable(UploadIndex.TermsPersonsPersons, percent);
            }
            if (Stop) return;
            if (!m_Engine.Config.ClassifyRegim)
            {
                _optimizeTable(UploadIndex.TermsEmployees, percent);
            }
            if (Stop) return;
            _optimizeTable(UploadIndex.BigramsPersons, percent);
            if (Stop) return;
            GC.Collect();
            ConsoleHelper.WriteMemory(false);
            try
            {
                DriveInfo di = new DriveInfo(Path.GetFullPath(UploadIndex.BaseDir));
                ConsoleHelper.Write("\r\nFree disk space: {0}Mb\r\nContinue... ", di.TotalFreeSpace / 1000000.0f);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Counts how often each term occurs in the communication. Each sender gets the count in
        /// the first value of TermsPersons, and each recipient in the second. For example, terms
        /// [5, 5, 9] from A to B give (5, A, 2, 0) and (9, A, 1, 0) for A, (5, B, 0, 2) and (9, B,
        /// 0, 1) for B, and (5, A, B, 2) and (9, A, B, 1) in TermsPersonsPersons.
        /// </summary>
        private void _uploadTermsPersons(List<int> fromList, List<int> toList, CommunicationData terms)
        {
            SortedDictionary<int, int> tit = new SortedDictionary<int, int>();
            for (int i = 0; i < terms.ItemIds.Count; i++)
            {
                if (tit.ContainsKey(terms.ItemIds[i]))
                    tit[terms.ItemIds[i]] = tit[terms.ItemIds[i]] + 1;
                else tit.Add(terms.ItemIds[i], 1);
            }
            foreach (int from in fromList)
            {
                foreach (var kp in tit)
                {
                    UploadIndex.TermsPersons.Add(kp.Key, from, kp.Value, 0, 0);
                }
                // Sender-to-recipient rows and recipient rows are written only when the recipient
                // count is within MaxCommunicationToCount. Sender rows are written regardless.
                if (toList.Count <= m_Engine.Config.Loading.MaxCommunicationToCount)
                {
                    foreach (int to in toList)
                    {
                        foreach (var kp in tit)
                        {
                            UploadIndex.TermsPersonsPersons.Add(kp.Key, from, to, kp.Value);
                        }
                    }
                }
            }
            if (toList.Count <= m_Engine.Config.Loading.MaxCommunicationToCount)
            {
                foreach (int to in toList)
                {
                    foreach (var kp in tit)
                    {
                        UploadIndex.TermsPersons.Add(kp.Key, to, 0, kp.Value, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Writes every buffered pair to TermsTerms as (Coef0, Coef). When the first term is a mail
        /// term linked to persons, the second term's Coef is also credited to each of those persons
        /// in TermsEmployees. The buffer is then cleared, and both tables are flushed.
        /// </summary>
        void _uploadTermsTerms(TermsTermsBuffer ttb, SortedDictionary<int, List<int>> mailToPers)
        {
            if (ttb.TotalRecords == 0) return;

            ConsoleHelper.Write(" uploading terms_terms & terms_employees ({0} recs) ... ", ttb.TotalRecords);

            int ii = 0;
            foreach (KeyValuePair<int, SortedDictionary<int, TermsTermsInfo>> kp in ttb.Data)
            {
                if (Stop) return;
                UploadIndex.OnProgress(ii++, ttb.Data.Count);
                List<int> perses = null;
                mailToPers.TryGetValue(kp.Key, out perses);
                foreach (KeyValuePair<int, TermsTermsInfo> kp2 in kp.Value)
                {
                    UploadIndex.TermsTerms.Add(kp.Key, kp2.Key, kp2.Value.Coef0, kp2.Value.Coef, 0);
                    if (perses != null)
                    {
                        foreach (int per in perses)
                            UploadIndex.TermsEmployees.Add(kp2.Key, per, kp2.Value.Coef);
                    }
                }
            }
            ttb.Clear();
            UploadIndex.TermsTerms.Flush();
            UploadIndex.TermsEmployees.Flush();
            ConsoleHelper.Write(" end uploading ");

            GC.Collect();
        }

        /// <summary>
        /// Groups the communication's (term, second term) pairs and counts each distinct pair. Each
        /// sender gets the count in the first value of BigramsPersons, and each recipient in the
        /// second. Recipient rows are written only when the recipient count is within
        /// MaxCommunicationToCount.
        /// </summary>
        void _uploadBigrams(List<int> fromList, List<int> toList, CommunicationData bigrs)
        {
            SortedDictionary<int, SortedDictionary<int, int>> tit = new SortedDictionary<int, SortedDictionary<int, int>>();
            for (int i = 0; i < bigrs.ItemIds.Count; i++)
            {
                int term = bigrs.ItemIds[i];
                int bigr = bigrs.Values[i];
                SortedDictionary<int, int> si = null;
                if(!tit.TryGetValue(term, out si))
                    tit.Add(term, si = new SortedDictionary<int, int>());
                if (si.ContainsKey(bigr))
                    si[bigr] = si[bigr] + 1;
                else
                    si.Add(bigr, 1);
            }
            foreach (var kp in tit)
            {
                foreach (var kp2 in kp.Value)
                {
                    foreach (int from in fromList)
                    {
                        UploadIndex.BigramsPersons.Add(kp.Key, kp2.Key, from, kp2.Value, 0, 0);
                    }

                    if (toList.Count <= m_Engine.Config.Loading.MaxCommunicationToCount)
                    {
                        foreach (int to in toList)
                        {
                            UploadIndex.BigramsPersons.Add(kp.Key, kp2.Key, to, 0, kp2.Value, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves both call parties by phone. It skips calls where either side is unknown or both
        /// sides are the same person. Each remaining call adds one to the second PersonsPersons
        /// value in both directions, and saves a call contact whose value is the duration.
        /// </summary>
        void _uploadCalls()
        {
            m_Engine.Index.Calls0.BeginFetchAllCalls();
            for (; ; )
            {
                List<CallLoad> clist;
                // Fetches are made under a lock on the calls table, which keeps them from
                // overlapping other code that locks the same table.
                lock (m_Engine.Index.Calls0)
                    clist = m_Engine.Index.Calls0.FetchCalls(1000);
                if (clist == null) break;
                foreach (CallLoad ca in clist)
                {
                    int id1 = m_Engine.Staff.FindPersonByPhone(ca.From, m_Engine.Config.Loading.IgnoreExpiredPersons);
                    if (id1 <= 0) continue;
                    int id2 = m_Engine.Staff.FindPersonByPhone(ca.To, m_Engine.Config.Loading.IgnoreExpiredPersons);
                    if (id2 <= 0 || id2 == id1) continue;
                    UploadIndex.PersonsPersons.Add(id1, id2, 0, 1, 0);
                    UploadIndex.PersonsPersons.Add(id2, id1, 0, 1, 0);
                    UploadIndex.Contacts.Save(new Contact() { FromId = id1, ToId = id2, IsCall = true, Date=ca.Date, Value = ca.Duration });
                }
            }
            UploadIndex.Contacts.Flush();
            _optimizeTable(UploadIndex.PersonsPersons);
        }

        /// <summary>
        /// Rewrites the coefficient of every TermsPersons row. Rows hold a person, a sent count and
        /// a received count. Outside classify regime, a single pass sets the coefficient to the sum
        /// of the logarithms of the counts and of the distinct partners, each counted only when
        /// above 1. In classify regime, a second pass sets normalised sender shares. Both regimes
        /// total each person's sent occurrences into TermsCount.
        /// </summary>
        void _recalculateTermsPersonsCoef()
        {
            Dictionary<int, int> termPersCount = new Dictionary<int, int>();
            Dictionary<int, float> termCoefs = new Dictionary<int, float>();
            Dictionary<int, bool> links1;
            int links2;
            int maxKey = UploadIndex.TermsPersons.GetMaxKey();

            Dictionary<int, Dictionary<int, bool>> termlinks = new Dictionary<int, Dictionary<int, bool>>();
            Dictionary<int, Dictionary<int, bool>> termlinks2 = new Dictionary<int, Dictionary<int, bool>>();

            // The second pass runs only in classify regime: the break after the first pass ends
            // the loop otherwise.
            for (int iii = 0; iii < 2; iii++)
            {
                UploadIndex.TermsPersons.BeginFetchAllFixRecordsBuffer(1);
                // During the second pass this is the largest per-person total of sent occurrences,
                // gathered in the first pass. In the first pass it is 0.
                int maxCount = 0;
                foreach (var kp in termPersCount)
                {
                    if (kp.Value > maxCount)
                        maxCount = kp.Value;
                }

                for (; ; )
                {
                    List<FixRecordsBuffer> buf = UploadIndex.TermsPersons.FetchFixRecordsBuffer(1000);
                    if (buf == null) break;
                    foreach (FixRecordsBuffer b in buf)
                    {
                        if (Stop) return;
                        int recordKey = b.BaseKey;
                        UploadIndex.OnProgress(recordKey - 1, maxKey);

                        if (!m_Engine.Config.ClassifyRegim)
                        {
                            // Builds, for this term, the set of distinct recipients of each sender
                            // (termlinks) and the distinct senders to each recipient (termlinks2).
                            // Self-links are skipped.
                            FixRecordsBuffer links = UploadIndex.TermsPersonsPersons.GetFixRecords(recordKey);
                            termlinks.Clear();
                            termlinks2.Clear();
                            if (links != null)
                            {
                                for (int i = 0; i < links.Count; i++)
                                {
                                    int id1 = links.GetInt(0, i);
                                    int id2 = links.GetInt(1, i);
                                    if (id1 == id2) continue;
                                    Dictionary<int, bool> di = null;
                                    if (!termlinks.TryGetValue(id1, out di))
                                    {
                                        termlinks.Add(id1, di = new Dictionary<int, bool>());
                                    }
                                    if (!di.ContainsKey(id2)) di.Add(id2, true);
                                    if (!termlinks2.TryGetValue(id2, out di))
                                    {
                                        termlinks2.Add(id2, di = new Dictionary<int, bool>());
                                    }
                                    if (!di.ContainsKey(id1)) di.Add(id1, true);
                                }
                            }
                        }

                        float sk = 0, skk;

                        if (iii >= 1)
                            termCoefs.Clear();
                        for (int i = 0; i < b.Count; i++)
                        {
                            int id = b.GetInt(0, i);
                            // Example: sent 4, received 1, sent to 3 distinct recipients and
                            // received from 1 sender gives ln 4 + ln 3 ≈ 2.485. Values of 1 add
                            // nothing, since ln 1 = 0.
                            if (iii == 0 && !m_Engine.Config.ClassifyRegim)
                            {
                                double vv = 0;
                                int hh = b.GetInt(1, i);
                                if (hh > 1) vv += Math.Log(hh);
                                hh = b.GetInt(2, i);
                                if (hh > 1) vv += Math.Log(hh);
                                if (termlinks.TryGetValue(id, out links1) && links1.Count > 1)
                                    vv += Math.Log(links1.Count);
                                if (termlinks2.TryGetValue(id, out links1) && links1.Count > 1)
                                    vv += Math.Log(links1.Count);
                                b.SetFloat(0, i, (float)vv);
                            }


                            // Sums each person's sent count across all terms. Rows with nothing
                            // sent are skipped.
                            if (iii == 0)
                            {
                                int cou = b.GetInt(1, i);
                                if (cou > 0)
                                {
                                    if (!termPersCount.TryGetValue(id, out links2))
                                        termPersCount.Add(id, cou);
                                    else
                                        termPersCount[id] = cou + links2;
                                }
                            }
                            // Scales the sent count by maxCount divided by the person's total. For
                            // example, sent 5 with total 50 and maxCount 200 gives 20. Persons who
                            // send fewer terms overall get a larger share per term.
                            if (iii == 1)
                            {
                                int cou = b.GetInt(1, i);
                                if (cou > 0)
                                {
                                    float ff = cou;
                                    ff *= maxCount;
                                    if (termPersCount.TryGetValue(id, out links2))
                                    {
                                        ff /= links2;
                                        termCoefs.Add(id, ff);
                                        sk += ff;
                                    }
                                }
                            }
                        }

                        float tot = 0;
                        // Divides each share by the term's sum, so the coefficients of senders of
                        // one term add up to 1. Rows without sent occurrences keep their stored
                        // value.
                        if (iii >= 1 && sk > 0)
                        {
                            for (int i = 0; i < b.Count; i++)
                            {
                                int id = b.GetInt(0, i);
                                if (termCoefs.TryGetValue(id, out skk))
                                {
                                    skk /= sk;
                                    b.SetFloat(0, i, skk);
                                    tot += skk;
                                }
                            }
                        }
                        // In classify regime the first pass only counts, so records are saved in
                        // the second pass alone.
                        if (iii >= 1 || !m_Engine.Config.ClassifyRegim)
                            UploadIndex.TermsPersons.SaveFixRecords(b);
                        continue;
                    }
                }
                UploadIndex.TermsPersons.Flush();
                if (!m_Engine.Config.ClassifyRegim)
                    break;
            }

            // Stores each person's total sent term occurrences as TermsCount, which
            // _recalculateTermsInfo uses as the denominator of its log ratios.
            foreach (KeyValuePair<int, int> kp in termPersCount)
            {
                Person p;
                if (!m_PersonsWithNewStat.TryGetValue(kp.Key, out p))
                {
                    m_PersonsWithNewStat.Add(kp.Key, p = new Person() { Id = kp.Key });
                }
                p.TermsCount = kp.Value;
            }
        }

        /// <summary>
        /// Takes the mean of the values and the square root of the summed squared deviations (not
        /// divided by the count), and returns that root times the negated mean, divided by the
        /// count. Example: {-1, -3} gives mean -2 and root √2, so √2 × 2 / 2 ≈ 1.414. Empty input,
        /// a single value and identical values all give 0.
        /// </summary>
        private static double CalcSignific(Dictionary<int, double> stat)
        {
            if (stat.Count < 1) return 0;

            double avg = 0;
            foreach (var kp in stat.Values)
            {
                double v = kp;
                avg += v;
            }
            avg /= stat.Count;
            double sigma = 0;
            foreach (var kp in stat.Values)
            {
                double v = kp;
                sigma += (v - avg) * (v - avg);
            }
            if (sigma <= 0) return 0;
            sigma = Math.Sqrt(sigma);
            return (sigma * -avg) / stat.Count;
        }

        /// <summary>
        /// For each term in TermsPersons, sets TotalCount (sent occurrences), PersonsCount (persons
        /// who sent it) and Signific, and records the significance in m_TermsSignific. Signific is
        /// CalcSignific over ln(sent) − ln(TermsCount) for each person with TermsCount above 1.
        /// With nonZeroSigns, one is added to each count and absent persons are included at
        /// −ln(TermsCount).
        /// </summary>
        private void _recalculateTermsInfo(bool nonZeroSigns)
        {
            _optimizeTable(UploadIndex.Terms, 0);
            m_TermsSignific.Clear();
            Dictionary<int, double> itemSignif = new Dictionary<int, double>();

            int maxKey = UploadIndex.TermsPersons.GetMaxKey();
            UploadIndex.TermsPersons.BeginFetchAllFixRecordsBuffer(1);
            for (; ; )
            {
                List<FixRecordsBuffer> buf = UploadIndex.TermsPersons.FetchFixRecordsBuffer(1000);
                if (buf == null) break;
                foreach (FixRecordsBuffer b in buf)
                {
                    if (Stop) return;
                    int recordKey = b.BaseKey;
                    UploadIndex.OnProgress(recordKey - 1, maxKey);
                    Term t = new Term() { Id = recordKey };
                    // The spelling is read from the main index's Terms table, while the updated
                    // counts are written to the upload copy.
                    m_Engine.Index.Terms.LoadTerm(t, true);
                    // Mail terms map their address, without the seven-character "mailto:" prefix,
                    // to the term id. The first mapping for an address is kept.
                    if (t.Spelling != null && t.Spelling.Length > 10 && t.Spelling.StartsWith("mailto:"))
                    {
                        string mail = t.Spelling.Substring(7);
                        if (!m_TermsByMail.ContainsKey(mail))
                            m_TermsByMail.Add(mail, t.Id);
                    }
                    int pc = 0;
                    int tc = 0;
                    itemSignif.Clear();
                    if (nonZeroSigns)
                    {
                        // Tag is cleared for every known person. Persons with a row for this term
                        // are tagged below, so that the untagged ones can be treated as absent.
                        foreach (Person pp in m_PersonsWithNewStat.Values)
                            pp.Tag = null;
                    }
                    for (int j = 0; j < b.Count; j++)
                    {
                        int totc = b.GetInt(1, j);
                        // Without nonZeroSigns, persons who never sent the term play no part. With
                        // it, they stay, and their zero count becomes 1 before the logarithm is
                        // taken.
                        if (!nonZeroSigns && totc == 0) continue;
                        if (totc > 0) pc++;
                        tc += totc;
                        Person per = null;
                        m_PersonsWithNewStat.TryGetValue(b.GetInt(0, j), out per);
                        if (per != null && per.TermsCount > 1)
                        {
                            per.Tag = per;
                            if (!itemSignif.ContainsKey(per.Id))
                            {
                                if (nonZeroSigns) totc++;
                                // Example: sent 3 times with TermsCount 300 gives ln 3 − ln 300 ≈
                                // −4.605. Only the first row per person counts.
                                itemSignif.Add(per.Id, Math.Log(totc) - Math.Log(per.TermsCount));
                            }
                        }
                    }
                    // fix full significs
                    if (nonZeroSigns)
                    {
                        // With nonZeroSigns, persons who have statistics but no row for this term
                        // are added as if they had sent it once: ln 1 − ln(TermsCount).
                        foreach (Person per in m_PersonsWithNewStat.Values)
                        {
                            if (per.Tag == null && per.TermsCount > 1)
                                itemSignif.Add(per.Id, -Math.Log(per.TermsCount));
                        }
                    }
                    t.TotalCount = tc;
                    t.PersonsCount = pc;
                    // The spelling is cleared before the term is written to the upload copy, so
                    // UploadTerm receives only the recalculated figures.
                    t.Spelling = null;
                    double sig = CalcSignific(itemSignif);
                    t.Signific = (float)sig;
                    UploadIndex.Terms.UploadTerm(t, true);
                    m_TermsSignific.Add(t.Id, t.Signific);
                    continue;
                }
            }
            UploadIndex.Terms.Flush();
        }

        /// <summary>
        /// For each TermsTerms row, sets the third value to ln(Coef) times the significance of the
        /// row's term. For example, Coef 4 with significance 0.5 gives ≈ 0.693. Rows whose term has
        /// no significance, or whose Coef is not positive, get 0.
        /// </summary>
        void _recalculateTermsTermsLog()
        {
            int maxKey = UploadIndex.TermsTerms.GetMaxKey();
            UploadIndex.TermsTerms.BeginFetchAllFixRecordsBuffer(1);
            for (; ; )
            {
                List<FixRecordsBuffer> buf = UploadIndex.TermsTerms.FetchFixRecordsBuffer(1000);
                if (buf == null) break;
                foreach (FixRecordsBuffer b in buf)
                {
                    if (Stop) return;
                    int recordKey = b.BaseKey;
                    if (b.Count < 1) continue;
                    UploadIndex.OnProgress(recordKey - 1, maxKey);
                    for (int i = 0; i < b.Count; i++)
                    {
                        // The value is reset first, so that rows skipped below do not keep a value
                        // from an earlier run.
                        b.SetFloat(2, i, 0);
                        float s;
                        if (!m_TermsSignific.TryGetValue(b.GetInt(0, i), out s))
                            continue;
                        float r = 0;
                        float coef = b.GetFloat(1, i);
                        if (coef > 0)
                        {
                            r = (float)(Math.Log(coef) * s);
                        }
                        b.SetFloat(2, i, r);
                    }
                    // fix max items
                    if (m_Engine.Config.Loading.TermsTermsMaxCount > 0 && b.Count > m_Engine.Config.Loading.TermsTermsMaxCount)
                        b.Cut(m_Engine.Config.Loading.TermsTermsMaxCount, 2);
                    UploadIndex.TermsTerms.SaveFixRecords(b);
                    continue;
                }
            }
            _optimizeTable(UploadIndex.TermsTerms);
        }

        /// <summary>
        /// Makes two passes over BigramsPersons. The first gathers per-person totals. The second
        /// computes each bigram's significance, writes Bigrams and PersonsBigrams rows, and stores
        /// each row's weight in BigramsPersons. Rows hold the second term, the person, the sent
        /// count and the received count.
        /// </summary>
        void _recalculateBigrams(bool nonZeroSigns)
        {
            int maxKey = UploadIndex.BigramsPersons.GetMaxKey();

            ConsoleHelper.Write("\r\n Reading BigramsPersons send ... ");
            Dictionary<int, int> persBigrCount2 = new Dictionary<int, int>();
            Dictionary<int, int> termBigrCount2 = new Dictionary<int, int>();
            UploadIndex.BigramsPersons.BeginFetchAllFixRecordsBuffer(1);
            for (; ; )
            {
                List<FixRecordsBuffer> buf = UploadIndex.BigramsPersons.FetchFixRecordsBuffer(1000);
                if (buf == null) break;
                foreach (FixRecordsBuffer b in buf)
                {
                    if (Stop) return;
                    int recordKey = b.BaseKey;
                    UploadIndex.OnProgress(recordKey - 1, maxKey);
                    for (int i = 0; i < b.Count; i++)
                    {
                        // Sums each person's sent occurrences (persBigrCount2) and counts that
                        // person's rows with something sent (termBigrCount2). Both dictionaries
                        // are keyed by person.
                        int per = b.GetInt(1, i);
                        int cou = b.GetInt(2, i);
                        if (cou == 0) continue;

                        //fill bigrams cout for persons
                        if (persBigrCount2.ContainsKey(per))
                            persBigrCount2[per] = persBigrCount2[per] + cou;
                        else
                            persBigrCount2.Add(per, cou);

                        //fill bigrams cout for terms
                        if (termBigrCount2.ContainsKey(per))
                            termBigrCount2[per] = termBigrCount2[per] + 1;
                        else
                            termBigrCount2.Add(per, 1);
                    }
                }
            }
            ConsoleHelper.Write("OK ");

            // Each person's total sent bigram occurrences become BigramsCount in the uploaded
            // statistics.
            foreach (KeyValuePair<int, int> kp in persBigrCount2)
            {
                Person p;
                if (!m_PersonsWithNewStat.TryGetValue(kp.Key, out p))
                {
                    m_PersonsWithNewStat.Add(kp.Key, p = new Person() { Id = kp.Key });
                }
                p.BigramsCount = kp.Value;
            }


            Dictionary<int, double> signTemp = new Dictionary<int, double>();
            Dictionary<int, double> persBigrCount3 = new Dictionary<int, double>();
            ConsoleHelper.Write("\r\n Calculating BigramsPersons(Coef) and Bigrams ... ");

            int ic = 0;
            int addedCount = 0;

            UploadIndex.BigramsPersons.BeginFetchAllFixRecordsBuffer(1);
            for (; ; )
            {
                List<FixRecordsBuffer> buf = UploadIndex.BigramsPersons.FetchFixRecordsBuffer(1000);
                if (buf == null) break;
                foreach (FixRecordsBuffer b in buf)
                {
                    int recordKey = b.BaseKey;
                    UploadIndex.OnProgress(recordKey - 1, maxKey);

                    int termPrev = 0;
                    int termBigrCou = 0;
                    int termPersCou = 0;
                    persBigrCount3.Clear();
                    signTemp.Clear();
                    if (nonZeroSigns)
                    {
                        foreach (Person pp in m_PersonsWithNewStat.Values)
                            pp.Tag = null;
                    }

                    // Rows are processed in groups that share a second term. A group ends when the
                    // value changes, so rows with the same second term must be adjacent. termPrev
                    // starts at 0, which assumes no real term id is 0.
                    for (int i = 0; i < b.Count; i++)
                    {
                        int t1 = b.GetInt(0, i);
                        if (t1 != termPrev)
                        {
                            if (signTemp.Count > 0)
                            {
                                if (nonZeroSigns)
                                {
                                    // fix full significs
                                    foreach (Person pp in m_PersonsWithNewStat.Values)
                                    {
                                        if (pp.Tag == null && termBigrCount2.TryGetValue(pp.Id, out ic) && ic > 0)
                                            signTemp.Add(pp.Id, -Math.Log(ic));
                                    }
                                }
                                // Closes the previous group. Its significance is written to
                                // Bigrams only when positive, but it is always kept in
                                // persBigrCount3 for the third loop below.
                                double osb = CalcSignific(signTemp);
                                if (osb > 0)
                                    UploadIndex.Bigrams.Add(recordKey, termPrev, termPersCou, termBigrCou, (float)osb);
                                persBigrCount3.Add(termPrev, osb);
                            }
                            signTemp.Clear();
                            termBigrCou = 0;
                            termPersCou = 0;
                            termPrev = t1;
                            if (nonZeroSigns)
                            {
                                foreach (Person pp in m_PersonsWithNewStat.Values)
                                    pp.Tag = null;
                            }
                        }

                        int per = b.GetInt(1, i);
                        int cou = b.GetInt(2, i);

                        if (cou > 0)
                            termPersCou++;

                        // With nonZeroSigns the count gets one added so that the logarithm is
                        // defined, and the person is tagged as present in this group.
                        if (nonZeroSigns)
                        {
                            cou++;
                            Person pp;
                            if (m_PersonsWithNewStat.TryGetValue(per, out pp))
                                pp.Tag = pp;
                        }
                        if (cou == 0) continue;

                        // Persons with no entry in termBigrCount2 are left out of the significance
                        // calculation.
                        if (!termBigrCount2.TryGetValue(per, out ic) || (ic < 1 && !nonZeroSigns))
                            continue;
                        // Raising ic to at least cou keeps the log ratio at or below 0. For
                        // example, cou 3 and ic 12 give ln 3 − ln 12 ≈ −1.386.
                        if (ic < cou) ic = cou;

                        double os = Math.Log(cou) - Math.Log(ic);
                        signTemp.Add(per, os);
                        if (nonZeroSigns)
                            cou--;
                        termBigrCou += cou;
                    }
                    // Closes the record's last group. Unlike earlier groups, it is written to
                    // Bigrams even when its significance is not positive.
                    if (signTemp.Count > 0)
                    {
                        {
                            if (nonZeroSigns)
                            {
                                // fix full significs
                                foreach (Person pp in m_PersonsWithNewStat.Values)
                                {
                                    if (pp.Tag == null && termBigrCount2.TryGetValue(pp.Id, out ic) && ic > 0)
                                        signTemp.Add(pp.Id, -Math.Log(ic));
                                }
                            }
                            double os = CalcSignific(signTemp);
                            UploadIndex.Bigrams.Add(recordKey, termPrev, termPersCou, termBigrCou, (float)os);
                            persBigrCount3.Add(termPrev, os);
                        }
                        signTemp.Clear();
                    }

                    // The row weight is ln(sent, plus one with nonZeroSigns) plus ln(received)
                    // when received exceeds 1. It is multiplied by the group's significance and
                    // stored as the row's coefficient. A PersonsBigrams row is added only when the
                    // significance is positive and the weight is nonzero.
                    for (int i = 0; i < b.Count; i++)
                    {
                        int t1 = b.GetInt(0, i);
                        double osn = 0;
                        int cou = b.GetInt(2, i);
                        if (cou > 0)
                        {
                            if (nonZeroSigns) cou++;
                            osn += Math.Log(cou);
                        }
                        cou = b.GetInt(3, i);
                        if (cou > 1)
                            osn += Math.Log(cou);
                        double osk = 0;
                        persBigrCount3.TryGetValue(t1, out osk);
                        if (osk > 0 && osn != 0)
                        {
                            UploadIndex.PersonsBigrams.Add(b.GetInt(1, i), recordKey, t1, (float)osn, (float)osk);
                            addedCount++;
                            // Every two million PersonsBigrams rows, the table is checked and
                            // optimised if it needs it, which keeps its size bounded during the
                            // pass.
                            if (addedCount > 2000000)
                            {
                                addedCount = 0;
                                if (UploadIndex.PersonsBigrams.NeedOptimize(300, false))
                                {
                                    _optimizeTable(UploadIndex.PersonsBigrams);
                                    ConsoleHelper.Write("\r\n Continue ... ");
                                }
                            }
                        }
                        osn *= osk;
                        b.SetFloat(0, i, (float)osn);
                        continue;
                    }
                    UploadIndex.BigramsPersons.SaveFixRecords(b);
                    continue;
                }
            }
            UploadIndex.BigramsPersons.Flush();
            UploadIndex.Bigrams.Flush();
            _optimizeTable(UploadIndex.Bigrams);
            _optimizeTable(UploadIndex.PersonsBigrams);
        }

        /// <summary>
        /// Matches each person entity found in the new communications against referents built from
        /// staff records. Each term recorded with the entity is credited to every matched employee
        /// with weight 1/log2(1+|distance|), where a distance of 0 counts as 1. For example, −3
        /// gives 1/log2(4) = 0.5.
        /// </summary>
        void _recalculateTermsEmployees()
        {
            int maxKey = m_Engine.Index.EntityPersonsCommunications0.GetMaxKey();

            Dratalix.Ner.Processor proc = Dratalix.Ner.ProcessorService.CreateProcessor();
            Dratalix.Ner.ExtOntology ext = new Dratalix.Ner.ExtOntology(null);
            foreach (Person per in m_Engine.GetPersons())
            {
                if (m_Engine.Config.Loading.IgnoreExpiredPersons && per.IsExpired)
                    continue;
                PersonReferent pr = PersonEx.CreateReferent(per);
                if (pr != null)
                    ext.AddReferent(per.Id, pr);
            }
            int totCount = 0;
            for (int i = 1; i <= maxKey; i++)
            {
                if (Stop) return;
                UploadIndex.OnProgress(i, maxKey);
                List<EntityPersonsCommunications0Table.EntityPersonsCommunicationsRecord> list = m_Engine.Index.EntityPersonsCommunications0.Get(i);
                if (list == null) continue;
                foreach (EntityPersonsCommunications0Table.EntityPersonsCommunicationsRecord rec in list)
                {
                    PersonReferent pr = proc.DeserializeReferent(rec.Entity, null, false) as PersonReferent;
                    if (pr == null) continue;
                    var lis = ext.AttachReferent(pr);
                    if (lis == null || lis.Count == 0)
                        continue;
                    foreach (var ci in lis)
                    {
                        int id = (int)ci.ExtId;
                        for (int j = 0; j < rec.TermIds.Count; j++)
                        {
                            int ind = rec.Dist[j];
                            if (ind < 0) ind = -ind;
                            if (ind == 0) ind = 1;
                            float fc = (float)(1.0 / ((float)Math.Log(1 + ind, 2)));
                            UploadIndex.TermsEmployees.Add(rec.TermIds[j], id, fc);
                            totCount++;
                        }
                    }
                }
                // Called after each communication's entities have been attached.
                proc.ManageReferentLinks();
                // After more than ten million added links, TermsEmployees is flushed and
                // optimised.
                if (totCount > 10000000)
                {
                    totCount = 0;
                    UploadIndex.TermsEmployees.Flush();
                    _optimizeTable(UploadIndex.TermsEmployees);
                    ConsoleHelper.Write("\r\nContinue ... ");
                }
            }
            _optimizeTable(UploadIndex.TermsEmployees);
        }

        /// <summary>
        /// Copies TermsPersons rows into PersonsTerms, keyed by person, for terms with positive
        /// significance. Terms are skipped when their spelling has a colon after its first
        /// character, or when it equals an upper-cased surname, username, second name or given name
        /// of any staff member.
        /// </summary>
        void _recalculatePersonsTerms()
        {
            // ищем неоднозначные имена
            SortedDictionary<string, bool> ambig = new SortedDictionary<string, bool>();
            foreach (Person p in m_Engine.Staff.GetPersons())
            {
                foreach (PersonBase.PersonAttrs attr in p.Attrs)
                {
                    if (attr.Name == PersonBase.AttrSurname || attr.Name == PersonBase.AttrUsername || attr.Name == PersonBase.AttrSecname || attr.Name == PersonBase.AttrName)
                    {
                        string val = attr.Value.ToUpper();
                        if (!ambig.ContainsKey(val))
                            ambig.Add(val, true);
                    }
                }
            }
            int maxKey = UploadIndex.TermsPersons.GetMaxKey();
            int cou = 10000;
            for (int i = 1; i <= maxKey; i++)
            {
                UploadIndex.OnProgress(i - 1, maxKey);
                Term t = new Term() { Id = i };
                if (!UploadIndex.Terms.LoadTerm(t, true)) continue;
                if (t.Spelling.IndexOf(':') > 0 || ambig.ContainsKey(t.Spelling))
                    continue;
                FixRecordsBuffer buf = UploadIndex.TermsPersons.GetFixRecords(i);
                if (buf == null) continue;
                float signif;
                if (!m_TermsSignific.TryGetValue(i, out signif))
                    signif = t.Signific;
                if (signif <= 0) continue;
                for (int j = 0; j < buf.Count; j++)
                {
                    UploadIndex.PersonsTerms.Add(buf.GetInt(0, j), i, buf.GetInt(1, j), buf.GetInt(2, j), buf.GetFloat(0, j), signif);
                }
                // Every 10,000 terms copied, PersonsTerms is optimised if it reports it needs it.
                cou--;
                if (cou == 0)
                {
                    cou = 10000;
                    if (UploadIndex.PersonsTerms.NeedOptimize(300, false))
                    {
                        _optimizeTable(UploadIndex.PersonsTerms);
                        ConsoleHelper.Write("\r\n Continue ... ");
                    }
                }
            }
            _optimizeTable(UploadIndex.PersonsTerms);
        }

        /// <summary>
        /// For each person, picks significant terms and pairs of terms by z-score and stores them
        /// in two temporary tables. Then, for every pair of persons with such items, it counts
        /// shared items and writes the count as the third PersonsPersons value in both directions.
        /// The work grows quadratically: 1000 persons means 499,500 comparisons.
        /// </summary>
        void _recalculatePersonsPersons()
        {
            PersonItemMiscTable tempPersonTerms = new PersonItemMiscTable(UploadIndex, "persons_term_misc");
            // Clear then Open gives an empty temporary table, whatever an earlier run left in it.
            tempPersonTerms.Clear();
            tempPersonTerms.Open(false);

            PersonItemMiscTable tempPersonBigr = new PersonItemMiscTable(UploadIndex, "persons_bigr_misc");
            tempPersonBigr.Clear();
            tempPersonBigr.Open(false);

            List<Person> ids = new List<Person>();

            ConsoleHelper.Write(" Calc persons signterms & bigrams ");

            int maxKey = UploadIndex.PersonsTerms.GetMaxKey();
            for (int i = 1; i <= maxKey; i++)
            {
                UploadIndex.OnProgress(i, maxKey);

                if (Stop) return;
                SortedDictionary<int, float> ar = _getPersonTerms(UploadIndex.PersonsTerms, i, m_Engine.Config.Loading.PersonSemanticSignificSigmaLevel);
                if (ar != null)
                {
                    foreach (int t in ar.Keys)
                    {
                        tempPersonTerms.Add(i, t);
                    }
                }
                {
                    SortedDictionary<int, SortedDictionary<int, float>> ardiv = _getPersonBigrams(UploadIndex.PersonsBigrams, i, m_Engine.Config.Loading.PersonSemanticSignificSigmaLevel);
                    int nn = 0;
                    if (ardiv != null)
                    {
                        foreach (KeyValuePair<int, SortedDictionary<int, float>> t in ardiv)
                            foreach (int tt in t.Value.Keys)
                            {
                                tempPersonBigr.Add(i, t.Key, tt);
                                nn++;
                            }
                    }

                    // Persons get SignificItemsCount only if something was selected. They join ids
                    // only when the count is positive, so empty selections are excluded from the
                    // comparisons.
                    if (ar != null || nn != 0)
                    {
                        Person pc;
                        if (!m_PersonsWithNewStat.TryGetValue(i, out pc))
                        {
                            m_PersonsWithNewStat.Add(i, pc = new Person() { Id = i });
                        }
                        pc.SignificItemsCount = (ar == null ? 0 : ar.Count) + nn;
                        if (pc.SignificItemsCount > 0)
                            ids.Add(pc);
                    }
                }
            }

            // Optimising flushes the temporary tables' buffers first, so the GetFixRecords reads
            // below see every entry.
            _optimizeTable(tempPersonTerms);
            _optimizeTable(tempPersonBigr);

            ConsoleHelper.Write("\r\n Calculate semantic coef ({0}) ", (ids.Count * (ids.Count - 1)) / 2);

            int cou = 10000;
            // ids is in ascending person order. Each person i is compared with every earlier j, so
            // each unordered pair is visited once.
            for (int i = 1; i < ids.Count; i++)
            {
                UploadIndex.OnProgress((i * (i - 1)) / 2, (ids.Count * (ids.Count - 1)) / 2);
                FixRecordsBuffer b1 = tempPersonTerms.GetFixRecords(ids[i].Id);
                FixRecordsBuffer b2 = tempPersonBigr.GetFixRecords(ids[i].Id);
                if (b1 == null && b2 == null) continue;
                SortedDictionary<int, bool> termbuf = new SortedDictionary<int, bool>();
                SortedDictionary<int, List<int>> bigrbuf = new SortedDictionary<int, List<int>>();
                if (b1 != null)
                {
                    for (int jj = 0; jj < b1.Count; jj++)
                    {
                        termbuf.Add(b1.GetInt(0, jj), true);
                    }
                }
                if (b2 != null)
                {
                    for (int jj = 0; jj < b2.Count; jj++)
                    {
                        int fl = b2.GetInt(0, jj);
                        int hh = b2.GetInt(1, jj);
                        List<int> ui;
                        if (!bigrbuf.TryGetValue(fl, out ui))
                        {
                            bigrbuf.Add(fl, ui = new List<int>());
                        }
                        ui.Add(hh);
                    }
                }
                for (int j = 0; j < i; j++)
                {
                    UploadIndex.OnProgress((i * (i - 1)) / 2 + j, (ids.Count * (ids.Count - 1)) / 2);
                    if (Stop) return;

                    {
                        // A person's terms are fetched only if person i has terms to match, and
                        // bigrams likewise. A side that cannot overlap is left null.
                        FixRecordsBuffer a1 = termbuf.Count == 0 ? null : tempPersonTerms.GetFixRecords(ids[j].Id);
                        FixRecordsBuffer a2 = bigrbuf.Count == 0 ? null : tempPersonBigr.GetFixRecords(ids[j].Id);
                        if (a1 == null && a2 == null) continue;

                        // Counts items of person j that are also among person i's items: single
                        // terms by id, and pairs only when both terms match.
                        int osv = 0;
                        if (a1 != null)
                        {
                            for (int jj = 0; jj < a1.Count; jj++)
                            {
                                int fl = a1.GetInt(0, jj);
                                if (termbuf.ContainsKey(fl))
                                    osv++;
                            }
                        }
                        if (a2 != null)
                        {
                            for (int jj = 0; jj < a2.Count; jj++)
                            {
                                int fl = a2.GetInt(0, jj);
                                int hh = a2.GetInt(1, jj);
                                List<int> ui;
                                if (bigrbuf.TryGetValue(fl, out ui) && ui.Contains(hh))
                                    osv++;
                            }
                        }

                        if (osv > 0)
                        {
                            UploadIndex.PersonsPersons.Add(ids[i].Id, ids[j].Id, 0, 0, osv);
                            UploadIndex.PersonsPersons.Add(ids[j].Id, ids[i].Id, 0, 0, osv);
                            // Every 10,000 links written, PersonsPersons is optimised when it
                            // reports it needs it.
                            cou--;
                            if (cou == 0)
                            {
                                cou = 10000;
                                if (UploadIndex.PersonsPersons.NeedOptimize(1000))
                                {
                                    _optimizeTable(UploadIndex.PersonsPersons);
                                }
                            }
                        }
                    }
                }
                if (Stop) return;
            }
            tempPersonTerms.Clear();
            tempPersonBigr.Clear();
            _optimizeTable(UploadIndex.PersonsPersons);
        }

        /// <summary>
        /// Scores each of the person's terms as ln(coefficient × significance), ignoring
        /// non-positive products and repeated term ids. It returns the terms whose z-score against
        /// the person's own mean and population deviation is strictly above sigma. Example: scores
        /// {0, 1, 2} give mean 1 and deviation ≈ 0.816, so only the top term (≈ 1.225) passes sigma
        /// 1. Returns null when nothing scores or all scores are equal.
        /// </summary>
        internal static SortedDictionary<int, float> _getPersonTerms(PersonsTermsTable table, int personId, float sigma)
        {
            FixRecordsBuffer buf = table.GetFixRecords(personId);
            if (buf == null || buf.Count == 0) return null;

            Dictionary<int, double> si = new Dictionary<int, double>();
            double av = 0;
            for (int i = 0; i < buf.Count; i++)
            {
                double osv = buf.GetFloat(0, i) * buf.GetFloat(1, i);
                if (osv <= 0) continue;
                osv = Math.Log(osv);
                int tid = buf.GetInt(0, i);
                if (!si.ContainsKey(tid))
                {
                    si.Add(tid, osv);
                    av += osv;
                }
                else continue;
            }
            if (si.Count < 1) return null;
            av /= si.Count;
            double sigm = 0;
            foreach (double sv in si.Values)
            {
                double v = sv;
                sigm += ((v - av) * (v - av));
            }
            sigm = Math.Sqrt(sigm / si.Count);
            if (sigm == 0d) return null;

            SortedDictionary<int, float> ret = new SortedDictionary<int, float>();
            foreach (KeyValuePair<int, double> k in si)
            {
                double v = (k.Value - av) / sigm;
                if (v <= sigma) continue;
                ret.Add(k.Key, (float)v);
            }
            return ret;
        }

        /// <summary>
        /// Same scoring as _getPersonTerms, but over pairs of terms, grouped by first term. Here a
        /// z-score exactly equal to sigma is kept. Returns null when no pair has a positive product
        /// or all scores are equal.
        /// </summary>
        internal static SortedDictionary<int, SortedDictionary<int, float>> _getPersonBigrams(PersonsBigramsTable table, int personId, float sigma)
        {
            FixRecordsBuffer buf = table.GetFixRecords(personId);
            if (buf == null || buf.Count == 0) return null;

            Dictionary<int, Dictionary<int, double>> si = new Dictionary<int, Dictionary<int, double>>();
            double av = 0;
            int cou = 0;
            for (int i = 0; i < buf.Count; i++)
            {
                double osv = buf.GetFloat(0, i) * buf.GetFloat(1, i);
                if (osv <= 0) continue;
                osv = Math.Log(osv);
                int t1 = buf.GetInt(0, i);
                int t2 = buf.GetInt(1, i);
                Dictionary<int, double> di;
                if (!si.TryGetValue(t1, out di))
                    si.Add(t1, di = new Dictionary<int, double>());
                if (!di.ContainsKey(t2))
                {
                    di.Add(t2, osv);
                    av += osv;
                    cou++;
                }
                else continue;
            }
            if (cou < 1) return null;
            av /= cou;
            double sigm = 0;
            foreach (Dictionary<int, double> kpp in si.Values)
            {
                foreach (double sv in kpp.Values)
                {
                    double v = sv;
                    sigm += ((v - av) * (v - av));
                }
            }
            sigm = Math.Sqrt(sigm / cou);
            if (sigm == 0d) return null;

            SortedDictionary<int, SortedDictionary<int, float>> ret = new SortedDictionary<int, SortedDictionary<int, float>>();
            foreach (KeyValuePair<int, Dictionary<int, double>> kpp in si)
            {
                foreach (KeyValuePair<int, double> k in kpp.Value)
                {
                    double v = (k.Value - av) / sigm;
                    if (v < sigma) continue;
                    SortedDictionary<int, float> i1;
                    if (!ret.TryGetValue(kpp.Key, out i1))
                        ret.Add(kpp.Key, i1 = new SortedDictionary<int, float>());
                    if (!i1.ContainsKey(k.Key))
                        i1.Add(k.Key, (float)v);
                }
            }
            return ret;
        }
    }
}
