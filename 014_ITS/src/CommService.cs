/*
 * Filters, analyzes and stores incoming messages (CommunicationLoad) in the local repository, then
 * links each stored message to its terms, bigrams and person mentions. LoadCommunication is the
 * entry point and runs under a lock on this instance. Messages marked with attribute log=true that
 * carry no text are not stored at once: they are held in the m_LotusLogComm buffer. Neighbouring
 * entries are merged into that buffer when CanBeMerged allows it. A buffered record is stored only
 * when a non-mergeable entry arrives or Flush/Dispose runs. Initialize must be called first,
 * because every other method reads the repository, services and config it sets.
 */
using System;
using System.Collections.Generic;
using Dratalix.Util;
using ITS.Load;
using ITS.Repository;

namespace ITS
{
    /// <summary>
    /// Непосредственная обработка и загрузка сообщений
    /// </summary>
    public class CommService
    {
        /// <summary>
        /// Репозитарий переписки
        /// </summary>
        LocalRepository m_Index;
        /// <summary>
        /// Сервис по работе с сотрудниками
        /// </summary>
        StaffService m_Staff;
        /// <summary>
        /// Сервис по работе с терминами
        /// </summary>
        TermService m_Terms;
        /// <summary>
        /// Конфигурация для загрузки
        /// </summary>
        LoadConfig m_Config;

        /// <summary>
        /// Буфер для объединения записей лога
        /// </summary>
        ITS.Load.CommunicationLoad m_LotusLogComm;

        /// <summary>
        /// Игнорируемые адреса
        /// </summary>
        List<string> m_IgnoredAddresses = new List<string>();

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        public void Dispose()
        {
            // Stores any record still held in the log buffer so it is not lost when the service is
            // released.
            Flush();
        }

        /// <summary>
        /// Инициализация.
        /// </summary>
        /// <param name="repository">репозитарий</param>
        /// <param name="staff">сервис по работе с сотрудниками</param>
        /// <param name="terms">сервис по работе с терминами</param>
        /// <param name="config">конфигурация сервиса</param>
        public void Initialize(LocalRepository repository, StaffService staff, TermService terms, EngineConfig config)
        {
            // Every other method uses these references without null checks, so loading before
            // Initialize fails.
            m_Index = repository;
            m_Staff = staff;
            m_Terms = terms;
            m_Config = config.Loading;
            // Console tracing happens when either this flag or LogLoadProcessDetail is set.
            m_OutConsole = !config.Log.HideConsoleOutput;
            if (!string.IsNullOrEmpty(m_Config.IgnoredAddresses))
            {
                // Entries are split on ';' and upper-cased, and any entry shorter than two
                // characters is dropped. For example "noreply;;x;bot" keeps "NOREPLY" and "BOT".
                string[] addrs = m_Config.IgnoredAddresses.Split(';');
                foreach (string addr in addrs)
                {
                    if (!string.IsNullOrEmpty(addr) && addr.Length > 1)
                        m_IgnoredAddresses.Add(addr.ToUpper());
                }
                // Prints the resulting list once, so the operator can see which addresses will be
                // skipped.
                if (m_IgnoredAddresses.Count > 0)
                {
                    ConsoleHelper.Write("\r\nIgnored addresses:");
                    foreach (string addr in m_IgnoredAddresses)
                        ConsoleHelper.Write(" '{0}'", addr);
                }
            }
        }
        /// <summary>
        /// True unless the log config hides console output.
        /// </summary>
        bool m_OutConsole;

        /// <summary>
        /// Прервать обработку, сохранить все не загруженные данные
        /// </summary>
        public void Flush()
        {
            // Takes the same lock as LoadCommunication, so a flush cannot interleave with a
            // message being buffered or merged.
            lock (this)
            {
                if (m_LotusLogComm != null)
                {
                    if (m_Config.LogLoadProcessDetail)
                        ConsoleHelper.Write("\r\n => {0} ", m_LotusLogComm);
                    else if (m_OutConsole)
                        ConsoleHelper.Write("\r\n => {0} ", m_LotusLogComm);
                    // lotusLoad is false here so the buffered record is stored rather than being
                    // routed back into the buffer.
                    _loadCommunication(m_LotusLogComm, null, false, null);
                    m_LotusLogComm = null;
                }
            }
        }

        /// <summary>
        /// Проверить переписку на наличие игнорируемых адресов
        /// </summary>
        /// <param name="com">переписка</param>
        /// <returns>true если есть игнорируемый адрес</returns>
        public bool CheckIgnoredAddresses(ITS.Load.CommunicationLoad com)
        {
            // With no ignored addresses configured, nothing is filtered.
            if (m_IgnoredAddresses.Count == 0)
                return false;
            // Matching is a case-insensitive substring test, so "BOT" also matches any sender
            // address that merely contains those letters.
            if (!string.IsNullOrEmpty(com.From))
            {
                string from = com.From.ToUpper();
                foreach (string addr in m_IgnoredAddresses)
                {
                    if (from.Contains(addr))
                        return true;
                }
            }
            // The whole To string is tested as one text, so a single ignored recipient among
            // several rejects the message.
            if (!string.IsNullOrEmpty(com.To))
            {
                string to = com.To.ToUpper();
                foreach (string addr in m_IgnoredAddresses)
                {
                    if (to.Contains(addr))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Загрузка очередного сообщения
        /// </summary>
        /// <param name="com">загружаемое сообщение</param>
        /// <param name="percent">текущий процент обработки</param>
        /// <returns>true если загрузка прошла Ok</returns>
        public bool LoadCommunication(ITS.Load.CommunicationLoad com, string percent = null)
        {
            // Serializes all loading through this instance, because the log buffer and the
            // repository tables are shared between calls.
            lock (this)
            {
                return _loadCommunication(com, null, true, percent);
            }
        }

        /// <summary>
        /// Does the real work for both new messages and flushed buffer records. It traces, buffers
        /// log entries, filters ignored addresses and runs text analysis. It then saves the message
        /// and writes term, bigram and person-context rows under the message id. It returns false
        /// only for ignored addresses.
        /// </summary>
        bool _loadCommunication(ITS.Load.CommunicationLoad com, ITS.Internal.CommunicationLoadEx comExt, bool lotusLoad, string percent)
        {
            if (m_Config.LogLoadProcessDetail)
                ConsoleHelper.Write("\r\n{0} -> {1} ", percent ?? "", com);
            else if (m_OutConsole)
                ConsoleHelper.Write("\r\n{0} -> {1} ", percent ?? "", com);

            // Only text-less log entries arriving through LoadCommunication are buffered. Records
            // coming back from the buffer pass false and fall through to storage.
            if (lotusLoad && com.ContainsAttr("log", "true") && com.Texts.Count == 0)
            {
                _addLotusLog(com);
                return true;
            }

            // A rejected message is not saved and leaves no term rows behind.
            if (CheckIgnoredAddresses(com))
            {
                if (m_Config.LogLoadProcessDetail)
                    ConsoleHelper.Write(" <- has ignored address ");
                else if (m_OutConsole)
                    ConsoleHelper.Write(" <- has ignored address ");
                return false;
            }

            // A message without a date is stamped with the load time before it is saved.
            if (!com.Date.HasValue)
                com.Date = DateTime.Now;

            ITS.Internal.CommunicationLoadEx comex = comExt;
            // User terms are reloaded only when the service holds a different list from the
            // current config.
            if (m_Terms.UserDenomsList != m_Config.UserTerms)
                m_Terms.LoadUserDenoms(m_Config.UserTerms);
            // Every call in this class passes null for comExt, so a fresh CommunicationLoadEx is
            // built and analyzed on each load.
            if (comex == null)
            {
                comex = new ITS.Internal.CommunicationLoadEx(com);
                try
                {
                    // An analysis error is only printed. The message is still saved with whatever
                    // terms and entities were collected before the failure.
                    ITS.Internal.TextAnalyzeHelper.ProcessText(comex, m_Terms, m_Config, 10000000, m_Staff.PersonsOntology);
                }
                catch (Exception ex)
                {
                    ConsoleHelper.Write("\r\nERROR on analize text: ");
                    ConsoleHelper.Write(ex.ToString());
                }
            }
            // The id returned by Save is the key that all link rows below are written under. The
            // flush makes the message durable before those rows exist.
            int comId = m_Index.Communications0.Save(com);
            m_Index.Communications0.Flush();
            if (m_Config.LogLoadProcessDetail)
                ConsoleHelper.Write(" <- stored ");
            else if (m_OutConsole)
                ConsoleHelper.Write(" <- stored ");

            // Newly found terms are handed to the term service before the term rows are written.
            // Those rows skip any term whose Id is not positive.
            if (comex.Terms != null)
                m_Terms.AddTerms(comex.Terms);

            if (comex.TermEntries.Count > 0)
            {
                if (m_Config.LogLoadProcessDetail)
                    ConsoleHelper.Write(", {0} total terms", comex.TermEntries.Count);
                else if (m_OutConsole)
                    ConsoleHelper.Write(", {0} total terms", comex.TermEntries.Count);
                // Each link table is locked while its rows are added and flushed.
                lock (m_Index.TermsCommunications0)
                {
                    foreach (ITS.Internal.TermEntry te in comex.TermEntries)
                    {
                        if (te.Term.Id > 0)
                            m_Index.TermsCommunications0.Add(comId, te.Term.Id, te.Index, 0);
                    }
                    m_Index.TermsCommunications0.Flush();
                }
            }
            if (comex.BigramEntries.Count > 0)
            {
                if (m_Config.LogLoadProcessDetail)
                    ConsoleHelper.Write(", {0} total bigrams", comex.BigramEntries.Count);
                else if (m_OutConsole)
                    ConsoleHelper.Write(", {0} total bigrams", comex.BigramEntries.Count);
                lock (m_Index.BigramsCommunications0)
                {
                    foreach (ITS.Internal.BigramEntry be in comex.BigramEntries)
                    {
                        // A bigram is linked only when both terms exist, have positive ids and
                        // neither is flagged IsCurse.
                        if (be.Term1 != null && be.Term2 != null && be.Term1.Id > 0 && be.Term2.Id > 0 && !be.Term1.IsCurse && !be.Term2.IsCurse)
                            m_Index.BigramsCommunications0.Add(comId, be.Term1.Id, be.Term2.Id, 0);
                    }
                    m_Index.BigramsCommunications0.Flush();
                }
            }
            // Person contexts are built only if the text has at least one PERSON entity and
            // PersonsTermsDist is positive. A zero distance switches the feature off.
            int pers_count = 0;
            foreach (ITS.Internal.EntityEx ent in comex.Entities)
            {
                if (ent.Typ == "PERSON")
                    pers_count++;
            }
            if (pers_count > 0 && m_Config.PersonsTermsDist > 0)
            {
                if (m_Config.LogLoadProcessDetail)
                    ConsoleHelper.Write(", {0} persons", pers_count);
                else if (m_OutConsole)
                    ConsoleHelper.Write(", {0} persons", pers_count);

                List<EntityPersonsCommunications0Table.EntityPersonsCommunicationsRecord> recs =
                    new List<EntityPersonsCommunications0Table.EntityPersonsCommunicationsRecord>();
                foreach (ITS.Internal.EntityEx ent in comex.Entities)
                {
                    if (ent.Typ == "PERSON")
                    {
                        EntityPersonsCommunications0Table.EntityPersonsCommunicationsRecord r =
                            new EntityPersonsCommunications0Table.EntityPersonsCommunicationsRecord();
                        // The serialized form is cached on the entity. A person that cannot be
                        // serialized is skipped.
                        if (ent.XmlSerialization == null && ent.Referent != null)
                            ent.XmlSerialization = ent.Referent.Serialize();
                        r.Entity = ent.XmlSerialization;
                        if (r.Entity == null)
                            continue;
                        // i_first_term is kept across all entries of the same entity, so each scan
                        // resumes where the previous one stopped.
                        int i_first_term = 0;
                        foreach (ITS.Internal.EntityEntry ee in comex.EntityEntries)
                        {
                            if (ee.Entity == ent)
                            {
                                // Finds the first term at or after the mention start; it stops at
                                // the last term, so it never passes the end. For example, with
                                // PersonsTermsDist=3, a mention at 10-12 and terms at
                                // 5,8,11,14,20, it stops at i=2 (index 11).
                                for (; i_first_term < comex.TermEntries.Count - 1; i_first_term++)
                                {
                                    if (comex.TermEntries[i_first_term].Index >= ee.FirstIndex)
                                        break;
                                }
                                // Walks backwards, measuring from FirstIndex, until a term is
                                // farther than PersonsTermsDist. In the example this takes 11
                                // (d=1) and 8 (d=2) and stops at 5 (d=5).
                                for (int i = i_first_term; i >= 0 && i < comex.TermEntries.Count; i--)
                                {
                                    int d = ee.FirstIndex - comex.TermEntries[i].Index;
                                    if (d < 0)
                                        d = -d;
                                    if (d > m_Config.PersonsTermsDist)
                                        break;
                                    r.TermIds.Add(comex.TermEntries[i].Term.Id);
                                    r.Dist.Add(d);
                                }
                                // Walks forwards, measuring from LastIndex. In the example this
                                // takes 11 (d=1) and 14 (d=2) and stops at 20 (d=8). Both scans
                                // break on the first distant term, so they give a window only when
                                // TermEntries are ordered by Index.
                                for (int i = i_first_term; i < comex.TermEntries.Count; i++)
                                {
                                    int d = comex.TermEntries[i].Index - ee.LastIndex;
                                    if (d < 0)
                                        d = -d;
                                    if (d > m_Config.PersonsTermsDist)
                                        break;
                                    r.TermIds.Add(comex.TermEntries[i].Term.Id);
                                    r.Dist.Add(d);
                                }
                            }
                        }
                        // A person with no term within the distance gets no record.
                        if (r.TermIds.Count > 0)
                            recs.Add(r);
                    }
                }
                // All of a message's person records are saved together under comId.
                if (recs.Count > 0)
                {
                    lock (m_Index.EntityPersonsCommunications0)
                    {
                        m_Index.EntityPersonsCommunications0.Save(comId, recs);
                        m_Index.EntityPersonsCommunications0.Flush();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reduces an address field to a single address. Empty input gives null, and text where no
        /// e-mail is found is returned unchanged. Otherwise the first e-mail found is returned,
        /// with one exception covered at the next step.
        /// </summary>
        internal static string _correctAddress(string address)
        {
            if (string.IsNullOrEmpty(address))
                return null;
            List<string> mails = SemanticHelper.GetEmails(address);
            if (mails == null || mails.Count == 0)
            {
                address.IndexOf('@');
                return address;
            }
            // When exactly one e-mail is found and the text before a '(' passes IsLotusAddress,
            // that trimmed prefix is returned instead of the e-mail.
            if (mails.Count == 1)
            {
                int last = address.IndexOf('(');
                if (last > 0)
                {
                    string addr1 = address.Substring(0, last).Trim();
                    if (ITS.Internal.UtilsHelper.IsLotusAddress(addr1))
                        return addr1;
                }
            }
            return mails[0];
        }

        /// <summary>
        /// Maintains the single-record buffer. The first entry is stored in it. A mergeable entry
        /// is folded into it, and any other entry pushes the old record to storage and takes its
        /// place.
        /// </summary>
        void _addLotusLog(ITS.Load.CommunicationLoad comm)
        {
            if (m_LotusLogComm == null)
            {
                if (m_Config.LogLoadProcessDetail)
                    ConsoleHelper.Write(" <- add to buffer ");
                else if (m_OutConsole)
                    ConsoleHelper.Write(" <- add to buffer ");
                m_LotusLogComm = comm;
                return;
            }
            // The previous record is stored before the buffer is replaced, so the output keeps the
            // arrival order.
            if (!CanBeMerged(m_LotusLogComm, comm))
            {
                if (m_Config.LogLoadProcessDetail)
                {
                    ConsoleHelper.Write(" <- add to buffer ");
                    ConsoleHelper.Write("\r\n => {0}", m_LotusLogComm);
                }
                else if (m_OutConsole)
                {
                    ConsoleHelper.Write(" <- add to buffer ");
                    ConsoleHelper.Write("\r\n => {0}", m_LotusLogComm);
                }
                // Passing lotusLoad=false stops the flushed record from re-entering this method.
                _loadCommunication(m_LotusLogComm, null, false, null);
                m_LotusLogComm = comm;
                return;
            }
            // The buffered record absorbs the new entry's recipients and id range. The new entry
            // is not stored on its own.
            Merge(m_LotusLogComm, comm);
            if (m_Config.LogLoadProcessDetail)
                ConsoleHelper.Write(" <- merged with buffer ");
            else if (m_OutConsole)
                ConsoleHelper.Write(" <- merged with buffer ");
        }

        /// <summary>
        /// Two log entries merge only if all of these hold: the same From (exact, case-sensitive),
        /// dates on the same day, equal logid attributes (both absent counts as equal), and neither
        /// marked msg=true.
        /// </summary>
        static bool CanBeMerged(ITS.Load.CommunicationLoad c1, ITS.Load.CommunicationLoad c2)
        {
            if (c1.From != c2.From)
                return false;
            if (c1.Date == null || c2.Date == null)
                return false;
            if (c1.Date.Value.Date != c2.Date.Value.Date)
                return false;
            if (c1.FindAttr("logid") != c2.FindAttr("logid"))
                return false;
            if (c1.ContainsAttr("msg", "true") || c2.ContainsAttr("msg", "true"))
                return false;
            // The entries must also be at most 30 s apart in either direction. For example,
            // 10:00:00 and 10:00:20 give -20 s, which passes here but not the 5 s test below.
            TimeSpan interval = c1.Date.Value - c2.Date.Value;
            if (interval.TotalSeconds > 30 || interval.TotalSeconds < -30)
                return false;
            // The recipient check is a substring test of each of c1's ';'-separated parts against
            // c2's whole To.
            bool intersecTo = false;
            if (!string.IsNullOrEmpty(c1.To) && !string.IsNullOrEmpty(c2.To))
            {
                foreach (string s in c1.To.Split(';'))
                {
                    if (!string.IsNullOrEmpty(s) && c2.To.Contains(s))
                        intersecTo = true;
                }
            }
            string min1_s = c1.FindAttr("minid");
            string min2_s = c2.FindAttr("minid");
            // A missing maxid falls back to minid, so a single id forms a one-element range.
            // Without minid on both entries, no merge is possible.
            string max1_s = c1.FindAttr("maxid") ?? min1_s;
            string max2_s = c2.FindAttr("maxid") ?? min2_s;
            if (min1_s == null || min2_s == null)
                return false;
            // Ids are compared as strings, so ordering is lexical. Overlapping ranges allow a
            // merge.
            if (string.Compare(min1_s, min2_s) >= 0 && string.Compare(min1_s, max2_s) <= 0)
                return true;
            if (string.Compare(min2_s, min1_s) >= 0 && string.Compare(min2_s, max1_s) <= 0)
                return true;
            // Entries within 5 s of each other merge even when their id ranges are apart.
            if (interval.TotalSeconds <= 5 && interval.TotalSeconds >= -5)
                return true;
            // Beyond 5 s, a merge also needs a shared recipient and id ranges that do not lie
            // wholly apart.
            if (!intersecTo)
                return false;
            if (string.Compare(max1_s, min2_s) < 0)
                return false;
            if (string.Compare(max2_s, min1_s) < 0)
                return false;
            return true;
        }

        /// <summary>
        /// Recipients are appended with ';', without removing repeats.
        /// </summary>
        static void Merge(ITS.Load.CommunicationLoad c1, ITS.Load.CommunicationLoad c2)
        {
            if (!string.IsNullOrEmpty(c2.To))
            {
                if (string.IsNullOrEmpty(c1.To))
                    c1.To = c2.To;
                else
                    c1.To = string.Format("{0};{1}", c1.To, c2.To);
            }
            string min1_s = c1.FindAttr("minid");
            string min2_s = c2.FindAttr("minid");
            string max1_s = c1.FindAttr("maxid") ?? min1_s;
            string max2_s = c2.FindAttr("maxid") ?? min2_s;
            // minid and maxid on c1 are widened to cover c2's range, using the same lexical
            // comparison as CanBeMerged.
            if (string.Compare(min1_s, min2_s) > 0)
                c1.AddAttr("minid", min2_s, true);
            if (string.Compare(max1_s, max2_s) < 0)
                c1.AddAttr("maxid", max2_s, true);
        }
    }
}
