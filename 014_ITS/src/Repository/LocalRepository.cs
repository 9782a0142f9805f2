/*
 * Opens an index kept in a directory on disk, and serves its tables and its settings file.
 * Initialize creates the directory if needed and writes the version to info.xml when that file is
 * missing. Unless read-only, it takes a lock file, then builds a fixed list of tables and opens
 * each one. Flush, Close and GetInfo all walk that same list. Parameters are cached from info.xml
 * together with its last write time, and progress events fire only when the percent or the message
 * changes. PersonsPersonsTable merges person-pair statistics in memory and writes them as fixed
 * records on flush, on close, or once more than a million pairs are buffered.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using EP.Repository;
using Dratalix.Util;
using System.Xml;

namespace ITS.Repository
{
    /// <summary>
    /// Репозиторий (индекс), основанный на локальном диске
    /// </summary>
    public class LocalRepository : IRepository, IDisposable
    {
        /// <summary>
        /// Версия формата индекса
        /// </summary>
        public const int VersionNumber = 1;

        /// <summary>
        /// Только чтение ?
        /// Можно индексировать, только если true
        /// </summary>
        public bool ReadOnly;

        /// <summary>
        /// Чтобы пометить, что используется другим процесом
        /// </summary>
        private FileStream m_Lock;

        /// <summary>
        /// The public table fields stay null until Initialize assigns them, and each one is also
        /// held in m_AllTables.
        /// </summary>
        public PersonsTable Persons;

        public DepartmentsTable Departments;

        public ContactsTable Contacts;

        public BindatasTable Bindatas;

        public TermsTable Terms;

        public TermsTermsTable TermsTerms;

        public TermsPersonsTable TermsPersons;

        public PersonsTermsTable PersonsTerms;

        public TermsPersonsPersonsTable TermsPersonsPersons;

        public TermsEmployeesTable TermsEmployees;

        public BigramsTable Bigrams;

        public BigramsPersonsTable BigramsPersons;

        public PersonsBigramsTable PersonsBigrams;

        public PersonsPersonsTable PersonsPersons;




        internal Communications0Table Communications0;

        internal TermsCommunications0Table TermsCommunications0;

        /// <summary>
        /// Uses the same table type as TermsCommunications0, but under the name
        /// "bigrams_communications0".
        /// </summary>
        internal TermsCommunications0Table BigramsCommunications0;

        internal EntityPersonsCommunications0Table EntityPersonsCommunications0;

        internal Calls0Table Calls0;

        /// <summary>
        /// Lazy cache of info.xml; null means the Params getter must read the file again.
        /// </summary>
        private Dictionary<string, string> m_Params;

        /// <summary>
        /// Last write time of info.xml from the last load or save; GetParam with upload compares it
        /// against the file to decide whether to reload.
        /// </summary>
        private DateTime? m_InfDate;

        /// <summary>
        /// Last message passed to Progress, used to drop repeats.
        /// </summary>
        private string m_ProgressMsg;

        /// <summary>
        /// Insertion order is the order in which Open, Flush and Close reach the tables; GetInfo
        /// also searches this list by name.
        /// </summary>
        private List<BaseTable> m_AllTables = new List<BaseTable>();


        /// <summary>
        /// Инициализировать
        /// </summary>
        /// <param name="dirName"></param>
        public void Initialize(string dirName)
        {
            // Passing false means a writable open, so the lock file is taken.
            this.Initialize(dirName, false);
        }
        
        public virtual void Initialize(string dirName, bool readOnly)
        {
            // Stored as a full path so that ToString, the lock file and info.xml all use an
            // absolute location.
            this.BaseDir = Path.GetFullPath(dirName);

            if (!Directory.Exists(this.BaseDir))
            {
                Dratalix.Util.ConsoleHelper.Write("\r\nWARNING: Index path '{0}' not exists and created ", this.BaseDir);
                Directory.CreateDirectory(this.BaseDir);
            }

            this.ReadOnly = readOnly;

            // если индекс создается, то запишем информацию о версии
            string xml_inf_file = Path.Combine(this.BaseDir, "info.xml");
            // A missing info.xml marks a new index, so the current format version is recorded. An
            // existing index keeps whatever version it has, and CheckVersionEx checks it later.
            if (!File.Exists(xml_inf_file))
            {
                this.SetParam("version", VersionNumber.ToString());
            }

            // проверим на доступность - НЕ чтобы заблокировать,
            // а чтобы узнать, не открыт ли уже индекс 
            if (!readOnly)
            {
                // _lock returns null when this instance now holds the lock; otherwise it returns
                // the user name found in the lock file.
                string user = this._lock();
                if (user != null)
                {
                    throw new Exception(string.Format("Index '{0}' now used by user '{1}'",
                        this.BaseDir, user));
                }
            }

            // Clearing keeps a repeated Initialize, as done by Clear, from adding the tables
            // twice.
            this.m_AllTables.Clear();

            // Адреса и плучатели
            this.m_AllTables.Add(this.Departments = new DepartmentsTable(this));
            this.m_AllTables.Add(this.Persons = new PersonsTable(this));
            this.m_AllTables.Add(this.Bindatas = new BindatasTable(this));

            // термины и текст
            this.m_AllTables.Add(this.Terms = new TermsTable(this));
            this.m_AllTables.Add(this.Bigrams = new BigramsTable(this));

            this.m_AllTables.Add(this.Communications0 = new Communications0Table(this));
            this.m_AllTables.Add(this.Calls0 = new Calls0Table(this));

            this.m_AllTables.Add(this.TermsCommunications0 = new TermsCommunications0Table(this, "terms_communications0", false));
            this.m_AllTables.Add(this.BigramsCommunications0 = new TermsCommunications0Table(this, "bigrams_communications0", false));

            // доп. индексы
            this.m_AllTables.Add(this.EntityPersonsCommunications0 = new EntityPersonsCommunications0Table(this));
            this.m_AllTables.Add(this.TermsPersons = new TermsPersonsTable(this));
            this.m_AllTables.Add(this.PersonsTerms = new PersonsTermsTable(this, "persons_terms"));
            this.m_AllTables.Add(this.TermsPersonsPersons = new TermsPersonsPersonsTable(this));
            this.m_AllTables.Add(this.TermsTerms = new TermsTermsTable(this));
            this.m_AllTables.Add(this.TermsEmployees = new TermsEmployeesTable(this));
            this.m_AllTables.Add(this.BigramsPersons = new BigramsPersonsTable(this, null));
            this.m_AllTables.Add(this.PersonsBigrams = new PersonsBigramsTable(this));
            this.m_AllTables.Add(this.PersonsPersons = new PersonsPersonsTable(this, "persons_persons"));

            // контакты
            this.m_AllTables.Add(this.Contacts = new ContactsTable(this));

            // The tables are opened only after all have been built, each with the same read-only
            // flag.
            foreach (BaseTable tab in this.m_AllTables)
            {
                tab.Open(readOnly);
            }

        }


        public string BaseDir { get; set; }

        public override string ToString()
        {
            return string.Format("Index in '{0}'", this.BaseDir);
        }

        /// <summary>
        /// Эксклюзивно захватить,
        /// чтобы никто больше 
        /// </summary>
        /// <returns>Если null, то захватили, если не null,
        /// то вернули имя процесса, кто захватил</returns>
        private string _lock()
        {
            string lock_file = Path.Combine(this.BaseDir, "lock");
            try
            {
                // FileShare.Read lets others read the holder's name while this stream is open, but
                // a second read-write open fails and goes to the catch block.
                this.m_Lock = new FileStream(lock_file, FileMode.OpenOrCreate,
                    FileAccess.ReadWrite, FileShare.Read);

                // В этот файл можно записать пользователя, который захватил индекс, но
                // после этого к файлу нельзя будет доступиться, поэтому делаем это грязным
                // способом

                string user = Environment.UserName;
                // The current user name is written from the start of the file, for whoever finds
                // the index busy.
                byte[] data = Encoding.UTF8.GetBytes(user);
                this.m_Lock.Write(data, 0, data.Length);
                this.m_Lock.Flush();

                // все удачно, индекс НАШ
                return null;
            }
            catch (Exception ex)
            {
                // If the file does not exist, the failure was not caused by another holder, so the
                // exception is passed on.
                if (!File.Exists(lock_file)) throw ex;
            }

            // производим считывание кто захватил
            byte[] buf = FileHelper.LoadDataFromFile(lock_file, 0);
            // An empty file still gives a non-null result ("?"), so Initialize still reports the
            // index as busy.
            if (buf == null || buf.Length == 0) return "?";
            return Encoding.UTF8.GetString(buf);
        }

        private void _unlock()
        {
            // Only an instance that took the lock releases it; read-only instances never hold
            // m_Lock.
            if (this.m_Lock != null)
            {
                // The stream is closed before the delete, and a failed delete is ignored.
                this.m_Lock.Dispose();
                this.m_Lock = null;
                try
                {
                    // Надо удалять файл, иначе в дальнейшем не под блокировку нельзя,
                    // если кто-то открыл file-stream
                    File.Delete(Path.Combine(this.BaseDir, "lock"));
                }
                catch
                { }
            }
        }

        public void Dispose()
        {
            this.Close();
        }

        /// <summary>
        /// An exception from any table is swallowed, and it also skips the remaining tables and the
        /// unlock.
        /// </summary>
        public virtual void Close()
        {
            try
            {
                foreach (BaseTable tab in this.m_AllTables)
                {
                    tab.Close();
                }

                this._unlock();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unlike Close, exceptions from a table's Flush reach the caller.
        /// </summary>
        public virtual void Flush()
        {
            foreach (BaseTable tab in this.m_AllTables)
            {
                tab.Flush();
            }
        }

        /// <summary>
        /// Yдалить все из индекса
        /// </summary>
        public void Clear()
        {
            // Closing first releases the table files and the lock before the directory is deleted.
            // A delete error is only printed, and Initialize then recreates the directory if it is
            // gone and reopens every table.
            this.Close();
            try
            {
                Directory.Delete(this.BaseDir, true);
            }
            catch (Exception ex)
            {
                ConsoleHelper.WriteLine(ex.ToString());
            }
            this.Initialize(this.BaseDir, this.ReadOnly);
        }



        /// <summary>
        /// Проверить версию базы
        /// </summary>
        public bool CheckVersion()
        {
            // True exactly when CheckVersionEx finds no mismatch.
            return this.CheckVersionEx() == null;
        }
        public string CheckVersionEx()
        {
            int version = VersionNumber;

            string sver = this.GetParam("version");
            // A missing parameter keeps VersionNumber. An unparsable one makes TryParse set 0, so
            // "abc" becomes version 0 and is reported as a mismatch, as "2" would be.
            if (sver != null) int.TryParse(sver, out version);

            // Version of database 2 not equal required version number 1.
            if (version == VersionNumber) return null;

            string ret = string.Format("Version of database {0} not equal required version number {1}", version, VersionNumber);

            // The mismatch is printed as an error as well as returned.
            ConsoleHelper.Write("\r\nERROR: " + ret);
            return ret;
        }


        private string XmlInfoFileName
        {
            get
            {
                return Path.Combine(this.BaseDir, "info.xml");
            }
        }

        /// <summary>
        /// Внешний параметры базы
        /// </summary>
        private Dictionary<string, string> Params
        {
            get
            {
                // The file is read only once, until m_Params is reset to null.
                if (this.m_Params != null) return this.m_Params;

                this.m_Params = new Dictionary<string, string>();

                FileInfo fi = new FileInfo(this.XmlInfoFileName);
                if (fi.Exists)
                {
                    try
                    {
                        // Load XML
                        XmlDocument xml = new XmlDocument();
                        // With no resolver, loading does not fetch any external resources named in
                        // the file.
                        xml.XmlResolver = null;
                        using (FileStream fs = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read))
                        {
                            xml.Load(fs);
                        }

                        // Each child of the root element becomes one name/value pair, and for
                        // repeated names the first occurrence wins.
                        foreach (XmlNode nod in xml.DocumentElement)
                        {
                            if (!this.m_Params.ContainsKey(nod.Name))
                                this.m_Params.Add(nod.Name, nod.InnerText);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A load error is only logged. Pairs read before the error stay in the
                        // cache, and the time is still recorded.
                        ConsoleHelper.WriteLine(ex.ToString());
                    }
                    // The time is set only when the file exists, so with no info.xml every
                    // GetParam with upload drops the cache again.
                    this.m_InfDate = fi.LastWriteTime;
                }

                return this.m_Params;
            }
            
        }

        /// <summary>
        /// Получить внешний параметр базы
        /// </summary>
        /// <param name="name"></param>
        /// <param name="upload"></param>
        /// <returns></returns>
        public string GetParam(string name, bool upload = false)
        {
            // A null name gives null without touching the file.
            if (name == null) return null;

            // With upload, the cache is dropped when the file's write time differs from the one
            // last seen or none was seen, so changes made by another process are picked up.
            if (upload)
            {
                FileInfo fi = new FileInfo(this.XmlInfoFileName);
                if (!this.m_InfDate.HasValue || this.m_InfDate.Value != fi.LastWriteTime)
                {
                    // Надо перезагрузить
                    this.m_Params = null;
                }
            }

            if (this.Params.ContainsKey(name)) return this.Params[name];

            return null;
        }

        /// <summary>
        /// Записать внешний параметр базы
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetParam(string name, string value)
        {
            // Setting a value equal to the cached one returns early and does not rewrite the file.
            if (this.Params.ContainsKey(name))
            {
                if (this.Params[name] == value)
                    return;

                this.Params[name] = value;
            }
            else
            {
                this.Params.Add(name, value);
            }

            // Запишем
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = Encoding.UTF8;

            // FileMode.Create truncates the file, and the whole dictionary is written as the
            // children of <index>. A null value is written as an empty element and later reloads
            // as "".
            using (FileStream fs = new FileStream(this.XmlInfoFileName, FileMode.Create, FileAccess.Write))
            {
                using (XmlWriter xml = XmlWriter.Create(fs, settings))
                {
                    xml.WriteStartDocument();
                    xml.WriteStartElement("index");

                    foreach (KeyValuePair<string, string> kp in this.Params)
                        xml.WriteElementString(kp.Key, kp.Value ?? "");

                    xml.WriteEndElement();
                    xml.WriteEndDocument();
                }
            }

            // Recording this instance's own write time keeps a later GetParam with upload from
            // reloading what was just saved.
            this.m_InfDate = new FileInfo(this.XmlInfoFileName).LastWriteTime;
        }

        public string UniqueId
        {
            get
            {
                // The id is created once and kept in info.xml, so later reads return the same
                // value.
                string s = this.GetParam("id");
                if (s != null) return s;

                s = Guid.NewGuid().ToString();
                this.SetParam("id", s);
                return s;
            }
        }

        /// <summary>
        /// Starts at -1 so that the first non-negative percent always raises the event.
        /// </summary>
        private int m_ProgressPercent = -1;

        public event System.ComponentModel.ProgressChangedEventHandler Progress;

        public void OnProgress(long val, long max)
        {
            // A max below 1 is ignored to avoid dividing by zero. For example, 250 of 1000 gives
            // 25.0, which becomes 25; 999 of 1000 truncates to 99.
            if (max < 1) return;
            double proc = val;
            proc /= max;
            proc *= 100.0;
            this._OnProgress((int)proc, null);
        }

        public void OnProgress(string msg)
        {
            // A percent of -1 never counts as a change, so this raises the event only for a new
            // message.
            this._OnProgress(-1, msg);
        }

        private void _OnProgress(int percent, string msg)
        {
            // With no subscribers, nothing is stored either, so the repeat checks start over once
            // someone subscribes.
            if (this.Progress == null) return;

            bool call = false;

            // Проверим, изменился ли percent
            if (percent >= 0 && percent != this.m_ProgressPercent)
            {
                call = true;
                this.m_ProgressPercent = percent;
            }

            if (msg != null)
            {
                if (msg != this.m_ProgressMsg)
                {
                    call = true;
                    this.m_ProgressMsg = msg;
                }
            }

            // Вызовем
            if (call) this.Progress(this, new System.ComponentModel.ProgressChangedEventArgs(percent, msg));
        }

        public string GetInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(string.Format("Path: {0}", this.BaseDir));
            sb.Append(string.Format("\r\nVersion: {0}", this.GetParam("version") ?? "1"));

            // Sizes are summed and divided with integer division, so a total under 1,000,000 bytes
            // shows as 0Mb.
            long tot_size_em = 0;
            foreach (BaseTable tab in this.m_AllTables)
                tot_size_em += tab.Size;

            sb.Append(string.Format("\r\nSize: about {0}Mb", tot_size_em / 1000000));

            // Each name matches a table either by type name plus "table" or by table name,
            // ignoring case. "persons" finds PersonsTable by its type, "persons_terms" finds it by
            // the name given in Initialize, and names with no match are skipped.
            string[] mains = new string[] {
                "persons", "departments", "terms", "entities", "communications", "calls", "termscommunications", "entitiescommunications","bindatas" };
            string[] spec = new string[] {
                "termsterms", "termspersons", "termspersonspersons", "bigrams", "bigramspersons", "entitiespersons", "entitiesterms", "termsemployees",
                "persons_terms", "persons_bigrams", "persons_entities", "personspersons",
                "terms_days" ,"bigrams_days", "entities_days", "days"
            };

            for (int iw = 0; iw < 2; iw++)
            {
                if (iw == 0)
                {
                    sb.Append(string.Format("\r\nPrimary index statistic:"));
                }
                else
                {
                    sb.Append(string.Format("\r\n\r\nSecondary index statistic:"));
                }
                foreach (string mn in (iw == 0 ? mains : spec))
                {
                    BaseTable ft = null;
                    foreach (BaseTable tab in this.m_AllTables)
                        if (string.Compare(tab.GetType().Name, mn + "table", true) == 0 || string.Compare(tab.Name, mn, true) == 0)
                        {
                            ft = tab;
                            break;
                        }
                    if (ft != null)
                    {
                        sb.Append(string.Format("\r\n  {0}: {1} ", ft.Name, ft.RecordsCount));
                        // Under 2,000,000 bytes the size is shown in Kb, so 1,500,000 gives
                        // 1500Kb, while 2,500,000 gives 2Mb.
                        if (ft.Size < 2000000)
                        {
                            sb.Append(string.Format("({0}Kb)", ft.Size / 1000));
                        }
                        else
                        {
                            sb.Append(string.Format("({0}Mb)", ft.Size / 1000000));
                        }
                    }
                }
            }
            return sb.ToString();
        }
        

        public bool OutLog { get; set; }
    }

    /// <summary>
    /// Таблица связей персона-персона
    /// </summary>
    public class PersonsPersonsTable : FixRecordBaseTable
    {
        /// <summary>
        /// Totals for one ordered pair of persons, kept until the buffer is written.
        /// </summary>
        private struct Stat
        {
            public int Mails;
            public int Calls;
            public float Coef;
        }
        /// <summary>
        /// Keyed by the first person and then by the second; sorted dictionaries make the saved
        /// records come out in ascending order of both ids.
        /// </summary>
        private SortedDictionary<int, SortedDictionary<int, Stat>> m_Buf=new SortedDictionary<int,SortedDictionary<int,Stat>>();
        /// <summary>
        /// Number of distinct pairs in m_Buf; it drives the Size estimate and the save threshold.
        /// </summary>
        private int m_BufCount;
        /// <summary>
        /// Guards _saveBuf against re-entry while it writes; a nested call returns at once.
        /// </summary>
        private bool inSave;

        internal PersonsPersonsTable(IRepository index, string name = "persons_persons")
            : base(index, name)
        {
            // The record holds the second person as key, the mail and call counts marked MergeAdd,
            // and a float coefficient.
            this.m_FixRecordFields.Add(new FieldDefinition() { Name = "person2", IsKey = true });
            this.m_FixRecordFields.Add(new FieldDefinition() { Name = "mails", MergeAdd = true });
            this.m_FixRecordFields.Add(new FieldDefinition() { Name = "calls", MergeAdd = true });
            this.m_FixRecordFields.Add(new FieldDefinition() { Name = "coef", IsFloat = true });
        }

        public override long Size
        {
            get
            {
                // Buffered pairs are counted at 16 bytes each, so Size includes data not yet
                // written.
                return base.Size + this.m_BufCount * 16;
            }
        }

        private void _saveBuf()
        {
            if (this.inSave) return;
            this.inSave = true;

            foreach (KeyValuePair<int, SortedDictionary<int, Stat>> kp1 in this.m_Buf)
            {
                foreach (KeyValuePair<int, Stat> kp2 in kp1.Value)
                {
                    // Each pair goes to the base table as one fixed record: the first person, the
                    // second person, then mails, calls and coef, followed by three zero values.
                    base.AddFixRecord(kp1.Key, kp2.Key, kp2.Value.Mails, kp2.Value.Calls, kp2.Value.Coef, 0f, 0f, 0);
                }
            }

            // The buffer is emptied only after every pair has been handed to the base table.
            this.m_Buf.Clear();
            this.m_BufCount = 0;
            base.Flush();
            this.inSave = false;
        }

        public override void Flush()
        {
            // The buffered pairs must reach the base table before its own flush, or they would
            // stay only in memory.
            this._saveBuf();
            base.Flush();
        }

        public override void Close()
        {
            // Saving before the base close keeps pairs added since the last save from being lost.
            this._saveBuf();
            base.Close();
        }

        /// <summary>
        /// Repeated calls for the same ordered pair add the counts, and coef replaces the stored
        /// value only when positive. For example, (5,7,2,1,0.5) then (5,7,3,0,0) leaves Mails 5,
        /// Calls 1, Coef 0.5; (7,5) is a separate entry.
        /// </summary>
        public void Add(int person1Id, int person2Id, int commsCount, int callsCount, float coef)
        {
            SortedDictionary<int, Stat> dic = null;
            if (!this.m_Buf.TryGetValue(person1Id, out dic))
            {
                this.m_Buf.Add(person1Id, dic = new SortedDictionary<int, Stat>());
            }

            Stat st;
            if (!dic.TryGetValue(person2Id, out st))
            {
                dic.Add(person2Id, new Stat() { Mails = commsCount, Calls = callsCount, Coef = coef });
                this.m_BufCount++;
            }
            else
            {
                dic[person2Id] = new Stat() { Mails = commsCount + st.Mails, Calls = callsCount + st.Calls, Coef = coef > 0f ? coef : st.Coef };
            }

            // The count covers distinct pairs only, so repeated adds for known pairs never trigger
            // the save.
            if (this.m_BufCount > 1000000)
            {
                this._saveBuf();
            }
        }
    }
}
