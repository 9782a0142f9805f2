/*
 * Stores a sequence of compressed data chunks in one file. The file starts with an 8-byte header:
 * three signature bytes, then a 4-byte chunk count at offset 4. After the header come records,
 * each a 4-byte length followed by that many compressed bytes. Add appends a record and rewrites
 * the count. Reading starts with BeginFetch, which checks the signature and sets the cursor to the
 * first record. Each FetchNext then decompresses one record, parses it as XML and turns its root
 * element into a load object through CreateObject. One FileStream serves all members, and each
 * member sets Position itself before reading or writing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Dratalix.Util;

namespace ITS.Internal
{
    /// <summary>
    /// Архив для хранения всяких потоков данных
    /// </summary>
    public class DataArchive : IDisposable
    {
        /// <summary>
        /// m_Pos is the read cursor; only BeginFetch and a fully read record in FetchNext move it.
        /// </summary>
        private FileStream m_Stream;
        private long m_Pos;
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        public DataArchive(string fileName)
        {
            this.Path = fileName;
            // Opening is tried up to five times, 500 ms apart, so a file held briefly elsewhere
            // does not fail at once; the fifth failure rethrows.
            int cmax = 5;
            for (int i = 0; i < cmax; i++)
            {
                try
                {
                    m_Stream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                }
                catch (Exception ex)
                {
                    if (i == cmax - 1)
                    {
                        throw ex;
                    }
                    System.Threading.Thread.Sleep(500);
                    continue;
                }
                break;
            }
            // Only a new, empty file gets the header: three signature bytes and five zeros. The
            // count at offset 4 therefore starts at 0, and the first record lands at offset 8.
            if (m_Stream.Length == 0)
            {
                m_Stream.WriteByte((byte)'B');
                m_Stream.WriteByte((byte)'R');
                m_Stream.WriteByte((byte)'5');
                for (int i = 0; i < 5; i++)
                    m_Stream.WriteByte(0);
            }
        }
        /// <summary>
        /// Конвертировать дату в строку
        /// </summary>
        /// <param name="dt">Дата</param>
        /// <returns>Строка</returns>
        public static string ToStringDate(DateTime dt)
        {
            // Zero-padding the year, month and day to four, two and two digits gives a fixed
            // eight-digit yyyyMMdd string.
            return string.Format("{0}{1}{2}", dt.Year.ToString("D04"), dt.Month.ToString("D02"), dt.Day.ToString("D02"));
        }

        /// <summary>
        /// Путь к файлу
        /// </summary>
        public string Path;
        /// <summary>
        /// Добавить объект
        /// </summary>
        /// <param name="obj">Объект</param>
        public void Add(ILoadObject obj)
        {
            // The object is written as XML into memory first. If it is disposable, it is disposed
            // once that text exists, and a full collection is forced only when the managed heap is
            // above about one billion bytes.
            StringBuilder sb = new StringBuilder();
            System.Xml.XmlWriterSettings setts = new System.Xml.XmlWriterSettings();
            setts.Encoding = Encoding.UTF8;
            using (System.Xml.XmlWriter xml = System.Xml.XmlWriter.Create(sb, setts))
                obj.Serialize(xml);
            if (obj is IDisposable)
            {
                (obj as IDisposable).Dispose();
                if (GC.GetTotalMemory(false) > 1000000000)
                    GC.Collect();
            }
            // Everything through the first '>' is cut away. This removes a leading XML declaration
            // when the writer puts one before the root element.
            int pos = sb.ToString().IndexOf('>');
            if (pos > 0)
                sb.Remove(0, pos + 1);
            string xml2 = sb.ToString();
            byte[] data = Encoding.UTF8.GetBytes(xml2);
            Add(data);
        }
        /// <summary>
        /// Добавить любые данные
        /// </summary>
        /// <param name="data">Данные</param>
        public void Add(byte[] data)
        {
            // The stored length prefix is the compressed size, not the input size.
            byte[] data1 = MiscHelper.FlateGZip(data);
            m_Stream.Position = m_Stream.Length;
            m_Stream.Write(BitConverter.GetBytes(data1.Length), 0, 4);
            m_Stream.Write(data1, 0, data1.Length);
            // DataCount reads the old count before Position returns to 4, where the incremented
            // value is written. For example, a fresh archive goes from 0 to 1, with its first
            // record at offset 8.
            int cou = this.DataCount + 1;
            m_Stream.Position = 4;
            m_Stream.Write(BitConverter.GetBytes(cou), 0, 4);
        }
        /// <summary>
        /// Количество фрагментов
        /// </summary>
        public int DataCount
        {
            // Leaves the stream at offset 8. Returns -1 if the read throws, for example after
            // Dispose has cleared the stream.
            get
            {
                try
                {
                    byte[] data = new byte[4];
                    m_Stream.Position = 4;
                    m_Stream.Read(data, 0, 4);
                    return BitConverter.ToInt32(data, 0);
                }
                catch (Exception)
                {
                    return -1;
                }
            }
        }
        /// <summary>
        /// Закрыть
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (m_Stream != null)
                    m_Stream.Dispose();
            }
            catch (Exception)
            {
            }
            m_Stream = null;
        }

        /// <summary>
        /// Начать извлечение объектов
        /// </summary>
        /// <returns>Успешность операции</returns>
        public bool BeginFetch()
        {
            byte[] head = new byte[4];
            m_Stream.Position = 0;
            // A file shorter than four bytes, or without the signature, is refused, and the cursor
            // is left unchanged.
            if (m_Stream.Read(head, 0, 4) != 4)
                return false;
            if (head[0] != 'B' || head[1] != 'R' || head[2] != '5')
                return false;
            m_Pos = 8;
            return true;
        }
        /// <summary>
        /// Извлечь следующий объект
        /// </summary>
        /// <param name="factory">Фабрика</param>
        /// <returns>Объект или null</returns>
        public ILoadObject FetchNext(ILoadObjectFactory factory = null)
        {
            // Returns null when fewer than four bytes remain, when the length is below 1, or when
            // the record is cut short. In those cases m_Pos does not move, so calling again gives
            // null again.
            m_Stream.Position = m_Pos;
            byte[] buf = new byte[4];
            if (m_Stream.Read(buf, 0, 4) != 4)
                return null;
            int len = BitConverter.ToInt32(buf, 0);
            if (len < 1)
                return null;
            buf = new byte[len];
            if (m_Stream.Read(buf, 0, len) != len)
                return null;
            m_Pos = m_Stream.Position;
            byte[] data = MiscHelper.Deflate(buf);
            string xml = Encoding.UTF8.GetString(data);
            if (xml == null)
                return null;
            System.Xml.XmlDocument xdoc = new System.Xml.XmlDocument();
            // Malformed XML makes LoadXml throw, and that exception reaches the caller.
            xdoc.LoadXml(xml);
            return CreateObject(xdoc.DocumentElement, factory);
        }
        /// <summary>
        /// Picks the load type from the root element's name and lets that object read the element.
        /// A "communicationtext" wrapper is unpacked to its first "communication" child. If no such
        /// child exists, the result is null and the factory is not asked. Other names go to the
        /// factory when one is given; otherwise null is returned.
        /// </summary>
        public static ILoadObject CreateObject(System.Xml.XmlNode xml, ILoadObjectFactory factory = null)
        {
            ILoadObject obj = null;
            if (xml.Name == ITS.Load.PersonLoad.XML_NAME)
                obj = new ITS.Load.PersonLoad();
            else if (xml.Name == ITS.Load.DepartmentLoad.XML_NAME)
                obj = new ITS.Load.DepartmentLoad();
            else if (xml.Name == ITS.Load.PersonPostLoad.XML_NAME)
                obj = new ITS.Load.PersonPostLoad();
            else if (xml.Name == ITS.Load.CommunicationLoad.XML_NAME)
                obj = new ITS.Load.CommunicationLoad();
            else if (xml.Name == "communicationtext")
            {
                foreach (System.Xml.XmlNode x1 in xml.ChildNodes)
                {
                    if (x1.Name == ITS.Load.CommunicationLoad.XML_NAME)
                    {
                        xml = x1;
                        obj = new ITS.Load.CommunicationLoad();
                        break;
                    }
                }
            }
            else if (xml.Name == ITS.Load.CallLoad.XML_NAME)
                obj = new ITS.Load.CallLoad();
            else if (factory != null)
                obj = factory.CreateObject(xml.Name);
            if (obj != null)
                obj.Deserialize(xml);
            return obj;
        }
    }
}
