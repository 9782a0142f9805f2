/*
 * Keeps in-memory lookup tables over the persons and departments stored in a local repository, and
 * merges incoming load records into them while writing changes back to the repository tables.
 * Initialize must run first: it stores the repository and config, then streams every stored
 * department and then every stored person through the reindex methods that fill the dictionaries.
 * AddDepartment, AddPerson and AddPost lock the object, match the incoming record against the
 * dictionaries, upload new or changed records, and settle links that were waiting for a parent
 * department, a department or a person to appear. Lookups also lock the object and answer from the
 * dictionaries with ids, copies or the stored objects, and Dispose runs Optimize on the tables
 * whose change flags are set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Dratalix.Ner;
using Dratalix.Ner.Core;
using Dratalix.Util;
using ITS.Repository;

namespace ITS
{
    /// <summary>
    /// Сервис для обслуживания локального индекса
    /// </summary>
    public class StaffService
    {
        /// <summary>
        /// Runs Optimize only for the tables marked as changed since Initialize or the last
        /// Dispose. A person change optimizes both the persons and departments tables. A department
        /// change optimizes the departments table, so when both flags are set that table is
        /// optimized twice. Both flags end up false, so a second call with no new changes does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.m_PersonsChanged)
            {
                this.m_Index.Persons.Optimize();
                this.m_Index.Departments.Optimize();
                this.m_PersonsChanged = false;
            }
            if (this.m_DepChanged)
            {
                this.m_Index.Departments.Optimize();
                this.m_DepChanged = false;
            }
        }
        /// <summary>
        /// Must be called before any other member, because every method reads m_Index and m_Config.
        /// Departments are loaded before persons. Only the reindex methods run during loading and
        /// they never write to the repository, so the timing message covers just reading and
        /// indexing.
        /// </summary>
        public void Initialize(LocalRepository repository,
            LoadConfig config)
        {
            var tick0 = new Stopwatch();
            tick0.Start();
            ConsoleHelper.Write("\r\nInitializing PersonService ...");

            this.m_Index = repository;
            this.m_Config = config;

            this._loadDepartments();
            this._loadPersons();

            tick0.Stop();
            // The count printed is the size of the id dictionary, which holds only persons with a
            // positive Id. Records restored with Id 0 are indexed by address and surname but are
            // not counted here.
            ConsoleHelper.Write(" {0} persons by {1} sec ", this.m_PersonsById.Count, tick0.Elapsed.TotalSeconds);
            // Leaves both change flags false, so only later Add, AddPhoto, AddPost or statistics
            // calls can make Dispose optimize tables.
            this.m_PersonsChanged = this.m_DepChanged = false;
        }
        /// <summary>
        /// Возвращает список всех подразделений (это клон)
        /// </summary>
        /// <returns></returns>
        public List<Department> GetDepartments()
        {
            // Returns independent clones of the known departments. When no department has been
            // indexed by Id, it builds a fallback list instead from the organization attribute of
            // every person. Names are de-duplicated case-insensitively through an upper-case key,
            // and the first spelling met wins. For example, persons with "Sales" and then "SALES"
            // yield one Department named "Sales". The fallback departments carry only a Name.
            lock (this)
            {
                List<Department> res = new List<Department>();
                if (this.m_DepById.Count > 0)
                {
                    foreach (DepartmentEx d in this.m_DepById.Values)
                        res.Add(d.Clone());
                }
                else
                {
                    Dictionary<string, Department> rr = new Dictionary<string, Department>();
                    foreach (PersonEx p in this.m_PersonsById.Values)
                    {
                        string dep = p.FindAttr(PersonBase.AttrOrg, false);
                        if (dep != null)
                        {
                            string key = dep.ToUpper();
                            if (!rr.ContainsKey(key))
                                rr.Add(key, new Department() { Name = dep });
                        }
                    }
                    res.AddRange(rr.Values);
                }
                return res;
            }
        }
        /// <summary>
        /// Создание структуры подразделений по таблице
        /// </summary>
        private void _loadDepartments()
        {
            // Reads the departments table in batches of 1000 through BeginFetch and Fetch. A null
            // batch breaks the loop and an empty batch returns, so either one ends the load.
            // Records that RestoreDep cannot rebuild (null result) are skipped rather than
            // indexed.
            DepartmentsTable table = this.m_Index.Departments;
            table.BeginFetch();
            for (; ; )
            {
                var recs = table.Fetch(1000);
                if (recs == null)
                    break;
                if (recs.Count == 0)
                    return;
                foreach (var p in recs)
                {
                    Department dep = DepartmentsTable.RestoreDep(p.Value, new DepartmentEx());
                    if (dep != null)
                        this._reindexDepartment(dep as DepartmentEx);
                }
            }
        }
        /// <summary>
        /// Перерегистрировать в индексах
        /// </summary>
        private void _reindexDepartment(DepartmentEx d)
        {
            // Adds the department to the id, external-identity and name dictionaries without
            // overwriting existing keys, so the first department registered under a key keeps it.
            // A department with Id 0 is not put in the id dictionary. Name keys are upper-cased,
            // so "Sales" and "sales" collide. The method only adds entries and never removes keys
            // for old identities or an old name.
            if (d.Id > 0 && !this.m_DepById.ContainsKey(d.Id))
                this.m_DepById.Add(d.Id, d);
            foreach (string ext in d.ExternIdentities)
            {
                if (!this.m_DepByExtId.ContainsKey(ext))
                    this.m_DepByExtId.Add(ext, d);
            }
            if (!string.IsNullOrEmpty(d.Name))
            {
                if (!this.m_DepByName.ContainsKey(d.Name.ToUpper()))
                    this.m_DepByName.Add(d.Name.ToUpper(), d);
            }
        }
        /// <summary>
        /// Найти подразделение по номеру
        /// </summary>
        public Department FindDepartmentById(int id)
        {
            // Returns the stored DepartmentEx instance itself, not a clone as GetDepartments
            // gives, so changes the caller makes to it are seen by the indexes.
            lock (this)
            {
                DepartmentEx dep;
                if (this.m_DepById.TryGetValue(id, out dep))
                    return dep;
                return null;
            }
        }
        /// <summary>
        /// Добавить запись о структуре
        /// </summary>
        /// <param name="dep"></param>
        /// <returns></returns>
        public int AddDepartment(Load.DepartmentLoad dep, string percent = null)
        {
            // Serialises department loading with the other public members through the object lock
            // and returns the department's Id as it stands after _addDepartmentEx.
            lock (this)
            {
                return this._addDepartmentEx(dep, percent);
            }
        }
        /// <summary>
        /// Добавление подразделения
        /// </summary>
        /// <param name="dep"></param>
        /// <returns></returns>
        private int _addDepartmentEx(Load.DepartmentLoad dep, string percent)
        {
            // The message is written both when detailed logging is on and when it is off. The
            // percent text, when given, prefixes the incoming record.
            if (this.m_Config.LogLoadProcessDetail)
                ConsoleHelper.Write("\r\n{0} -> {1} ", percent ?? "", dep.ToString());
            else
                ConsoleHelper.Write("\r\n{0} -> {1} ", percent ?? "", dep.ToString());
            // Matching order: the first external identity of the incoming record found in
            // m_DepByExtId wins. Only when none matches is the upper-cased name tried. If neither
            // matches, a new DepartmentEx is built from the load record, and otherwise the load
            // record's data is merged into the existing one.
            DepartmentEx d0 = null;
            foreach (string idn in dep.ExternIdentities)
            {
                if (this.m_DepByExtId.TryGetValue(idn, out d0))
                    break;
            }
            if (d0 == null && dep.Name != null)
                this.m_DepByName.TryGetValue(dep.Name.ToUpper(), out d0);
            if (d0 == null)
                d0 = new DepartmentEx(dep);
            else
                d0.MergeInfo(dep);
            // Parent resolution runs only while no ParentId is set. The loop does not break, so
            // when several parent identities are known, the last one matched sets ParentId. For
            // example, parent identities P1 and P2 mapping to departments with Ids 5 and 9 leave
            // ParentId 9.
            if (d0.ParentId == 0 && d0.ParentIdentities.Count > 0)
            {
                foreach (string idn in d0.ParentIdentities)
                {
                    DepartmentEx dep0;
                    if (this.m_DepByExtId.TryGetValue(idn, out dep0))
                    {
                        d0.ParentId = dep0.Id;
                        d0.IsChanged = true;
                    }
                }
                // If no parent identity is known yet, the department is queued under every one of
                // its parent identities, without duplicates, so that a later department carrying
                // one of those identities can adopt it in the loop below.
                if (d0.ParentId == 0)
                {
                    foreach (string idn in d0.ParentIdentities)
                    {
                        List<DepartmentEx> li;
                        if (!this.m_DepChildWithoutParent.TryGetValue(idn, out li))
                            this.m_DepChildWithoutParent.Add(idn, li = new List<DepartmentEx>());
                        if (!li.Contains(d0))
                            li.Add(d0);
                    }
                }
            }
            // isNew is captured before the upload so the log line can report "new" even after the
            // record has received an Id.
            bool isNew = d0.Id == 0;
            // Writes the record when it is marked changed or has no Id yet. The upload and Flush
            // run under the departments table lock. The department is reindexed afterwards so that
            // the id dictionary can take it once it has a positive Id.
            if (d0.IsChanged || d0.Id == 0)
            {
                // надо обновить в базе
                lock (this.m_Index.Departments)
                {
                    this.m_Index.Departments.UploadDepartment(d0);
                    this.m_Index.Departments.Flush();
                    d0.IsChanged = false;
                    this.m_DepChanged = true;
                }
                this._reindexDepartment(d0);
                if (this.m_Config.LogLoadProcessDetail)
                    ConsoleHelper.Write(" <- {0} (Id={1}) ", isNew ? "new" : "update", d0.Id);
                else
                    ConsoleHelper.Write(" <- {0} (Id={1}) ", isNew ? "new" : "update", d0.Id);
            }
            else
            {
                if (this.m_Config.LogLoadProcessDetail)
                    ConsoleHelper.Write(" <- {0} (Id={1}) ", "exists", d0.Id);
                else
                    ConsoleHelper.Write(" <- {0} (Id={1}) ", "exists", d0.Id);
            }

            // After this department is stored, finish links that were waiting on any of its
            // external identities. Queued child departments that still have ParentId 0 take this
            // Id and are uploaded without a Flush. Entries stay in the waiting lists, and the
            // ParentId check keeps an already attached child from being moved.
            foreach (string idn in d0.ExternIdentities)
            {
                List<DepartmentEx> li;
                if (this.m_DepChildWithoutParent.TryGetValue(idn, out li))
                {
                    foreach (DepartmentEx dee in li)
                    {
                        if (dee.ParentId == 0)
                        {
                            dee.ParentId = d0.Id;
                            lock (this.m_Index.Departments)
                            {
                                this.m_Index.Departments.UploadDepartment(dee);
                            }
                        }
                    }
                }
                // Persons indexed without a department under this identity are attached only if
                // they still have DepartmentId 0 and a positive Id. Their organization attribute
                // is replaced by this department's name before the person record is uploaded.
                List<PersonEx> ll;
                if (this.m_PersonsWithNoDeps.TryGetValue(idn, out ll))
                {
                    foreach (var pee in ll)
                    {
                        if (pee.DepartmentId == 0 && pee.Id > 0)
                        {
                            pee.DepartmentId = d0.Id;
                            pee.RemoveAttr(PersonBase.AttrOrg);
                            pee.AddAttr(PersonBase.AttrOrg, d0.Name);
                            lock (this.m_Index.Persons)
                            {
                                this.m_Index.Persons.UploadPerson(pee);
                            }
                        }
                    }
                }
            }
            // The returned Id is the value after any upload above, or the existing Id when nothing
            // needed writing.
            return d0.Id;
        }
        /// <summary>
        /// Словарь по внешним идентификаторам подразделения
        /// </summary>
        Dictionary<String, DepartmentEx> m_DepByExtId = new Dictionary<String, DepartmentEx>();
        /// <summary>
        /// Словарь по названию подразделения
        /// </summary>
        Dictionary<String, DepartmentEx> m_DepByName = new Dictionary<String, DepartmentEx>();
        /// <summary>
        /// Словарь по идентификаторам базы
        /// </summary>
        Dictionary<int, DepartmentEx> m_DepById = new Dictionary<int, DepartmentEx>();
        /// <summary>
        /// Подразделения без родителей
        /// </summary>
        Dictionary<String, List<DepartmentEx>> m_DepChildWithoutParent = new Dictionary<String, List<DepartmentEx>>();
        /// <summary>
        /// Словарь по номерам записей персон
        /// </summary>
        Dictionary<int, PersonEx> m_PersonsById = new Dictionary<int, PersonEx>();
        /// <summary>
        /// Словарь персон по адресам (Email, логин, ФИО), ключ - адрес
        /// </summary>
        SortedDictionary<String, List<PersonEx>> m_PersonsByAddr = new SortedDictionary<String, List<PersonEx>>();
        /// <summary>
        /// Словарь персон по фамилиям
        /// </summary>
        SortedDictionary<String, List<PersonEx>> m_PersonsBySurname = new SortedDictionary<String, List<PersonEx>>();
        /// <summary>
        /// Словарь персон по внешним идентификаторам
        /// </summary>
        SortedDictionary<String, PersonEx> m_PersonsByExtIds = new SortedDictionary<String, PersonEx>();
        /// <summary>
        /// Словарь персон по телефонам
        /// </summary>
        Dictionary<String, List<PersonEx>> m_PersonsByPhone = new Dictionary<String, List<PersonEx>>();
        /// <summary>
        /// Персоны без отделов
        /// </summary>
        Dictionary<string, List<PersonEx>> m_PersonsWithNoDeps = new Dictionary<string, List<PersonEx>>();
            /// <summary>
            /// Словарь с базовыми онтологиями и id
            /// </summary>
        Dictionary<int, Dratalix.Ner.ExtOntologyItem> m_PersonsOntos = new Dictionary<int, Dratalix.Ner.ExtOntologyItem>();
        /// <summary>
        /// Коллекция онтологий
        /// </summary>
        internal ExtOntology PersonsOntology = new ExtOntology();

        /// <summary>
        /// Набор всех персонов (это клон)
        /// </summary>
        /// <returns>список</returns>
        public List<Person> GetPersons()
        {
            // Builds a new Person for each indexed person via CopyTo, so callers cannot change the
            // indexed PersonEx objects through the result. Only persons with a positive Id are
            // included, since the list comes from the id dictionary.
            lock (this)
            {
                List<Person> res = new List<Person>();
                foreach (PersonEx p0 in this.m_PersonsById.Values)
                {
                    Person p = new Person();
                    p0.CopyTo(p);
                    res.Add(p);
                }
                return res;
            }
        }
        /// <summary>
        /// Количество персон
        /// </summary>
        public int PersonsCount { get { return this.m_PersonsById.Count; } }
        /// <summary>
        /// Загрузка персон из таблицы
        /// </summary>
        private void _loadPersons()
        {
            // Same batch loop as _loadDepartments: batches of 1000, ending on a null or an empty
            // batch. Records that RestorePerson cannot rebuild are skipped.
            PersonsTable table = this.m_Index.Persons;
            table.BeginFetch();
            for (; ; )
            {
                var recs = table.Fetch(1000);
                if (recs == null)
                    break;
                if (recs.Count == 0)
                    return;
                foreach (var p in recs)
                {
                    Person pers = PersonsTable.RestorePerson(p.Value, new PersonEx());
                    if (pers != null)
                        this._reindexPerson(pers as PersonEx);
                }
            }
        }
        /// <summary>
        /// Подтянуть корректный ключ для поиска
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        static String _correctHashKey(String s)
        {
            // Normalises a lookup key: null passes through, and otherwise the text is upper-cased
            // and every character that is not a letter or digit is dropped. For example, "a.b-c
            // 12" becomes "ABC12". Keys built this way match regardless of case, punctuation and
            // spacing.
            if (s == null)
                return s;
            s = s.ToUpper();
            StringBuilder tmp = new StringBuilder();
            foreach (char ch in s)
            {
                if (char.IsLetterOrDigit(ch))
                    tmp.Append(ch);
            }
            return tmp.ToString();
        }
        /// <summary>
        /// Получить хэш-ключи по Email, логину и ФИО
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        List<String> _getHashKeys(PersonBase p)
        {
            // Collects the address keys for a person in a fixed order: Lotus attributes first,
            // then email and username attributes, all normalised by _correctHashKey. Then comes
            // the Russian full name in normal form, only upper-cased so it keeps its spaces, and
            // last the normalised ToString text when it is non-empty. The list can contain
            // duplicates, and callers avoid double entries by checking list membership.
            List<String> res = new List<string>();
            foreach (PersonBase.PersonAttrs a in p.Attrs)
            {
                if (a.Name == PersonBase.AttrLotus)
                {
                    String k = _correctHashKey(a.Value);
                    if (k != null)
                        res.Add(k);
                }
            }
            foreach (PersonBase.PersonAttrs a in p.Attrs)
            {
                if (a.Name == PersonBase.AttrEmail ||
                    a.Name == PersonBase.AttrUsername)
                {
                    String k = _correctHashKey(a.Value);
                    if (k != null)
                        res.Add(k);
                }
            }
            // ФИО в в нормальной форме верхнем регистре
            String nam = p.GetRusFio(true);
            if (nam != null)
                res.Add(nam.ToUpper());
            String key0 = _correctHashKey(p.ToString());
            if (!String.IsNullOrEmpty(key0))
                res.Add(key0);
            return res;
        }
        /// <summary>
        /// Обертка
        /// </summary>
        public int FindPersonByAddress(String addr)
        {
            // Returns 0 when no single matching, non-expired person is found. Otherwise it returns
            // the person's Id.
            lock (this)
            {
                PersonEx p = this._findPersonByAddress(addr, false);
                return p == null ? 0 : p.Id;
            }
        }
        /// <summary>
        /// Найти по телефонному номеру, Email номер записи
        /// </summary>
        /// <param name="addr">телефонный номер, Email или username</param>
        /// <returns>найденный объект или null</returns>
        PersonEx _findPersonByAddress(String addr, bool addIfNotExist)
        {
            // Lookup order within a pass: normalised address key, then the exact external
            // identity, then the normalised surname. If the address key or the surname key exists,
            // the search stops there: it returns the one non-expired person or null, and the
            // remaining indexes are not tried. Only a hit by external identity is returned whether
            // or not that person is expired.
            if (addr == null)
                return null;
            addr = addr.Trim();
            if (string.IsNullOrEmpty(addr))
                return null;
            // At most two passes. After the first, CommService._correctAddress rewrites the
            // address into a canonical form. If that gives null or the same text, the loop stops;
            // otherwise the second pass repeats every lookup with the rewritten address.
            for (int org = 0; org < 2; org++)
            {
                String key = StaffService._correctHashKey(addr);
                List<PersonEx> li;
                if (this.m_PersonsByAddr.TryGetValue(key, out li))
                {
                    // Expired entries are ignored, and the key counts as a match only when exactly
                    // one live person remains. For example, a list with one expired and one live
                    // person returns the live one, and a list with two live persons returns null.
                    int cou = 0;
                    PersonEx res = null;
                    foreach (PersonEx pe in li)
                    {
                        if (!pe.IsExpired)
                        {
                            cou++;
                            res = pe;
                        }
                    }
                    if (cou != 1)
                        return null;
                    return res;
                }
                PersonEx po;
                if (this.m_PersonsByExtIds.TryGetValue(addr, out po))
                    return po;
                string abs0 = Dratalix.Ner.Core.MiscHelper.GetAbsoluteNormalValue(addr.ToUpper(), false);
                if (abs0 != null && this.m_PersonsBySurname.TryGetValue(abs0, out li))
                {
                    int cou = 0;
                    PersonEx res = null;
                    foreach (PersonEx pe in li)
                    {
                        if (!pe.IsExpired)
                        {
                            cou++;
                            res = pe;
                        }
                    }
                    if (cou != 1)
                        return null;
                    return res;
                }
                // возможно, телефон написан как нибудь не так, приведем его к единому виду
                if (org == 0)
                {
                    string org2 = CommService._correctAddress(addr);
                    if (org2 == addr || org2 == null)
                        break;
                    addr = org2;
                }
            }
            // Both branches return null, so a failed lookup gives null whatever addIfNotExist is.
            if (!addIfNotExist)
                return null;
            return null;
        }
        /// <summary>
        /// Найти сотрудника по номеру
        /// </summary>
        /// <param name="id">номеер</param>
        /// <returns></returns>
        public Person FindPersonById(int id)
        {
            // Returns a fresh Person copied from the indexed record, or null for an unknown Id, so
            // callers can change the result freely.
            lock (this)
            {
                PersonEx p;
                if (this.m_PersonsById.TryGetValue(id, out p))
                {
                    Person res = new Person();
                    p.CopyTo(res);
                    return res;
                }
                return null;
            }
        }
        /// <summary>
        /// Spelling is filled from ToString each time a person is reindexed. ToString is the
        /// fallback when Spelling is null, and an unknown Id gives null.
        /// </summary>
        public string GetPersonSpelling(int id)
        {
            lock (this)
            {
                PersonEx p;
                if (this.m_PersonsById.TryGetValue(id, out p))
                    return p.Spelling ?? p.ToString();
                return null;
            }
        }
        /// <summary>
        /// Найти по телефонному номеру, возвращает номер записи
        /// </summary>
        /// <param name="phone">телефонный номер</param>
        /// <returns>найденный объект или null</returns>
        public int FindPersonByPhone(String phone, bool ignoreExpired)
        {
            // Returns 0 when the phone does not resolve to exactly one non-expired person. The
            // phone must not be null, because it is used directly as a dictionary key.
            lock (this)
            {
                PersonEx res = this._FindPersonByPhone(phone);
                if (res == null)
                    return 0;
                if (ignoreExpired && res.IsExpired)
                    return 0;
                return res.Id;
            }
        }
        /// <summary>
        /// Tries the phone as given first. If that fails and a '*' occurs after the first
        /// character, the part after the first '*' is tried. For example, "12*3456" is looked up as
        /// "3456". This matches how _reindexPerson stores phone keys. A leading '*' or no '*' gives
        /// null.
        /// </summary>
        PersonEx _FindPersonByPhone(String phone)
        {
            List<PersonEx> li;
            if (!this.m_PersonsByPhone.TryGetValue(phone, out li))
            {
                int pres = phone.IndexOf('*');
                if (pres <= 0)
                    return null;
                if (!this.m_PersonsByPhone.TryGetValue(phone.Substring(pres + 1), out li))
                    return null;
            }
            // Same uniqueness rule as the address lookup: exactly one non-expired person,
            // otherwise null.
            int cou = 0;
            PersonEx res = null;
            foreach (PersonEx pp in li)
            {
                if (!pp.IsExpired)
                {
                    cou++;
                    res = pp;
                }
            }
            if (cou != 1)
                return null;
            return res;
        }
        /// <summary>
        /// Перерегистрировать в индексах
        /// </summary>
        private void _reindexPerson(PersonEx p)
        {
            // Registers the person in every in-memory index. List entries are not duplicated. The
            // id entry requires a positive Id, and an external identity already taken by another
            // person keeps its first owner. The method only adds, so keys from attribute values
            // the person no longer has stay until _removePerson runs.
            p.Spelling = p.ToString();

            List<String> keys = this._getHashKeys(p);
            foreach (String key in keys)
            {
                List<PersonEx> li = null;
                if (!this.m_PersonsByAddr.TryGetValue(key, out li))
                    this.m_PersonsByAddr.Add(key, li = new List<PersonEx>());
                if (!li.Contains(p))
                    li.Add(p);
            }
            if (p.Id > 0 && !this.m_PersonsById.ContainsKey(p.Id))
                this.m_PersonsById.Add(p.Id, p);
            foreach (PersonBase.PersonAttrs a in p.Attrs)
            {
                if (a.Name == PersonBase.AttrSurname)
                {
                    // The surname key is the normalised form from GetAbsoluteNormalValue, or the
                    // plain upper-cased surname when that returns null. The same derivation is
                    // used when adding, removing and matching persons.
                    string s_abs = Dratalix.Ner.Core.MiscHelper.GetAbsoluteNormalValue((a.Value.ToUpper()), false) ?? a.Value.ToUpper();
                    List <PersonEx> li =null;
                    if (!this.m_PersonsBySurname.TryGetValue(s_abs, out li))
                        this.m_PersonsBySurname.Add(s_abs, li = new List<PersonEx>());
                    if (!li.Contains(p))
                        li.Add(p);
                }
                if (a.Name == PersonBase.AttrPhone)
                {
                    // Phone keys drop everything up to and including the first '*' when it is not
                    // the first character, so "12*3456" is stored as "3456".
                    String ph = a.Value;
                    int pres = ph.IndexOf('*');
                    if (pres > 0)
                        ph = ph.Substring(pres + 1);
                    List<PersonEx> li = null;
                    if (!this.m_PersonsByPhone.TryGetValue(ph, out li))
                        this.m_PersonsByPhone.Add(ph, li = new List<PersonEx>());
                    if (!li.Contains(p))
                        li.Add(p);
                }
            }
            foreach (String idn in p.ExternIdentities)
            {
                if (!this.m_PersonsByExtIds.ContainsKey(idn))
                    this.m_PersonsByExtIds.Add(idn, p);
            }
            // A person without a department is queued under each of its department identities, so
            // that a later AddDepartment with a matching identity can attach it.
            if (p.DepartmentId == 0)
            {
                foreach (String idn in p.DepIdentities)
                {
                    List<PersonEx> li;
                    if (!this.m_PersonsWithNoDeps.TryGetValue(idn, out li))
                        this.m_PersonsWithNoDeps.Add(idn, li = new List<PersonEx>());
                    if (!li.Contains(p))
                        li.Add(p);
                }
                
            }
            // The ontology is kept only when the configured PersonsTermsDist is positive. Items
            // are keyed by person Id: the first call adds a referent and later calls refresh that
            // item. Persons for which CreateReferent returns null are left out of the ontology.
            if (this.m_Config.PersonsTermsDist > 0)
            {
                Dratalix.Ner.Person.PersonReferent pr = PersonEx.CreateReferent(p);
                if (pr != null)
                {
                    Dratalix.Ner.ExtOntologyItem oi;
                    if (!this.m_PersonsOntos.TryGetValue(p.Id, out oi))
                    {
                        oi = this.PersonsOntology.AddReferent(p.Id, pr);
                        this.m_PersonsOntos.Add(p.Id, oi);
                    }
                    else
                        this.PersonsOntology.Refresh(oi, pr);
                }
            }
        }
        /// <summary>
        /// Удалить из индексов (только в памяти, метод не для внешнего использования)
        /// </summary>
        /// <param name="p"></param>
        private void _removePerson(PersonEx p)
        {
            // Undoes _reindexPerson for the address, id, surname, phone and external-identity
            // indexes, using the keys derived from the person's current attributes. Lists emptied
            // this way remain as keys. The waiting list of persons without a department and the
            // ontology are not touched.
            List<String> keys = this._getHashKeys(p);
            foreach (String key in keys)
            {
                List<PersonEx> li = null;
                if (this.m_PersonsByAddr.TryGetValue(key, out li))
                {
                    if (li.Contains(p))
                        li.Remove(p);
                }
            }
            if (p.Id > 0 && this.m_PersonsById.ContainsKey(p.Id))
                this.m_PersonsById.Remove(p.Id);
            foreach (PersonBase.PersonAttrs a in p.Attrs)
            {
                if (a.Name == PersonBase.AttrSurname)
                {
                    String s_ = Dratalix.Ner.Core.MiscHelper.GetAbsoluteNormalValue(a.Value.ToUpper(), false) ?? a.Value.ToUpper();
                    List<PersonEx> li;
                    if (this.m_PersonsBySurname.TryGetValue(s_, out li))
                    {
                        if (li.Contains(p))
                            li.Remove(p);
                    }
                }
                if (a.Name == PersonBase.AttrPhone)
                {
                    String ph = a.Value;
                    int pre = ph.IndexOf('*');
                    if(pre > 0)
                        ph = ph.Substring(pre + 1);
                    List<PersonEx> li;
                    if (this.m_PersonsByPhone.TryGetValue(ph, out li))
                    {
                        if (li.Contains(p))
                            li.Remove(p);
                    }
                }
            }
            foreach (String idn in p.ExternIdentities)
            {
                if (this.m_PersonsByExtIds.ContainsKey(idn))
                    this.m_PersonsByExtIds.Remove(idn);
            }
            // Setting Id to 0 marks the object as removed. Any loop that skips persons with Id 0,
            // such as the candidate filter in _addPersonEx, will ignore it.
            p.Id = 0;
        }
        /// <summary>
        /// Добавить запись
        /// </summary>
        /// <param name="pers"></param>
        /// <returns></returns>
        public int AddPerson(ITS.Load.PersonLoad pers, string percent = null)
        {
            // Serialises person loading through the object lock. The result is the person's Id, -1
            // when the record is rejected, or 0 when an empty new record is ignored.
            lock (this)
            {
                return this._addPersonEx(pers, percent);
            }
        }

        private int _addPersonEx(ITS.Load.PersonLoad pers, string percent)
        {
            if (this.m_Config.LogLoadProcessDetail)
                ConsoleHelper.Write("\r\n{0} -> {1} ", percent ?? "", pers.ToString());
            else
                ConsoleHelper.Write("\r\n{0} -> {1} ", percent ?? "", pers.ToString());
            // A record carrying an "ad_user" attribute is replaced by the one
            // ADHelper.CreatePerson returns, and a null result rejects the load with -1.
            if (pers.FindAttr("ad_user", false) != null)
            {
                pers = ADHelper.CreatePerson(pers);
                if (pers == null)
                {
                    if (this.m_Config.LogLoadProcessDetail)
                        ConsoleHelper.Write(" <- no user ");
                    else
                        ConsoleHelper.Write(" <- no user ");
                    return -1;
                }
            }

            // подгоним атрибуты
            for (int i = 0; i < pers.Attrs.Count; i++)
            {
                if (pers.Attrs[i].Name == PersonBase.AttrPhone)
                {
                    List<string> pp = SemanticHelper.GetPhones(pers.Attrs[i].Value);
                    if (pp != null && pp.Count > 0)
                    {
                        pers.Attrs[i].Value = pp[0];
                        if (pp.Count > 1)
                        {
                            for (int k = 1; k < pp.Count; k++)
                            {
                                pers.AddAttr(PersonBase.AttrPhone, pp[k]);
                            }
                        }
                    }
                    else
                    {
                        pers.Attrs.RemoveAt(i); i--;
                    }
                }
                else if (pers.Attrs[i].Name == PersonBase.AttrEmail)
                {
                    List<string> ee = SemanticHelper.GetEmails(pers.Attrs[i].Value);
                    if (ee != null && ee.Count > 0)
                    {
                        pers.Attrs[i].Value = ee[0];
                        if (ee.Count > 1)
                        {
                            for (int k = 1; k < ee.Count; k++)
                            {
                                pers.AddAttr(PersonBase.AttrEmail, ee[k]);
                            }
                        }
                    }
                    else
                    {
                        pers.Attrs.RemoveAt(i); i--;
                    }
                }
                else if (pers.Attrs[i].Name == PersonBase.AttrName || pers.Attrs[i].Name == PersonBase.AttrSurname || pers.Attrs[i].Name == PersonBase.AttrSecname
                    || pers.Attrs[i].Name == PersonBase.AttrFullname)
                {
                    // Name parts are recased with the first letter upper and the rest lower, so
                    // that matching and stored values share one casing.
                    pers.Attrs[i].Value = Dratalix.Ner.Core.MiscHelper.ConvertFirstCharUpperAndOtherLower(pers.Attrs[i].Value);
                }
            }

            // поищем совпадения
            List<PersonEx> exists = new List<PersonEx>();
            // по внешним идентификаторам
            foreach (string idn in pers.ExternIdentities)
            {
                PersonEx d0;
                if (this.m_PersonsByExtIds.TryGetValue(idn, out d0))
                {
                    if (!exists.Contains(d0))
                        exists.Add(d0);
                }
            }
            // по ключам
            foreach (string key in this._getHashKeys(pers))
            {
                List<PersonEx> li;
                if (this.m_PersonsByAddr.TryGetValue(key, out li))
                {
                    foreach (PersonEx ppp in li)
                    {
                        if (!exists.Contains(ppp))
                            exists.Add(ppp);
                    }
                }
            }
            // по фамилиям
            foreach (PersonBase.PersonAttrs a in pers.Attrs)
            {
                if (a.Name == PersonBase.AttrSurname)
                {
                    string s_ = Dratalix.Ner.Core.MiscHelper.GetAbsoluteNormalValue(a.Value.ToUpper(), false) ?? a.Value.ToUpper();
                    List<PersonEx> li;
                    if (this.m_PersonsBySurname.TryGetValue(s_, out li))
                    {
                        foreach (PersonEx ppp in li)
                        {
                            if (!exists.Contains(ppp))
                                exists.Add(ppp);
                        }
                    }
                }
            }
            // проверим, а не первичная ли ключевая загрузка
            List<PersonEx> savePoints = new List<PersonEx>();
            // Candidates with Id 0 are dropped. A positive CheckEqu result marks a certain match
            // and puts it in savePoints, while the candidate stays in exists. A negative result
            // removes the candidate, and zero keeps it as a possible match.
            for (int i = 0; i < exists.Count; i++)
            {
                PersonEx ei = exists[i];
                if (ei.Id == 0)
                {
                    exists.RemoveAt(i); i--; continue;
                }
                int eq = ei.CheckEqu(pers);
                if (eq > 0)
                {
                    // слияние записей
                    savePoints.Add(ei);
                }
                else if (eq < 0)
                {
                    // разные объекты
                    exists.RemoveAt(i); i--;
                }
            }
            // No certain match but several possible ones is treated as ambiguous and logged. The
            // load is rejected with -1 unless the incoming record has a Lotus attribute. In that
            // case the flow continues with savePoints empty, so a new person is created.
            if (savePoints.Count == 0 && exists.Count > 1)
            {
                if (this.m_Config.LogLoadProcessDetail)
                {
                    ConsoleHelper.Write(" <- can't attach person, exists {0} like persons: ", exists.Count);
                    ConsoleHelper.Write("\r\n   person: {0}", pers.ToStringFull());
                    foreach (PersonEx ei in exists)
                    {
                        ConsoleHelper.Write("\r\n   exist person: {0}", ei.ToStringFull());
                    }
                }
                else
                {
                    ConsoleHelper.Write(" <- can't attach person, exists {0} like persons: ", exists.Count);
                    ConsoleHelper.Write("\r\n   person: {0}", pers.ToStringFull());
                    foreach (PersonEx ei in exists)
                    {
                        ConsoleHelper.Write("\r\n   exist person: {0}", ei.ToStringFull());
                    }
                }
                if (pers.FindAttr(PersonBase.AttrLotus, false) == null)
                    return -1;
            }
            // A single possible match with no certain one is treated as the same person.
            if (savePoints.Count == 0 && exists.Count == 1)
                savePoints.Add(exists[0]);
            // если ничего не нашли, то это новый
            PersonEx res = (savePoints.Count == 0 ? new PersonEx(pers) : savePoints[0]);
            // если это не первичная загрузка, то нужно объединить с ней все остальные
            if (res.Id > 0)
            {
                if (savePoints.Count > 1 && res.FindAttr(PersonBase.AttrLotus, false) != null)
                {
                    // объединяем с другими
                    for (int i = 1; i < savePoints.Count; i++)
                    {
                        if (savePoints[i].CheckEqu(res) < 0)
                            continue;
                        if (this.m_Config.LogLoadProcessDetail)
                            ConsoleHelper.Write(" <- Merge person Id={0} ({1}) with Id={2} ({3}) ",
                                savePoints[i].Id, savePoints[i].ToStringFull(),
                                res.Id, res.ToStringFull());
                        else
                            ConsoleHelper.Write(" <- Merge person Id={0} ({1}) with Id={2} ({3}) ",
                                savePoints[i].Id, savePoints[i].ToStringFull(),
                                res.Id, res.ToStringFull());
                        res.MergeInfo(savePoints[i]);
                        lock (this.m_Index.Persons)
                        {
                            this.m_Index.Persons.RemoveKeyData(savePoints[i].Id);
                        }
                        this._removePerson(savePoints[i]);
                    }
                }
                res.MergeInfo(pers);
            }
            else if (res.CheckEmpty())
            {
                if (this.m_Config.LogLoadProcessDetail)
                    ConsoleHelper.Write(" <- is empty, ignored ");
                else
                    ConsoleHelper.Write(" <- is empty, ignored ");
                return 0;
            }
            // Attaches a department when none is set, using the first department identity already
            // indexed. The organization attribute is replaced with that department's name.
            if (res.DepartmentId == 0 && res.DepIdentities.Count > 0)
            {
                foreach (string ii in res.DepIdentities)
                {
                    DepartmentEx d0;
                    if (this.m_DepByExtId.TryGetValue(ii, out d0))
                    {
                        res.DepartmentId = d0.Id;
                        res.IsChanged = true;
                        res.RemoveAttr(PersonBase.AttrOrg);
                        res.AddAttr(PersonBase.AttrOrg, d0.Name);
                        break;
                    }
                }
            }
            bool isNew = res.Id == 0;
            // Writes the person when it is changed or has no Id, then reindexes it so the id
            // dictionary and ontology can include it once it has a positive Id.
            if (res.IsChanged || res.Id == 0)
            {
                // надо обновить в базе
                lock (this.m_Index.Persons)
                {
                    this.m_Index.Persons.UploadPerson(res);
                    this.m_Index.Persons.Flush();  // здесь c Flush очень важно !
                    res.IsChanged = false;
                }
                this.m_PersonsChanged = true;
                this._reindexPerson(res);
                if (this.m_Config.LogLoadProcessDetail)
                    ConsoleHelper.Write(" <- {0} (Id={1}) ", isNew ? "new" : "update", res.Id);
                else
                    ConsoleHelper.Write(" <- {0} (Id={1}) ", isNew ? "new" : "update", res.Id);
            }
            else
            {
                if (this.m_Config.LogLoadProcessDetail)
                    ConsoleHelper.Write(" <- {0} (Id={1}) ", "exists", res.Id);
                else
                    ConsoleHelper.Write(" <- {0} (Id={1}) ", "exists", res.Id);
            }
            // The photo is handled after the upload, so the Bindatas records are tagged with the
            // Id the person has at this point. The photo is cleared from the load object, and the
            // person is uploaded again only if the photo changed its attributes.
            if (pers.Photo != null)
            {
                this._addPhoto(res, pers.Photo);
                pers.Photo = null;
                if (res.IsChanged)
                {
                    lock (this.m_Index.Persons)
                    {
                        this.m_Index.Persons.UploadPerson(res);
                        this.m_Index.Persons.Flush();
                        res.IsChanged = false;
                        this.m_PersonsChanged = true;
                    }
                }
            }
            // нет ли старых позиций для этого человека
            foreach (string ii in res.ExternIdentities)
            {
                List<ITS.Load.PersonPostLoad> li;
                if (this.m_PostByPerson.TryGetValue(ii, out li))
                {
                    List<ITS.Load.PersonPostLoad> li0 = new List<ITS.Load.PersonPostLoad>(li);
                    foreach (var poss in li0)
                        this._setPost(res, poss);
                    break;
                }
            }
            return res.Id;
        }
        /// <summary>
        ///  уменьишить размер фотки
        /// </summary>
        /// <param name="photo">исходный массив</param>
        /// <param name="photoJpeg">полноразмерное фото или null</param>
        /// <param name="photoNail">уменьшенная копия</param>
        /// <param name="height">высота</param>
        /// <returns>ok</returns>
        static bool _preparePhotos(byte[] photo, out byte[] photoJpeg, out byte[] photoNail, int height = 80)
        {
            // Both outputs start as null, and any exception while reading or encoding the image
            // gives false. The thumbnail keeps the aspect ratio at the given height using integer
            // division. For example, a 400 by 300 image at height 80 gets width 400*80/300 = 106.
            // The full image is re-encoded as JPEG as well.
            photoJpeg = null;
            photoNail = null;
            try
            {
                MemoryStream ms = new MemoryStream(photo);
                using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(ms))
                {
                    int width = (bmp.Width * height) / bmp.Height;
                    using (System.Drawing.Image imgEmbDst = bmp.GetThumbnailImage(width, height, null, System.IntPtr.Zero))
                    {
                        using (MemoryStream msEmb = new MemoryStream())
                        {
                            imgEmbDst.Save(msEmb, System.Drawing.Imaging.ImageFormat.Jpeg);
                            photoNail = msEmb.ToArray();
                        }
                    }
                    using (MemoryStream msEmb = new MemoryStream())
                    {
                        bmp.Save(msEmb, System.Drawing.Imaging.ImageFormat.Jpeg);
                        photoJpeg = msEmb.ToArray();
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Добавить фотку в базу
        /// </summary>
        /// <param name="p">записи, к которой применяем</param>
        /// <param name="photo">или null</param>
        private void _addPhoto(PersonEx p, byte[] photo)
        {
            // Existing photo record ids are read from the photo attributes, and a missing or
            // non-numeric value leaves 0. A null photo removes both attributes, and the person is
            // marked changed only if an id had been positive.
            int photoId = 0;
            int photoNailId = 0;
            String id_str = p.FindAttr(PersonBase.AttrPhoto, false);
            if (id_str != null)
                Int32.TryParse(id_str, out photoId);
            if ((id_str = p.FindAttr(PersonBase.AttrPhotoMin, false)) != null)
                Int32.TryParse(id_str, out photoNailId);
            if (photo == null)
            {
                p.RemoveAttr(PersonBase.AttrPhoto);
                p.RemoveAttr(PersonBase.AttrPhotoMin);
                if (photoId > 0 || photoNailId > 0)
                    p.IsChanged = true;
                return;
            }
            byte[] photoJpeg;
            byte[] photoNail;
            // An image that cannot be decoded leaves the person and the stored photos unchanged.
            if (!StaffService._preparePhotos(photo, out photoJpeg, out photoNail, 80))
            {
                if (this.m_Config.LogLoadProcessDetail)
                    ConsoleHelper.Write(", photo has bad format or corrupted ");
                else
                    ConsoleHelper.Write(", photo has bad format or corrupted ");
                return;
            }

            // When a full photo is already stored and its size equals the new JPEG length, the
            // stored data is taken to be the same image and nothing is written.
            bool isNew = photoId < 1;
            if (photoId > 0)
            {
                // ну там есть что-то, надо бы проверить на предмет соответствия
                int sz = this.m_Index.Bindatas.GetDataSize(photoId);
                if (sz == photoJpeg.Length)
                    return; // видимо, соответствует
            }
            // Both records are written under the Bindatas table lock, passing the existing ids (0
            // when there are none) along with the person Id and a "photo" or "nail" tag.
            lock (this.m_Index.Bindatas)
            {
                photoId = this.m_Index.Bindatas.AddRecord(photoId, photoJpeg, p.Id, "photo");
                photoNailId = this.m_Index.Bindatas.AddRecord(photoNailId, photoNail, p.Id, "nail");
            }
            // The person is marked changed only when AddAttr reports that it changed the
            // attribute, so re-storing under the same ids does not force an upload.
            if (photoId > 0 && p.AddAttr(PersonBase.AttrPhoto, photoId.ToString()))
                p.IsChanged = true;
            if (photoNailId > 0 && p.AddAttr(PersonBase.AttrPhotoMin, photoNailId.ToString()))
                p.IsChanged = true;
            if (this.m_Config.LogLoadProcessDetail)
                ConsoleHelper.Write(", {0} photo ({1} bytes)", isNew ? "add" : "update", photoJpeg.Length);
            else
                ConsoleHelper.Write(", {0} photo ({1} bytes)", isNew ? "add" : "update", photoJpeg.Length);
        }
        /// <summary>
        /// Добавить фотку
        /// </summary>
        /// <param name="personId"></param>
        /// <param name="photo"></param>
        /// <returns></returns>
        public bool AddPhoto(int personId, byte[] photo)
        {
            // Returns true only when the person exists and the photo changed its attributes, which
            // are then uploaded. An unknown Id, an undecodable image or an unchanged photo gives
            // false.
            lock (this)
            {
                PersonEx p;
                if (!this.m_PersonsById.TryGetValue(personId, out p))
                    return false;
                this._addPhoto(p, photo);
                if (p.IsChanged)
                {
                    lock (this.m_Index.Persons)
                    {
                        this.m_Index.Persons.UploadPerson(p);
                        p.IsChanged = false;
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Получить фотку
        /// </summary>
        /// <param name="personId">id человека</param>
        /// <param name="thumbnail">true - для маленькой копии</param>
        /// <returns></returns>
        public byte[] GetPersonPhoto(int personId, bool thumbnail)
        {
            // Works on a copy from FindPersonById, which takes the object lock. thumbnail selects
            // the small-photo attribute. A missing attribute, an unparsable id or a missing record
            // each give null.
            Person pe = this.FindPersonById(personId);
            if (pe == null)
                return null;
            String id_str = pe.FindAttr(thumbnail ? PersonBase.AttrPhotoMin : PersonBase.AttrPhoto, false);
            if (id_str == null)
                return null;
            int photoId;
            if (!Int32.TryParse(id_str, out photoId))
                return null;
            lock (this.m_Index.Bindatas)
            {
                BindatasTable.Record rec =  this.m_Index.Bindatas.GetRecord(photoId);
                if (rec == null)
                    return null;
                return rec.Data;
            }
        }
        /// <summary>
        /// Были ли изменения в персонах
        /// </summary>
        private bool m_PersonsChanged = false;
        /// <summary>
        /// Set only after a department upload in _addDepartmentEx, and read and reset by Dispose.
        /// </summary>
        private bool m_DepChanged = false;

        /// <summary>
        /// Выгрузить сведения о статистики напрямую в БД
        /// </summary>
        /// <param name="persons"></param>
        public void UploadPersonStatistics(System.Collections.Generic.ICollection<Person> persons)
        {
            // Copies the bigram, term and significant-item counters onto indexed persons with the
            // same Id, and ignores unknown Ids. Only persons whose counters differ are uploaded,
            // and one Flush at the end runs whatever the input, even for an empty collection.
            lock (this)
            {
                foreach (Person pp0 in persons)
                {
                    PersonEx p;
                    if (this.m_PersonsById.TryGetValue(pp0.Id, out p))
                    {
                        if (p.BigramsCount != pp0.BigramsCount)
                        {
                            p.BigramsCount = pp0.BigramsCount;
                            p.IsChanged = true;
                        }
                        if (p.TermsCount != pp0.TermsCount)
                        {
                            p.TermsCount = pp0.TermsCount;
                            p.IsChanged = true;
                        }
                        if (p.SignificItemsCount != pp0.SignificItemsCount)
                        {
                            p.SignificItemsCount = pp0.SignificItemsCount;
                            p.IsChanged = true;
                        }
                        if (p.IsChanged)
                        {
                            lock (this.m_Index.Persons)
                            {
                                this.m_Index.Persons.UploadPerson(p);
                                p.IsChanged = false;
                            }
                        }
                    }
                }
                lock (this.m_Index.Persons)
                {
                    this.m_Index.Persons.Flush();
                }
            }
        }
        /// <summary>
        /// Добавить сведения об должности
        /// </summary>
        /// <param name="post"></param>
        /// <returns></returns>
        public bool AddPost(Load.PersonPostLoad post, string percent = null)
        {
            // Serialises post loading through the object lock. The result is false only when the
            // post names no person identity.
            lock (this)
            {
                return this._addPost(post, percent);
            }
        }

        /// <summary>
        /// A post with no person identities is ignored. If any of its identities already belongs to
        /// an indexed person, the post is applied at once.
        /// </summary>
        private bool _addPost(Load.PersonPostLoad post, string percent)
        {
            if (this.m_Config.LogLoadProcessDetail)
                ConsoleHelper.Write("\r\n{0} -> {1} ", percent ?? "", post.ToString());
            else
                ConsoleHelper.Write("\r\n{0} -> {1} ", percent ?? "", post.ToString());
            // поиск записи о человеке
            if (post.PersonIdentities.Count == 0)
            {
                if (this.m_Config.LogLoadProcessDetail)
                    ConsoleHelper.Write(" <- ignored ");
                else
                    ConsoleHelper.Write(" <- ignored ");
                return false;
            }
            // вначале ищем, а не в базе ли уже человек
            foreach (string pidn in post.PersonIdentities)
            {
                PersonEx p;
                if (this.m_PersonsByExtIds.TryGetValue(pidn, out p))
                {
                    // вот он
                    this._setPost(p, post);
                    if (this.m_Config.LogLoadProcessDetail)
                        ConsoleHelper.Write(" <- add to person (Id={0})", p.Id);
                    else
                        ConsoleHelper.Write(" <- add to person (Id={0})", p.Id);
                    return true;
                }
            }
            // пока не встретился, заносим пока в коллекцию на будущее
            bool added = false;
            foreach (string pidn in post.PersonIdentities)
            {
                List<ITS.Load.PersonPostLoad> li;
                if (!this.m_PostByPerson.TryGetValue(pidn, out li))
                    this.m_PostByPerson.Add(pidn, li = new List<Load.PersonPostLoad>());
                bool has = false;
                foreach (var ppp in li)
                {
                    if (ppp.Name == post.Name)
                    {
                        has = true;
                        break;
                    }
                }
                if (!has)
                {
                    li.Add(post);
                    added = true;
                }
            }
            if (this.m_Config.LogLoadProcessDetail)
                ConsoleHelper.Write(added ? " <- add " : " <- exists ");
            else
                ConsoleHelper.Write(added ? " <- add " : " <- exists ");
            return true;
        }

        /// <summary>
        /// Replaces the post attribute when the name differs (string comparison by value). The
        /// department identities are taken only when the first one is new to the person: all of
        /// them are appended, and the first one naming an indexed department sets the department
        /// and organization.
        /// </summary>
        private bool _setPost(PersonEx p, ITS.Load.PersonPostLoad post)
        {
            if (post.Name != null && p.FindAttr(PersonBase.AttrPost, false) != post.Name)
            {
                p.RemoveAttr(PersonBase.AttrPost);
                p.AddAttr(PersonBase.AttrPost, post.Name);
                p.IsChanged = true;
            }
            if (post.DepartmentIdentities.Count > 0 && !p.DepIdentities.Contains(post.DepartmentIdentities[0]))
            {
                p.DepIdentities.AddRange(post.DepartmentIdentities);
                foreach (string pidn in post.DepartmentIdentities)
                {
                    DepartmentEx dep;
                    if (this.m_DepByExtId.TryGetValue(pidn, out dep))
                    {
                        if (p.DepartmentId == dep.Id)
                            break;
                        p.RemoveAttr(PersonBase.AttrOrg);
                        p.AddAttr(PersonBase.AttrOrg, dep.Name);
                        p.DepartmentId = dep.Id;
                        p.IsChanged = true;
                        break;
                    }
                }
                // A person still without a department is reindexed so that it is queued under the
                // newly added department identities and can be attached when that department
                // arrives.
                if (p.DepartmentId == 0)
                    this._reindexPerson(p);
            }
            // Only persons with a positive Id are uploaded, and the upload sets the persons change
            // flag for Dispose.
            if (p.IsChanged && p.Id > 0)
            {
                lock (this.m_Index.Persons)
                {
                    this.m_Index.Persons.UploadPerson(p);
                    p.IsChanged = false;
                    this.m_PersonsChanged = true;
                }
            }
            // The post is removed from every pending queue of its person identities, so a post
            // queued under several identities is applied only once.
            foreach (string pidn in post.PersonIdentities)
            {
                List<ITS.Load.PersonPostLoad> li;
                if (this.m_PostByPerson.TryGetValue(pidn, out li))
                {
                    if (li.Contains(post))
                        li.Remove(post);
                }
            }
            return true;
        }
        /// <summary>
        /// Коллекция позиций по персонам
        /// </summary>
        Dictionary<String, List<ITS.Load.PersonPostLoad>> m_PostByPerson = new Dictionary<string, List<ITS.Load.PersonPostLoad>>();

        /// <summary>
        /// Считанные настройки
        /// </summary>
        LoadConfig m_Config;
        /// <summary>
        /// Репозитарий локального индекса, куда будет грузиться и откуда ....
        /// </summary>
        LocalRepository m_Index;

    }
}
