using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EP.Repository
{
    /// <summary>
    /// Хранилище (индекс) с таблицами в одной папке
    /// </summary>
    public interface IRepository
    {
        /// <summary>
        /// Папка, где лежат файлы таблиц
        /// </summary>
        string BaseDir { get; }
    }

    /// <summary>
    /// Базовая таблица: все её файлы называются &lt;Name&gt;.* и лежат в папке хранилища
    /// </summary>
    public abstract class BaseTable
    {
        protected IRepository m_Index;

        protected BaseTable(IRepository index, string name)
        {
            this.m_Index = index;
            this.Name = name;
        }

        /// <summary>
        /// Имя таблицы (основа имён файлов)
        /// </summary>
        public string Name { get; private set; }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Открыть (повторный вызов ничего не делает)
        /// </summary>
        public virtual void Open(bool readOnly)
        {
        }

        /// <summary>
        /// Закрыть (повторный вызов ничего не делает)
        /// </summary>
        public virtual void Close()
        {
        }

        /// <summary>
        /// Сбросить буферы на диск
        /// </summary>
        public virtual void Flush()
        {
        }

        /// <summary>
        /// Все файлы таблицы
        /// </summary>
        protected string[] GetFiles(string dir = null)
        {
            dir = dir ?? this.m_Index.BaseDir;
            if (!Directory.Exists(dir)) return new string[0];
            return Directory.GetFiles(dir, this.Name + ".*");
        }

        /// <summary>
        /// Размер на диске (байт)
        /// </summary>
        public virtual long Size
        {
            get
            {
                long res = 0;
                foreach (string f in this.GetFiles())
                    res += new FileInfo(f).Length;
                return res;
            }
        }

        /// <summary>
        /// Количество записей
        /// </summary>
        public virtual long RecordsCount
        {
            get { return 0; }
        }

        /// <summary>
        /// Закрыть и удалить все файлы таблицы
        /// </summary>
        public void Clear()
        {
            this.Close();
            foreach (string f in this.GetFiles())
                File.Delete(f);
        }

        /// <summary>
        /// Строка: длина (Int16) и байты UTF-8; null пишется как длина 0
        /// </summary>
        public static void GetBytesForString(List<byte> res, string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                res.AddRange(BitConverter.GetBytes((short)0));
                return;
            }
            byte[] data = Encoding.UTF8.GetBytes(str);
            res.AddRange(BitConverter.GetBytes((short)data.Length));
            res.AddRange(data);
        }

        /// <summary>
        /// Прочитать строку, записанную GetBytesForString, и сдвинуть позицию
        /// </summary>
        public static string ToString(byte[] data, ref int pos, bool skip = false)
        {
            if (pos + 2 > data.Length) return null;
            int len = BitConverter.ToInt16(data, pos);
            pos += 2;
            if (len <= 0) return null;
            if (pos + len > data.Length) len = data.Length - pos;
            string res = skip ? null : Encoding.UTF8.GetString(data, pos, len);
            pos += len;
            return res;
        }

        /// <summary>
        /// Дата: 8 байт (DateTime.ToBinary)
        /// </summary>
        public static void GetBytesForDate(List<byte> res, DateTime date)
        {
            res.AddRange(BitConverter.GetBytes(date.ToBinary()));
        }

        /// <summary>
        /// Прочитать дату (null, если данных не хватает)
        /// </summary>
        public static DateTime? ToDate(byte[] data, ref int pos)
        {
            if (pos + 8 > data.Length) return null;
            long val = BitConverter.ToInt64(data, pos);
            pos += 8;
            try
            {
                return DateTime.FromBinary(val);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
