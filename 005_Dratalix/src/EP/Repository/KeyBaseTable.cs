using System;
using System.Collections.Generic;
using System.IO;

namespace EP.Repository
{
    /// <summary>
    /// Таблица "целый ключ (&gt;0) - массив байт". Данные лежат в файле &lt;Name&gt;.dat как журнал
    /// записей [ключ][длина][байты]; более поздняя запись ключа заменяет раннюю, длина -1 удаляет ключ.
    /// Optimize переписывает файл, оставляя только живые записи.
    /// </summary>
    public class KeyBaseTable : BaseTable
    {
        protected struct Entry
        {
            public long Pos;
            public int Len;
        }

        protected Stream m_Data;
        protected string m_DataFileName;
        private Dictionary<int, Entry> m_Keys = new Dictionary<int, Entry>();
        private int m_MaxKey;
        private long m_LiveBytes;
        private bool m_ReadOnly;
        private int m_FetchKey;

        public KeyBaseTable(IRepository index, string name)
            : base(index, name)
        {
            this.m_DataFileName = Path.Combine(index.BaseDir ?? "", name + ".dat");
        }

        public override void Open(bool readOnly)
        {
            if (this.m_Data != null) return;
            this.m_ReadOnly = readOnly;
            this.m_DataFileName = Path.Combine(this.m_Index.BaseDir, this.Name + ".dat");
            if (!readOnly)
                this.m_Data = new FileStream(this.m_DataFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
            else if (File.Exists(this.m_DataFileName))
                this.m_Data = new FileStream(this.m_DataFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            else
                this.m_Data = new MemoryStream();
            long valid;
            this.m_Keys = _scan(this.m_Data, out this.m_MaxKey, out valid);
            // недописанный хвост (обрыв записи) отбрасываем
            if (!readOnly && valid < this.m_Data.Length)
                this.m_Data.SetLength(valid);
            this.m_LiveBytes = 0;
            foreach (Entry e in this.m_Keys.Values)
                this.m_LiveBytes += e.Len + 8;
        }

        /// <summary>
        /// Прочитать журнал: живые ключи, максимальный ключ и длину корректной части файла
        /// </summary>
        private static Dictionary<int, Entry> _scan(Stream data, out int maxKey, out long valid)
        {
            Dictionary<int, Entry> res = new Dictionary<int, Entry>();
            maxKey = 0;
            valid = 0;
            long len = data.Length;
            byte[] head = new byte[8];
            data.Position = 0;
            BufferedStream bs = new BufferedStream(data, 1 << 16);
            long pos = 0;
            while (pos + 8 <= len)
            {
                if (bs.Read(head, 0, 8) != 8) break;
                int key = BitConverter.ToInt32(head, 0);
                int cou = BitConverter.ToInt32(head, 4);
                if (cou < 0)
                    res.Remove(key);
                else
                {
                    if (pos + 8 + cou > len) break;
                    res[key] = new Entry() { Pos = pos + 8, Len = cou };
                    bs.Seek(cou, SeekOrigin.Current);
                }
                if (key > maxKey) maxKey = key;
                pos += 8 + (cou < 0 ? 0 : cou);
                valid = pos;
            }
            return res;
        }

        public override void Close()
        {
            if (this.m_Data == null) return;
            this.m_Data.Flush();
            this.m_Data.Dispose();
            this.m_Data = null;
            this.m_Keys = new Dictionary<int, Entry>();
        }

        public override void Flush()
        {
            if (this.m_Data != null) this.m_Data.Flush();
        }

        /// <summary>
        /// Длины данных живых ключей (у закрытой таблицы - по файлу)
        /// </summary>
        protected IEnumerable<int> GetDataLengths()
        {
            Dictionary<int, Entry> keys = this.m_Keys;
            if (this.m_Data == null)
            {
                keys = new Dictionary<int, Entry>();
                if (File.Exists(this.m_DataFileName))
                {
                    int max;
                    long valid;
                    using (FileStream fs = new FileStream(this.m_DataFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        keys = _scan(fs, out max, out valid);
                }
            }
            foreach (Entry e in keys.Values)
                yield return e.Len;
        }

        /// <summary>
        /// Число ключей (работает и у закрытой таблицы)
        /// </summary>
        public override long RecordsCount
        {
            get
            {
                long res = 0;
                foreach (int len in this.GetDataLengths())
                    res++;
                return res;
            }
        }

        /// <summary>
        /// Максимальный из записанных ключей
        /// </summary>
        public int GetMaxKey()
        {
            return this.m_MaxKey;
        }

        /// <summary>
        /// Данные ключа или null; при maxLength &gt; 0 читается только начало
        /// </summary>
        public byte[] ReadKeyData(int key, int maxLength = 0)
        {
            Entry e;
            if (this.m_Data == null || !this.m_Keys.TryGetValue(key, out e)) return null;
            int len = e.Len;
            if (maxLength > 0 && maxLength < len) len = maxLength;
            byte[] res = new byte[len];
            this.m_Data.Position = e.Pos;
            int pos = 0;
            while (pos < len)
            {
                int n = this.m_Data.Read(res, pos, len - pos);
                if (n <= 0) break;
                pos += n;
            }
            return res;
        }

        /// <summary>
        /// Данные существующих ключей из окна [firstKey, firstKey + maxCount) по возрастанию ключа,
        /// не более maxBytes в сумме (хотя бы один); null, если окно пусто
        /// </summary>
        public Dictionary<int, byte[]> ReadKeysData(int firstKey, int maxCount, int maxBytes = 10000000)
        {
            Dictionary<int, byte[]> res = new Dictionary<int, byte[]>();
            long total = 0;
            for (int k = firstKey; k < firstKey + maxCount && k <= this.m_MaxKey; k++)
            {
                byte[] data = this.ReadKeyData(k);
                if (data == null) continue;
                res.Add(k, data);
                total += data.Length;
                if (total >= maxBytes) break;
            }
            return res.Count == 0 ? null : res;
        }

        /// <summary>
        /// Записать (заменить) данные ключа; null удаляет ключ
        /// </summary>
        public void WriteKeyData(int key, byte[] data)
        {
            if (data == null)
            {
                this.RemoveKeyData(key);
                return;
            }
            Entry e;
            if (this.m_Keys.TryGetValue(key, out e))
                this.m_LiveBytes -= e.Len + 8;
            long pos = this.m_Data.Length;
            this.m_Data.Position = pos;
            this.m_Data.Write(BitConverter.GetBytes(key), 0, 4);
            this.m_Data.Write(BitConverter.GetBytes(data.Length), 0, 4);
            this.m_Data.Write(data, 0, data.Length);
            this.m_Keys[key] = new Entry() { Pos = pos + 8, Len = data.Length };
            this.m_LiveBytes += data.Length + 8;
            if (key > this.m_MaxKey) this.m_MaxKey = key;
        }

        /// <summary>
        /// Переписать начало данных ключа на месте
        /// </summary>
        public void UpdateStartOfData(int key, byte[] head)
        {
            Entry e;
            if (!this.m_Keys.TryGetValue(key, out e) || head.Length > e.Len) return;
            this.m_Data.Position = e.Pos;
            this.m_Data.Write(head, 0, head.Length);
        }

        /// <summary>
        /// Удалить ключ
        /// </summary>
        public void RemoveKeyData(int key)
        {
            Entry e;
            if (!this.m_Keys.TryGetValue(key, out e)) return;
            this.m_Data.Position = this.m_Data.Length;
            this.m_Data.Write(BitConverter.GetBytes(key), 0, 4);
            this.m_Data.Write(BitConverter.GetBytes(-1), 0, 4);
            this.m_Keys.Remove(key);
            this.m_LiveBytes -= e.Len + 8;
        }

        /// <summary>
        /// Начать последовательное чтение всех ключей
        /// </summary>
        public void BeginFetch()
        {
            this.m_FetchKey = 0;
        }

        /// <summary>
        /// Следующие (до maxCount) записи по возрастанию ключа; null в конце
        /// </summary>
        public Dictionary<int, byte[]> Fetch(int maxCount)
        {
            Dictionary<int, byte[]> res = new Dictionary<int, byte[]>();
            while (res.Count < maxCount && this.m_FetchKey < this.m_MaxKey)
            {
                this.m_FetchKey++;
                byte[] data = this.ReadKeyData(this.m_FetchKey);
                if (data != null) res.Add(this.m_FetchKey, data);
            }
            return res.Count == 0 ? null : res;
        }

        /// <summary>
        /// Мусор (заменённые и удалённые записи) в байтах
        /// </summary>
        protected virtual long GarbageSize
        {
            get { return this.DataGarbageSize; }
        }

        /// <summary>
        /// Мусор в файле данных, без буферов наследников
        /// </summary>
        private long DataGarbageSize
        {
            get { return this.m_Data == null ? 0 : this.m_Data.Length - this.m_LiveBytes; }
        }

        /// <summary>
        /// Нужна ли оптимизация: мусор больше percent процентов живых данных
        /// </summary>
        public bool NeedOptimize(int percent, bool withBuffers = true)
        {
            long garbage = withBuffers ? this.GarbageSize : this.DataGarbageSize;
            return garbage > 0 && garbage * 100 > (long)percent * this.m_LiveBytes;
        }

        /// <summary>
        /// Сжать файл данных, если мусора больше percent процентов; false - не нужно
        /// </summary>
        public bool Optimize(int percent = 10)
        {
            if (this.m_Data == null || this.m_ReadOnly) return false;
            this.Flush();
            long garbage = this.DataGarbageSize;
            if (garbage <= 0 || garbage * 100 < (long)percent * this.m_LiveBytes) return false;
            List<int> keys = new List<int>(this.m_Keys.Keys);
            keys.Sort();
            string tmp = this.m_DataFileName + "~";
            using (FileStream fs = new FileStream(tmp, FileMode.Create, FileAccess.Write))
            {
                foreach (int k in keys)
                {
                    byte[] data = this.ReadKeyData(k);
                    fs.Write(BitConverter.GetBytes(k), 0, 4);
                    fs.Write(BitConverter.GetBytes(data.Length), 0, 4);
                    fs.Write(data, 0, data.Length);
                }
            }
            this.m_Data.Dispose();
            this.m_Data = null;
            File.Delete(this.m_DataFileName);
            File.Move(tmp, this.m_DataFileName);
            this.Open(false);
            return true;
        }

        /// <summary>
        /// Заменить файлы таблицы файлами &lt;Name&gt;.* из другой папки и открыть снова
        /// </summary>
        /// <param name="dir">Папка с новыми файлами</param>
        /// <param name="move">true - перенести файлы, false - скопировать</param>
        public void UploadDataFromOtherDir(string dir, bool move)
        {
            bool readOnly = this.m_ReadOnly;
            this.Close();
            foreach (string f in this.GetFiles())
                File.Delete(f);
            foreach (string src in this.GetFiles(dir))
            {
                string dst = Path.Combine(this.m_Index.BaseDir, Path.GetFileName(src));
                if (move) File.Move(src, dst);
                else File.Copy(src, dst, true);
            }
            this.Open(readOnly);
        }
    }
}
