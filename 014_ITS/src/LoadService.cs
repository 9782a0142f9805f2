/*
 * Watches an input folder on a timer and loads each settled file into the Engine, choosing the
 * loader by content and extension: a DataArchive, XML of users or objects, call records, or
 * otherwise a document. Each loaded object is routed by its runtime type to the matching Engine
 * method in _loadObject. Indexing runs through a short-lived UploadIndexService, either
 * immediately on request or on a later tick when a flag is set or its scheduled hour arrives. A
 * tick lock and a lock on the instance keep ticks and indexing runs from overlapping, and Dispose
 * waits on both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using Dratalix.Util;
using ITS.Internal;
using ITS.Load;

namespace ITS
{
    /// <summary>
    /// Загрузчик: файлы входной папки (или переданные LoadFile) загружаются по виду,
    /// индексирование (UploadIndexService) запускается по запросу
    /// </summary>
    public class LoadService : IDisposable
    {
        /// <summary>
        /// Set by Initialize, which must run before any loading method is used.
        /// </summary>
        protected Engine m_Engine;
        /// <summary>
        /// Non-null only while an indexing run is in progress; IsBusy and Dispose read it from
        /// other threads.
        /// </summary>
        private UploadIndexService m_Upload;
        private Timer m_Timer;
        /// <summary>
        /// Set by DoUploadIndex(false) or by the schedule, and consumed by the next tick.
        /// </summary>
        private bool m_NeedUpload;
        private object m_TickLock = new object();
        /// <summary>
        /// Last hour in which the scheduled step ran, so the many ticks within that hour trigger it
        /// only once; -1 means none yet.
        /// </summary>
        private int m_UploadHourDone = -1;
        private int m_AdHourDone = -1;

        /// <summary>
        /// Входная папка
        /// </summary>
        public string InputPath;

        /// <summary>
        /// Индексирование идёт или запрошено
        /// </summary>
        public bool IsUploadRegim
        {
            // True both during a run and while a deferred run is still waiting for a tick.
            get { return this.m_Upload != null || this.m_NeedUpload; }
        }

        /// <summary>
        /// Занят индексированием
        /// </summary>
        public bool IsBusy
        {
            get { return this.m_Upload != null; }
        }

        public virtual void Initialize(Engine engine, string inputPath)
        {
            this.m_Engine = engine;
            // The path is made absolute once, so every later tick lists the same folder.
            this.InputPath = Path.GetFullPath(inputPath);
            if (!Directory.Exists(this.InputPath))
                Directory.CreateDirectory(this.InputPath);
            // The first tick fires one TickPeriod after this call; TickPeriod is read only here,
            // so later changes to it do not affect this timer.
            this.m_Timer = new Timer(o => this._tick(), null, TickPeriod, TickPeriod);
        }

        /// <summary>
        /// Период проверки входной папки и расписания (мс)
        /// </summary>
        public static int TickPeriod = 2000;

        /// <summary>
        /// Входит ли текущий час в расписание (часы через ';' или ',')
        /// </summary>
        static bool _isHour(string hours, int hour)
        {
            if (string.IsNullOrEmpty(hours)) return false;
            // Splitting on separators yields empty pieces, which fail TryParse and are skipped;
            // for example, "3; 15" with hour 15 gives "3", "", "15" and matches.
            foreach (string h in hours.Split(';', ',', ' '))
            {
                int i;
                if (int.TryParse(h.Trim(), out i) && i == hour) return true;
            }
            return false;
        }

        /// <summary>
        /// Загрузить файлы входной папки (старше секунды), затем - индексирование и импорт пользователей
        /// по запросу и расписанию
        /// </summary>
        private void _tick()
        {
            // Timer callbacks can overlap while a long load or indexing run is in progress; a tick
            // that cannot take the lock returns at once instead of queuing.
            if (!Monitor.TryEnter(this.m_TickLock)) return;
            try
            {
                // Dispose sets the timer to null, so a tick that started afterwards does nothing.
                if (this.m_Timer == null) return;
                foreach (string f in Directory.GetFiles(this.InputPath))
                {
                    // Files written within the last second are left for a later tick.
                    if (File.GetLastWriteTime(f) > DateTime.Now.AddSeconds(-1)) continue;
                    this.LoadFile(f, null);
                    // The file is deleted even when LoadFile has reported an error, because
                    // LoadFile catches its own exceptions.
                    File.Delete(f);
                }
                LoadConfig cfg = this.m_Engine.Config.Loading;
                int hour = DateTime.Now.Hour;
                if (hour != this.m_AdHourDone && _isHour(cfg.UploadAdUsersHours, hour))
                {
                    this.m_AdHourDone = hour;
                    this.DoLoadAdUsers();
                }
                if (hour != this.m_UploadHourDone && _isHour(cfg.UploadIndexHours, hour))
                {
                    this.m_UploadHourDone = hour;
                    this.m_NeedUpload = true;
                }
                // The flag is cleared before the run, so a request made during indexing causes one
                // more run on a later tick.
                if (this.m_NeedUpload)
                {
                    this.m_NeedUpload = false;
                    this._uploadIndex();
                }
            }
            catch (Exception ex)
            {
                ConsoleHelper.Write("\r\nERROR: {0}", ex.Message);
            }
            finally
            {
                Monitor.Exit(this.m_TickLock);
            }
        }

        /// <summary>
        /// Индексировать загруженное: immediate - сейчас же в этом потоке, иначе при ближайшей проверке в фоне
        /// </summary>
        public void DoUploadIndex(bool immediate)
        {
            if (immediate)
                this._uploadIndex();
            else
                this.m_NeedUpload = true;
        }

        private void _uploadIndex()
        {
            // This serializes immediate runs from DoUploadIndex with runs started by the tick;
            // Dispose also waits on this lock.
            lock (this)
            {
                this.m_Upload = LogicFactory.GlobalInstance.CreateUploadIndexService();
                try
                {
                    this.m_Upload.Process(this.m_Engine);
                }
                catch (Exception ex)
                {
                    ConsoleHelper.Write("\r\nERROR: Upload index: {0}", ex.ToString());
                }
                finally
                {
                    // The field is cleared in finally, so IsBusy becomes false even when Process
                    // throws.
                    this.m_Upload.Dispose();
                    this.m_Upload = null;
                }
            }
        }

        /// <summary>
        /// Загрузить пользователей из Active Directory
        /// </summary>
        public void DoLoadAdUsers()
        {
            List<ILoadObject> users = ADHelper.LoadUsersFromAd();
            if (users == null)
                return;
            foreach (ILoadObject u in users)
                this._loadObject(u);
        }

        /// <summary>
        /// Загрузить файл: архив загружаемых объектов, XML (пользователи или объекты), CDR-файл звонков,
        /// иначе документ
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <param name="content">Содержимое (null - прочитать файл)</param>
        public void LoadFile(string fileName, byte[] content)
        {
            try
            {
                // Given content is used as is; otherwise the file is read from disk. Errors are
                // only written to the console, so callers cannot tell success from failure.
                this._loadFile(fileName, content ?? FileHelper.LoadDataFromFile(fileName, 5));
            }
            catch (Exception ex)
            {
                ConsoleHelper.Write("\r\nERROR: {0}: {1}", fileName, ex.Message);
            }
        }

        private void _loadFile(string fileName, byte[] content)
        {
            // Empty content loads nothing, not even a document.
            if (content == null || content.Length == 0)
                return;
            ConsoleHelper.Write("\r\nLoading file {0} ... ", Path.GetFileName(fileName));
            // Content starting with these three bytes is copied to a temporary file, because
            // DataArchive is opened by path, and its objects are fetched one by one.
            if (content.Length > 3 && content[0] == 'B' && content[1] == 'R' && content[2] == '5')
            {
                string tmp = Path.GetTempFileName();
                File.WriteAllBytes(tmp, content);
                using (DataArchive arch = new DataArchive(tmp))
                {
                    if (arch.BeginFetch())
                        for (ILoadObject obj = arch.FetchNext(); obj != null; obj = arch.FetchNext())
                            this._loadObject(obj);
                }
                File.Delete(tmp);
                return;
            }
            string ext = Path.GetExtension(fileName).ToLower();
            if (ext == ".xml")
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs or entities that the XML references are not
                // fetched.
                doc.XmlResolver = null;
                using (MemoryStream ms = new MemoryStream(content))
                    doc.Load(ms);
                // Users found in the XML are loaded together with the root, if the root itself
                // maps to a load object; otherwise each child element that maps to one is loaded.
                List<ILoadObject> objs = ADHelper.LoadUsersFromXml(doc.DocumentElement);
                ILoadObject obj1 = DataArchive.CreateObject(doc.DocumentElement);
                if (obj1 != null)
                    objs.Add(obj1);
                else
                    foreach (XmlNode x in doc.DocumentElement.ChildNodes)
                        if (x is XmlElement && (obj1 = DataArchive.CreateObject(x)) != null)
                            objs.Add(obj1);
                foreach (ILoadObject o in objs)
                    this._loadObject(o);
                return;
            }
            // Text files become call records only when the engine has call support and CDRHelper
            // parses at least one call; otherwise they fall through and load as a document.
            if ((ext == ".csv" || ext == ".txt" || ext == ".cdr") && this.m_Engine.Call != null)
            {
                List<CallLoad> calls = CDRHelper.Load(fileName, content, true);
                if (calls != null && calls.Count > 0)
                {
                    this.m_Engine.Call.LoadCdrFile(fileName, content);
                    return;
                }
            }
            // The file date is passed only when the name exists on disk, since content may have
            // been supplied for a name that has no file.
            this.m_Engine.LoadDocument(null, File.Exists(fileName) ? File.GetLastWriteTime(fileName) : (DateTime?)null, fileName, content);
        }

        /// <summary>
        /// Загрузить объект по его типу
        /// </summary>
        protected virtual void _loadObject(ILoadObject obj)
        {
            if (obj is PersonLoad)
            {
                // The photo is stored only when LoadPerson returns a positive id.
                int id = this.m_Engine.LoadPerson(obj as PersonLoad);
                if (id > 0 && (obj as PersonLoad).Photo != null)
                    this.m_Engine.LoadPersonPhoto(id, (obj as PersonLoad).Photo);
            }
            else if (obj is DepartmentLoad)
                this.m_Engine.LoadDepartment(obj as DepartmentLoad);
            else if (obj is PersonPostLoad)
                this.m_Engine.LoadPost(obj as PersonPostLoad);
            else if (obj is CommunicationLoad)
                this.m_Engine.LoadCommunication(obj as CommunicationLoad);
            else if (obj is CallLoad)
            {
                CallLoad c = obj as CallLoad;
                this.m_Engine.LoadCall(c.From, c.To, c.Date, c.Duration);
            }
        }

        /// <summary>
        /// Stops the timer, asks any running indexing to stop, and then blocks until a running tick
        /// and indexing run have released their locks.
        /// </summary>
        public virtual void Dispose()
        {
            if (this.m_Timer != null)
                this.m_Timer.Dispose();
            this.m_Timer = null;
            // A local copy keeps the null check and the StopProcess call on the same instance,
            // even if the indexing thread clears the field in between.
            UploadIndexService up = this.m_Upload;
            if (up != null)
                up.StopProcess();
            // The empty nested locks only wait: first for a running tick, then for an indexing run
            // started outside the tick.
            lock (this.m_TickLock)
                lock (this)
                {
                }
        }
    }
}
