/*
 * Engine is the single entry point over a local index repository and the services built on it.
 * Initialize creates the repository and the staff, term, communication, call, expert-search and
 * load services, handing each the objects created before it, and read-only mode leaves the
 * communication, call and load services null. Most public methods first wait until the load
 * service reports it is not busy. They then either forward to a service or read fixed-record
 * tables of the repository while holding a lock on that table object. Dispose releases the
 * services and closes the repository last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Text;
using System.IO;

using ITS.Ex;
using ITS.Load;
using ITS.Repository;
using ITS.Internal;

using ITS.Tags;

using Dratalix.Util;
using Dratalix.Morph;
using Dratalix.Unitext;

using FixRecordsBuffer = EP.Repository.FixRecordBaseTable.FixRecordsBuffer;

namespace ITS
{
    public class Engine : IEngineInt
    {
        /// <summary>
        /// Every service is initialized against this repository; it stays null until Initialize
        /// runs, and the null checks in the query methods depend on that.
        /// </summary>
        public LocalRepository Index;
        public StaffService Staff;
        /// <summary>
        /// Input, Comm and Call are created only when Initialize is not read-only; otherwise they
        /// stay null, and the load methods that need them do nothing or return false.
        /// </summary>
        protected internal LoadService Input;
        protected internal CommService Comm;
        protected internal CallService Call;
        protected internal TermService Term;
        private SearchExpertsService m_SearchExperts;
        public EngineConfig Config;

        /// <summary>
        /// Returns "?" before Initialize has created the repository or when it has no base
        /// directory.
        /// </summary>
        public override string ToString()
        {
            if (Index == null || Index.BaseDir == null)
                return "?";
            return string.Format("IndexPath: {0}", Index.BaseDir);
        }
        /// <summary>
        /// Logging is configured first, so every later console line goes to the configured log
        /// file. An empty IndexPath throws before any service is created. Staff and Term are built
        /// before Comm because Comm receives both. Expert search and the load service receive this
        /// engine itself, so they are created after the fields they may read are set.
        /// </summary>
        public void Initialize(EngineConfig config, bool readOnly=false)
        {
            LogInitialize(config.Log);
            ConsoleHelper.Write("\r\nInitializing ITS Engine: {0}", DateTime.Now);
            ConsoleHelper.Write("\r\nVersion: {0}", UtilsHelper.GetVersion());
            if (string.IsNullOrEmpty(config.IndexPath))
                throw new Exception("IndexPath not defined");

            this.Config = config;

            this.Index = LogicFactory.GlobalInstance.CreateRepository();
            this.Index.Initialize(config.IndexPath, readOnly);
            // The config is given the repository's resolved base directory, and the default input
            // folder built below comes from this value rather than from the caller's original
            // string.
            config.IndexPath = this.Index.BaseDir;

            ConsoleHelper.Write("\r\nIndex path: '{0}' (Id={1})", this.Index.BaseDir, this.Index.UniqueId ?? "?");
            if (readOnly)
                ConsoleHelper.Write(", ReadOnly");

            SemanticHelper.Initialize();

            this.Staff = LogicFactory.GlobalInstance.CreateStaffService();
            this.Staff.Initialize(this.Index, config.Loading);

            this.Term = LogicFactory.GlobalInstance.CreateTermService();
            this.Term.Initialize(this.Index, this.Config.Loading);

            // Skipped in read-only mode, so LoadCommunication and LoadCall later return false.
            if (!readOnly)
            {
                this.Comm = LogicFactory.GlobalInstance.CreateCommService();
                this.Comm.Initialize(this.Index, this.Staff, this.Term, this.Config);

                this.Call = LogicFactory.GlobalInstance.CreateCallService();
                this.Call.Initialize(this.Index, config.Loading);
            }

            this.m_SearchExperts = LogicFactory.GlobalInstance.CreateSearchExpertsService();
            this.m_SearchExperts.Initialize(this);

            if (!readOnly)
            {
                // With no InputPath configured, input goes to an "Input" subfolder of the index
                // directory; for example, a BaseDir of D:\idx gives D:\idx\Input.
                string indexin = string.IsNullOrEmpty(config.InputPath) ? Path.Combine(config.IndexPath, "Input") : config.InputPath;
                this.Input = LogicFactory.GlobalInstance.CreateLoadService();
                this.Input.Initialize(this, indexin);
                // The path the load service actually uses is written back into the config.
                config.InputPath = this.Input.InputPath;
            }
        }
        /// <summary>
        /// True when no repository exists yet, so the Load* methods that check it refuse to write
        /// on an engine that was never initialized.
        /// </summary>
        public bool ReadOnly
        {
            get { return this.Index == null ? true : this.Index.ReadOnly; }
        }
        /// <summary>
        /// Releases services roughly in reverse order of creation and closes the repository last,
        /// because every service was initialized against it. An exception from one Dispose skips
        /// the remaining ones and is only written to the log. The inner try keeps a failing log
        /// write from escaping Dispose.
        /// </summary>
        public void Dispose()
        {
            try
            {
                ConsoleHelper.Write("\r\nDeinitializing Engine... ");
                if (this.Input != null)
                {
                    this.Input.Dispose();
                }
                if (this.m_SearchExperts != null)
                {
                    this.m_SearchExperts.Dispose();
                }
                if (this.Call != null)
                {
                    this.Call.Dispose();
                }
                if (this.Comm != null)
                {
                    this.Comm.Dispose();
                }
                if (this.Term != null)
                {
                    this.Term.Dispose();
                }
                if (this.Staff != null)
                {
                    this.Staff.Dispose();
                }
                if (this.Index != null)
                {
                    this.Index.Dispose();
                }
                ConsoleHelper.Write(" OK: {0} ", DateTime.Now);
            }
            catch (Exception ex)
            {
                try
                {
                    ConsoleHelper.Write(" ERROR: {0} ", ex.ToString());
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Static, so the recent log lines can be read without an engine instance.
        /// </summary>
        public static List<string> LogGetLastLines()
        {
            return ConsoleHelper.GetLastLines();
        }
        /// <summary>
        /// The file name is made absolute so its directory can be derived. Without a file name,
        /// ConsoleHelper keeps its previous log location. ClearLogFilesDays sets the retention and
        /// also decides whether Clear is asked to remove old logs. For example, 7 gives a retention
        /// of 7 and Clear(true), while 0 gives Clear(false).
        /// </summary>
        public static void LogInitialize(LogConfig config)
        {
            if (!string.IsNullOrEmpty(config.LogFileName))
            {
                string f = Path.GetFullPath(config.LogFileName);
                ConsoleHelper.LogDirectory = Path.GetDirectoryName(f);
                ConsoleHelper.LogFileName = f;
            }
            ConsoleHelper.RemoveLogsOlderThisDays = config.ClearLogFilesDays;
            ConsoleHelper.HideConsoleOutput = config.HideConsoleOutput;
            ConsoleHelper.Clear(config.ClearLogFilesDays > 0);
        }
        /// <summary>
        /// Returns null before Initialize. After that it assumes Staff and Term exist, because they
        /// are used without checks. The counts are read under a lock on the engine object.
        /// </summary>
        public Info GetInfo()
        {
            if (this.Index == null)
                return null;

            Info res = new Info();
            res.IndexId = this.Index.UniqueId;
            lock (this)
            {
                res.PersonsCount = this.Staff.PersonsCount;
                res.TermsCount = this.Term.TermsCount;
                res.BigramsCount = (int)this.Index.Bigrams.RecordsCount;
                res.ContactsCount = this.Index.Contacts.RecordsCount;
                res.PersonsLinksCount = this.Index.PersonsPersons.RecordsCount;
                if (this.Input != null)
                    res.UploadIndexRegim = this.Input.IsUploadRegim;
                // The tables ending in 0 hold loaded data that is still waiting for indexing.
                res.CommunicationsLoadCount = this.Index.Communications0.RecordsCount;
                res.CallsLoadCount = this.Index.Calls0.RecordsCount;
                res.TermsLoadCount = this.Index.TermsCommunications0.RecordsCount;
                res.BigramsLoadCount = this.Index.BigramsCommunications0.RecordsCount;
                // Only pending communications or calls set NeedUploadIndex; pending term and
                // bigram rows are reported but do not affect it.
                res.NeedUploadIndex = res.CommunicationsLoadCount > 0 || res.CallsLoadCount > 0;

                // Any failure to query the drive is reported as -1 free bytes instead of failing
                // the whole call.
                try
                {
                    DriveInfo di = new DriveInfo(this.Index.BaseDir);
                    res.DiskFreeSpace = di.TotalFreeSpace;
                }
                catch (Exception)
                {
                    res.DiskFreeSpace = -1;
                }

                // Sums only the files directly inside the index directory, not subfolders. A file
                // that cannot be read is skipped and adds nothing.
                res.DiskIndexSize = 0;
                foreach (string f in Directory.GetFiles(this.Index.BaseDir))
                    try
                    {
                        FileInfo fi = new FileInfo(f);
                        res.DiskIndexSize += fi.Length;
                    }
                    catch
                    {
                    }
            }
            return res;
        }
        public List<Person> GetPersons()
        {
            if (this.Staff == null)
                return null;
            return this.Staff.GetPersons();
        }
        /// <summary>
        /// A positive innerId is used directly and skips both lookups. Otherwise the value is tried
        /// as an address first and then as a phone number, and an id of zero or less means not
        /// found. For example, FindPerson("+123") gets 0 from the address lookup, then tries the
        /// phone lookup.
        /// </summary>
        public Person FindPerson(string value, int innerId = 0)
        {
            if (this.Staff == null)
                return null;
            int id = innerId > 0 ? innerId : this.Staff.FindPersonByAddress(value);
            if (id <= 0)
                id = this.Staff.FindPersonByPhone(value, false);
            if (id <= 0)
                return null;
            return this.Staff.FindPersonById(id);
        }
        public List<Department> GetDepartments()
        {
            if (this.Staff == null)
                return null;
            return this.Staff.GetDepartments();
        }
        /// <summary>
        /// Запустить индексирование на обработку внесенных данных
        /// </summary>
        public void UploadIndex()
        {
            // Does nothing in read-only mode, where no load service exists.
            if (this.Input != null)
                this.Input.DoUploadIndex(false);
        }
        /// <summary>
        /// Запустить индексирование примедленно
        /// </summary>
        public void UploadIndexImm()
        {
            if (this.Input != null)
                this.Input.DoUploadIndex(true);
        }
        public string GetVersion()
        {
            return UtilsHelper.GetVersion();
        }
        /// <summary>
        /// Polls IsBusy every 500 ms with no timeout, so callers block for the whole busy period of
        /// the load service. It returns at once when there is no load service. An exception from
        /// IsBusy ends the wait silently.
        /// </summary>
        void _waitForReady()
        {
            if (this.Input == null)
                return;
            try
            {
                while (this.Input.IsBusy)
                    Thread.Sleep(500);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Does not wait for the load service; in read-only mode the file is silently ignored.
        /// </summary>
        public void LoadFile(string fileName, byte[] content)
        {
            if (this.Input != null)
                this.Input.LoadFile(fileName, content);
        }
        /// <summary>
        /// Returns true once DoLoadAdUsers has returned, and false only when there is no load
        /// service.
        /// </summary>
        public bool LoadPersonsFromActiveDirectory()
        {
            this._waitForReady();

            if (this.Input != null)
            {
                this.Input.DoLoadAdUsers();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns -1 as a refusal when staff is missing or the engine is read-only; otherwise it
        /// returns whatever AddPerson returns.
        /// </summary>
        public int LoadPerson(PersonLoad person)
        {
            this._waitForReady();

            if (this.Staff == null || this.ReadOnly)
                return -1;
            return this.Staff.AddPerson(person, null);
        }
        public int LoadDepartment(DepartmentLoad dep)
        {
            this._waitForReady();

            if (this.Staff == null || this.ReadOnly)
                return -1;
            return this.Staff.AddDepartment(dep, null);
        }
        public bool LoadPost(PersonPostLoad post)
        {
            this._waitForReady();

            if (this.Staff == null || this.ReadOnly)
                return false;
            return this.Staff.AddPost(post, null);
        }
        /// <summary>
        /// Unlike the other Load* methods, this does not wait for the load service first.
        /// </summary>
        public bool LoadPersonPhoto(int personId, byte[] photo)
        {
            return this.Staff != null && !this.ReadOnly && this.Staff.AddPhoto(personId, photo);
        }
        public byte[] GetPersonPhoto(int personId, bool thumbnail)
        {
            if (this.Staff == null)
                return null;
            return this.Staff.GetPersonPhoto(personId, thumbnail);
        }
        /// <summary>
        /// Does not wait for the load service. It returns false in read-only mode, where Call is
        /// null.
        /// </summary>
        public bool LoadCall(string phoneFrom, string phoneTo, DateTime date, int dur)
        {
            if (this.Call == null)
                return false;

            CallLoad call = new CallLoad() { From = phoneFrom, To = phoneTo, Date = date, Duration = dur };
            return this.Call.LoadCall(call, null);
        }
        /// <summary>
        /// The document is converted with the configured formats. A null conversion returns false,
        /// and otherwise the result goes through LoadCommunication, which waits and checks for
        /// read-only mode.
        /// </summary>
        public bool LoadDocument(string authors, DateTime? date, string fileName, byte[] content)
        {
            CommunicationLoad com = UtilsHelper.CreateCommunicationFromDocument(authors, date, fileName, content, this.Config.Loading.Formats);
            if (com == null)
                return false;
            return this.LoadCommunication(com);
        }
        /// <summary>
        /// Attachment names and contents are passed on as parallel lists, and the result follows
        /// the same path as LoadDocument.
        /// </summary>
        public bool LoadMail(string from, string to, DateTime? date, string mailText, List<string> attachFileName, List<byte[]> attachContent)
        {
            CommunicationLoad com = UtilsHelper.CreateCommunicationFromMail(from, to, date, mailText, attachFileName, attachContent, this.Config.Loading.Formats);
            if (com == null)
                return false;
            return this.LoadCommunication(com);
        }
        public bool LoadCommunication(CommunicationLoad com)
        {
            this._waitForReady();

            if (this.Comm == null)
                return false;
            return this.Comm.LoadCommunication(com, null);
        }
        public List<Person> SearchExperts(string text)
        {
            return this.SearchExperts(text, null);
        }
        /// <summary>
        /// Empty text returns null before any waiting. Before searching, the user term list is
        /// reloaded whenever the one held by the term service differs from
        /// Config.Loading.UserTerms, so a changed config takes effect on the next search.
        /// </summary>
        public List<Person> SearchExperts(string text, SearchConfig config)
        {
            if (string.IsNullOrEmpty(text))
                return null;

            this._waitForReady();

            if (this.m_SearchExperts == null)
                return null;

            if (this.Term.UserDenomsList != this.Config.Loading.UserTerms)
                this.Term.LoadUserDenoms(this.Config.Loading.UserTerms);

            return this.m_SearchExperts.SearchExperts(text, config);
        }
        /// <summary>
        /// If no text can be extracted, SearchExperts returns null for the empty string.
        /// </summary>
        public List<Person> SearchFileExperts(string fileName, byte[] content)
        {
            string text = TextHelper.ExtractText(fileName, content,true);
            return this.SearchExperts(text);
        }
        /// <summary>
        /// The two lists are paired by index, so differing lengths return null. The text of all
        /// files is joined, and if nothing could be extracted the result is null.
        /// </summary>
        public List<Person> SearchFilesExperts(List<string> fileName, List<byte[]> content)
        {
            if (fileName == null || content == null || fileName.Count != content.Count)
                return null;

            StringBuilder sb = new StringBuilder();
            _manageFiles(sb, fileName, content);
            if (sb.Length == 0)
                return null;
            return this.SearchExperts(sb.ToString());
        }
        /// <summary>
        /// A blank-line separator is added only between non-empty texts. For example, files A, B
        /// and C where B gives no text produce "A\r\n\r\nC". contents is indexed by the positions
        /// of fileNames.
        /// </summary>
        static void _manageFiles(StringBuilder res, List<string> fileNames, List<byte[]> contents)
        {
            if (fileNames == null || contents == null)
                return;
            for (int i = 0; i < fileNames.Count; i++)
            {
                string text = TextHelper.ExtractText(fileNames[i], contents[i], true);
                if (!string.IsNullOrEmpty(text))
                {
                    if (res.Length > 0)
                        res.Append("\r\n\r\n");
                    res.Append(text);
                }
            }
        }
        /// <summary>
        /// The free text comes first and file texts follow, separated by blank lines. Null is
        /// returned when everything is empty or expert search is unavailable.
        /// </summary>
        public List<DataItem> GetTextItems(string text, List<string> fileNames, List<byte[]> fileContents, int maxCount)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(text))
                sb.Append(text);
            _manageFiles(sb, fileNames, fileContents);
            if (sb.Length == 0)
                return null;

            this._waitForReady();

            if (this.m_SearchExperts == null)
                return null;

            return this.m_SearchExperts.GetTextItems(sb.ToString(), maxCount);
        }
        /// <summary>
        /// Same guards as SearchExperts, but without the user-term reload before searching.
        /// </summary>
        public SearchExpertsResultEx SearchExpertsEx(string text, SearchConfig config)
        {
            if (string.IsNullOrEmpty(text))
                return null;

            this._waitForReady();

            if (this.m_SearchExperts == null)
                return null;

            return this.m_SearchExperts.SearchExpertsEx(text, config);
        }
        /// <summary>
        /// Returns null without a term service; otherwise it waits for the load service and
        /// forwards the parameters.
        /// </summary>
        public List<Term> GetTerms(GetItemsParameters parameters)
        {
            if (this.Term == null)
                return null;

            this._waitForReady();

            return this.Term.GetTerms(parameters);
        }
        public List<Bigram> GetBigrams(GetItemsParameters parameters)
        {
            if (this.Term == null)
                return null;

            this._waitForReady();

            return this.Term.GetBigrams(parameters);
        }

        /// <summary>
        /// Scans the contacts table from parameters.FirstId - 1 in chunks of MaxCount, or 10000
        /// when MaxCount is not positive. The table lock is held across the whole Begin/Fetch
        /// sequence, which keeps it apart from other callers that lock this table. FirstId on the
        /// caller's object is advanced past every contact examined, including filtered ones, so
        /// passing the same object again continues from there. For example, with FirstId 1 and
        /// MaxCount 50, if the 50th match has id 120, FirstId becomes 121 and the list returns at
        /// once.
        /// </summary>
        public List<Contact> GetContacts(GetContactsParameters parameters)
        {
            this._waitForReady();

            lock (this.Index.Contacts)
            {
                this.Index.Contacts.BeginFetchAllContacts(parameters.FirstId - 1);
                List<Contact> res = new List<Contact>();
                while (true)
                {
                    List<Contact> pieces = this.Index.Contacts.FetchContacts(parameters.MaxCount > 0 ? parameters.MaxCount : 10000);
                    if (pieces == null)
                        break;
                    foreach (Contact c in pieces)
                    {
                        parameters.FirstId = c.Id + 1;

                        // The date bounds are inclusive, and FromId and ToId filter only when
                        // positive.
                        if (parameters.MinDate != null && c.Date < parameters.MinDate)
                            continue;
                        if (parameters.MaxDate != null && c.Date > parameters.MaxDate)
                            continue;
                        if (parameters.FromId > 0 && c.FromId != parameters.FromId)
                            continue;
                        if (parameters.ToId > 0 && c.ToId != parameters.ToId)
                            continue;

                        res.Add(c);

                        if (parameters.MaxCount > 0 && res.Count >= parameters.MaxCount)
                            return res;
                    }
                }
                // An empty result is returned as null rather than as an empty list.
                return res.Count == 0 ? null : res;
            }
        }
        /// <summary>
        /// typ 0 returns terms and bigrams, 1 only terms and 2 only bigrams; any other value
        /// returns null. The threshold is minSigma if given, otherwise
        /// PersonSemanticSignificSigmaLevel. If nothing passes it, the lookup is repeated with 0,
        /// so a person with any data still gets items. Terms and bigrams are merged into one list,
        /// sorted, and cut to maxCount.
        /// </summary>
        public List<DataItem> GetPersonSignificItems(int personId, int typ, int maxCount, float? minSigma = null)
        {
            this._waitForReady();

            if (this.Index == null || this.Term == null)
                return null;

            SortedDictionary<int, float> terms = null;
            
            lock (this.Index.PersonsTerms)
            {
                if (typ == 0 || typ == 1)
                {
                    terms = UploadIndexService._getPersonTerms(this.Index.PersonsTerms, personId, !minSigma.HasValue ? this.Config.Loading.PersonSemanticSignificSigmaLevel : minSigma.Value);
                    if (terms == null || terms.Count == 0)
                        terms = UploadIndexService._getPersonTerms(this.Index.PersonsTerms, personId, 0);
                }
            }
            List<DataItem> res = new List<DataItem>();

            if (terms != null)
            {
                lock (this.Index.Terms)
                {
                    foreach (KeyValuePair<int, float> p in terms)
                    {
                        Term term = new Term() { Id = p.Key };
                        // Terms that LoadTerm cannot load are dropped. Identity is the term id as
                        // text.
                        if (this.Index.Terms.LoadTerm(term, true))
                        {
                            term.Coef = p.Value;
                            term.Identity = term.Id.ToString();
                            res.Add(term);
                        }
                    }
                }
            }

            SortedDictionary<int, SortedDictionary<int, float>> bigrams = null;
            lock (this.Index.PersonsBigrams)
            {
                if (typ == 0 || typ == 2)
                {
                    bigrams = UploadIndexService._getPersonBigrams(this.Index.PersonsBigrams, personId, !minSigma.HasValue ? this.Config.Loading.PersonSemanticSignificSigmaLevel : minSigma.Value);
                    if (bigrams == null || bigrams.Count == 0)
                        bigrams = UploadIndexService._getPersonBigrams(this.Index.PersonsBigrams, personId, 0);
                }
            }

            if (bigrams != null)
            {
                lock (this.Index.Bigrams)
                {

                    foreach (KeyValuePair<int, SortedDictionary<int, float>> pp in bigrams)
                    {
                        // Bigrams are keyed by the first term id; Find locates the second term
                        // within that key's records.
                        FixRecordsBuffer buf = this.Index.Bigrams.GetFixRecords(pp.Key);
                        foreach (KeyValuePair<int, float> p in pp.Value)
                        {
                            int pos = buf.Find(p.Key);
                            if (pos >= 0)
                            {
                                Bigram bigram = new Bigram() { Id1 = pp.Key, Id2 = p.Key };
                                bigram.PersonsCount = buf.GetInt(BigramsPersonsKeys.PersonsCount, pos);
                                bigram.TotalCount = buf.GetInt(BigramsPersonsKeys.TotalCount, pos);
                                bigram.Signific = buf.GetFloat(BigramsPersonsKeys.Signific, pos);
                                // An unknown term spelling is shown as "?", so a bigram with
                                // neither spelling reads "? ?". Identity is "id1 id2".
                                bigram.Spelling = string.Format("{0} {1}", this.Term.FindTermSpelling(bigram.Id1) ?? "?", this.Term.FindTermSpelling(bigram.Id2) ?? "?");
                                bigram.Coef = p.Value;
                                bigram.Identity = string.Format("{0} {1}", pp.Key, p.Key);
                                res.Add(bigram);
                            }
                        }
                    }
                }

            }

            if (res.Count == 0)
                return null;

            res.Sort();
            // For example, with maxCount 10 and 25 items, the 15 items after the first 10 in sort
            // order are removed.
            if (maxCount > 0 && res.Count > maxCount)
                res.RemoveRange(maxCount, res.Count - maxCount);
            return res;
        }
        /// <summary>
        /// Only the fetch of the buffer is locked; its records are read after the lock is released.
        /// A missing buffer returns null, but an empty one returns an empty list.
        /// </summary>
        public List<PersonsLink> GetPersonLinks(int personId)
        {
            this._waitForReady();

            if (this.Index == null)
                return null;
            FixRecordsBuffer buf = null;
            lock (this.Index.PersonsPersons)
            {
                buf = this.Index.PersonsPersons.GetFixRecords(personId);
            }
            if (buf == null)
                return null;
            List<PersonsLink> res = new List<PersonsLink>();
            for (int i = 0; i < buf.Count; i++)
            {
                PersonsLink link = new PersonsLink();
                link.Id1 = personId;
                link.Id2 = buf.GetInt(PersonsPersonsKeys.PersonId, i);
                link.Spelling2 = this.Staff.GetPersonSpelling(link.Id2);
                link.MailsCount = buf.GetInt(PersonsPersonsKeys.MailsCount, i);
                link.CallsCount = buf.GetInt(PersonsPersonsKeys.CallsCount, i);
                // The common-item count is stored as a float and truncated to int here.
                link.CommonSignificItems = (int)buf.GetFloat(PersonsPersonsKeys.TermsBigramsCount, i);
                res.Add(link);
            }
            return res;
        }
        /// <summary>
        /// Persons that cannot be found by id are skipped, so a non-empty buffer can still give an
        /// empty list. Negative ranks are clamped to 0.
        /// </summary>
        public List<Person> GetTermPersons(int termId)
        {
            this._waitForReady();
            if (this.Index == null || this.Term == null)
                return null;

            FixRecordsBuffer buf = null;
            lock (this.Index.TermsPersons)
            {
                buf = this.Index.TermsPersons.GetFixRecords(termId);
            }
            if (buf == null || buf.Count == 0)
                return null;
            List<Person> res = new List<Person>();
            for (int i = 0; i < buf.Count; i++)
            {
                int personId = buf.GetInt(TermsPersonsKeys.PersonId, i);
                Person person = this.Staff.FindPersonById(personId);
                if (person != null)
                {
                    person.Rank = buf.GetFloat(TermsPersonsKeys.Rank, i);
                    if (person.Rank < 0)
                        person.Rank = 0;
                    res.Add(person);
                }
            }
            return res;
        }
        /// <summary>
        /// Same shape as GetTermPersons, but reads the TermsEmployees table with its own record
        /// keys.
        /// </summary>
        public List<Person> GetTermTextPersons(int termId)
        {
            this._waitForReady();

            if (this.Index == null || this.Term == null)
                return null;

            FixRecordsBuffer buf = null;
            lock (this.Index.TermsEmployees)
            {
                buf = this.Index.TermsEmployees.GetFixRecords(termId);
            }
            if (buf == null || buf.Count == 0)
                return null;
            List<Person> res = new List<Person>();
            for (int i = 0; i < buf.Count; i++)
            {
                int personId = buf.GetInt(TermsEmployeesKeys.PersonId, i);
                Person person = this.Staff.FindPersonById(personId);
                if (person != null)
                {
                    person.Rank = buf.GetFloat(TermsEmployeesKeys.Rank, i);
                    if (person.Rank < 0)
                        person.Rank = 0;
                    res.Add(person);
                }
            }
            return res;
        }
        /// <summary>
        /// Related terms take the CoefNorm column, not the Coef column that GetTermsTermsInfo
        /// reports, and negatives are clamped to 0. Terms that cannot be loaded are skipped.
        /// </summary>
        public List<Term> GetTermTerms(int termId)
        {
            this._waitForReady();

            if (this.Index == null || this.Term == null)
                return null;
            FixRecordsBuffer buf = null;
            lock (this.Index.TermsTerms)
            {
                buf = this.Index.TermsTerms.GetFixRecords(termId);
            }
            if (buf == null || buf.Count == 0)
                return null;
            List<Term> res = new List<Term>();
            lock (this.Index.Terms)
            {
                for (int i = 0; i < buf.Count; i++)
                {
                    int term2Id = buf.GetInt(TermsTermsKeys.TermId, i);
                    Term term2 = new Term() { Id = term2Id };
                    if (this.Index.Terms.LoadTerm(term2, true))
                    {
                        float coef = buf.GetFloat(TermsTermsKeys.CoefNorm, i);
                        term2.Coef = coef;
                        if (term2.Coef < 0)
                            term2.Coef = 0;
                        res.Add(term2);
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// The buffer is keyed by the first term. The loop reads forward from the position Find
        /// returns and stops at the first record with another second term, so it depends on records
        /// for one second term being adjacent. For example, second terms 5, 7, 7, 9 with termId2 7
        /// give Find 1, read positions 1 and 2, and stop at 3.
        /// </summary>
        public List<Person> GetBigramPersons(int termId1, int termId2)
        {
            this._waitForReady();

            if (this.Index == null || this.Term == null)
                return null;
            FixRecordsBuffer buf = null;
            lock (this.Index.BigramsPersons)
            {
                buf = this.Index.BigramsPersons.GetFixRecords(termId1);
            }
            if (buf == null || buf.Count == 0)
                return null;
            int pos = buf.Find(termId2);
            if (pos < 0)
                return null;

            List<Person> res = new List<Person>();
            for (; pos < buf.Count; pos++)
            {
                int term2Id = buf.GetInt(BigramsPersonsKeys.TermId2, pos);
                if (term2Id != termId2)
                    break;

                int personId = buf.GetInt(BigramsPersonsKeys.PersonId, pos);
                Person person = this.Staff.FindPersonById(personId);
                if (person != null)
                {
                    person.Rank = buf.GetFloat(BigramsPersonsKeys.Rank, pos);
                    if (person.Rank < 0)
                        person.Rank = 0;
                    res.Add(person);
                }
            }
            return res;
        }
        /// <summary>
        /// Bulk export of term–person rows starting at firstTermId, fetching 1000 buffers per
        /// round. maxCount is checked only after a whole round and with &gt;, so the result can
        /// exceed it by up to a full round. A maxCount of 0 or less reads to the end of the table.
        /// </summary>
        public List<TermPersonInfo> GetTermsPersonsInfo(int firstTermId, int maxCount)
        {
            this._waitForReady();

            if (this.Index == null)
                return null;
            List<TermPersonInfo> res = new List<TermPersonInfo>();
            lock (this.Index.TermsPersons)
            {
                this.Index.TermsPersons.BeginFetchAllFixRecordsBuffer(firstTermId);
                for (; ; )
                {
                    List<FixRecordsBuffer> bufs = this.Index.TermsPersons.FetchFixRecordsBuffer(1000);
                    if (bufs == null)
                        break;
                    foreach (FixRecordsBuffer buf in bufs)
                        for (int i = 0; i < buf.Count; i++)
                        {
                            TermPersonInfo ti = new TermPersonInfo()
                            {
                                TermId = buf.BaseKey,
                                PersonId = buf.GetInt(TermsPersonsKeys.PersonId, i),
                                SendCount = buf.GetInt(TermsPersonsKeys.MailsSentCount, i),
                                ReceiveCount = buf.GetInt(TermsPersonsKeys.MailsReceiveCount, i),
                                Coef = buf.GetFloat(TermsPersonsKeys.Rank, i)
                            };
                            res.Add(ti);
                        }
                    if (maxCount > 0 && res.Count > maxCount)
                        break;
                }
            }
            return res.Count == 0 ? null : res;
        }
        /// <summary>
        /// Same paging as GetTermsPersonsInfo, but with rounds of 20 buffers. Each row also carries
        /// the bigram's second term id.
        /// </summary>
        public List<TermPersonInfo> GetBigramsPersonsInfo(int firstTermId, int maxCount)
        {
            this._waitForReady();

            if (this.Index == null)
                return null;
            List<TermPersonInfo> res = new List<TermPersonInfo>();
            lock (this.Index.BigramsPersons)
            {
                this.Index.BigramsPersons.BeginFetchAllFixRecordsBuffer(firstTermId);
                for (; ; )
                {
                    List<FixRecordsBuffer> bufs = this.Index.BigramsPersons.FetchFixRecordsBuffer(20);
                    if (bufs == null)
                        break;
                    foreach (FixRecordsBuffer buf in bufs)
                        for (int i = 0; i < buf.Count; i++)
                        {
                            TermPersonInfo ti = new TermPersonInfo()
                            {
                                TermId = buf.BaseKey,
                                Term2Id = buf.GetInt(BigramsPersonsKeys.TermId2, i),
                                PersonId = buf.GetInt(BigramsPersonsKeys.PersonId, i),
                                SendCount = buf.GetInt(BigramsPersonsKeys.MailsSentCount, i),
                                ReceiveCount = buf.GetInt(BigramsPersonsKeys.MailsReceiveCount, i),
                                Coef = buf.GetFloat(BigramsPersonsKeys.Rank, i)
                            };
                            res.Add(ti);
                        }
                    if (maxCount > 0 && res.Count > maxCount)
                        break;
                }
            }
            return res.Count == 0 ? null : res;
        }
        /// <summary>
        /// Same paging over TermsEmployees. Only the person id and rank are filled in, with no send
        /// or receive counts.
        /// </summary>
        public List<TermPersonInfo> GetTermsTextPersonsInfo(int firstTermId, int maxCount)
        {
            this._waitForReady();

            if (this.Index == null)
                return null;
            List<TermPersonInfo> res = new List<TermPersonInfo>();
            lock (this.Index.TermsEmployees)
            {
                this.Index.TermsEmployees.BeginFetchAllFixRecordsBuffer(firstTermId);
                for (; ; )
                {
                    List<FixRecordsBuffer> bufs = this.Index.TermsEmployees.FetchFixRecordsBuffer(1000);
                    if (bufs == null)
                        break;
                    foreach (FixRecordsBuffer buf in bufs)
                        for (int i = 0; i < buf.Count; i++)
                        {
                            TermPersonInfo ti = new TermPersonInfo()
                            {
                                TermId = buf.BaseKey,
                                PersonId = buf.GetInt(TermsEmployeesKeys.PersonId, i),
                                Coef = buf.GetFloat(TermsEmployeesKeys.Rank, i)
                            };
                            res.Add(ti);
                        }
                    if (maxCount > 0 && res.Count > maxCount)
                        break;
                }
            }
            return res.Count == 0 ? null : res;
        }
        /// <summary>
        /// Exports, per term, the sender–receiver pairs with their total count, using the same
        /// paging as the other exports.
        /// </summary>
        public List<TermPersonPersonInfo> GetTermsPersonsPersonsInfo(int firstTermId, int maxCount)
        {
            this._waitForReady();

            if (this.Index == null)
                return null;
            List<TermPersonPersonInfo> res = new List<TermPersonPersonInfo>();
            lock (this.Index.TermsPersonsPersons)
            {
                this.Index.TermsPersonsPersons.BeginFetchAllFixRecordsBuffer(firstTermId);
                for (; ; )
                {
                    List<FixRecordsBuffer> bufs = this.Index.TermsPersonsPersons.FetchFixRecordsBuffer(1000);
                    if (bufs == null)
                        break;
                    foreach (FixRecordsBuffer buf in bufs)
                        for (int i = 0; i < buf.Count; i++)
                        {
                            TermPersonPersonInfo ti = new TermPersonPersonInfo()
                            {
                                TermId = buf.BaseKey,
                                FromPersonId = buf.GetInt(TermsPersonsPersonsKeys.FromPersonId, i),
                                ToPersonId = buf.GetInt(TermsPersonsPersonsKeys.ToPersonId, i),
                                TotalCount = buf.GetInt(TermsPersonsPersonsKeys.TotalCount, i)
                            };
                            res.Add(ti);
                        }
                    if (maxCount > 0 && res.Count > maxCount)
                        break;
                }
            }
            return res.Count == 0 ? null : res;
        }
        /// <summary>
        /// Exports the raw Coef column for related terms, whereas GetTermTerms returns CoefNorm.
        /// Paging and the soft maxCount match the other exports.
        /// </summary>
        public List<TermTermInfo> GetTermsTermsInfo(int firstTermId, int maxCount)
        {
            this._waitForReady();

            if (this.Index == null)
                return null;
            List<TermTermInfo> res = new List<TermTermInfo>();
            lock (this.Index.TermsTerms)
            {
                this.Index.TermsTerms.BeginFetchAllFixRecordsBuffer(firstTermId);
                for (; ; )
                {
                    List<FixRecordsBuffer> bufs = this.Index.TermsTerms.FetchFixRecordsBuffer(1000);
                    if (bufs == null)
                        break;
                    foreach (FixRecordsBuffer buf in bufs)
                        for (int i = 0; i < buf.Count; i++)
                        {
                            TermTermInfo ti = new TermTermInfo()
                            {
                                Term1Id = buf.BaseKey,
                                Term2Id = buf.GetInt(TermsTermsKeys.TermId, i),
                                Coef = buf.GetFloat(TermsTermsKeys.Coef, i)
                            };
                            res.Add(ti);
                        }
                    if (maxCount > 0 && res.Count > maxCount)
                        break;
                }
            }
            return res.Count == 0 ? null : res;
        }
    }
}
