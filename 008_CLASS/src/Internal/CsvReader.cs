/*
 * Reads a file of "rubric;text" records one line at a time, byte by byte, so only the current line
 * is held in memory. Open binds a file stream, Read fills the public Rubric and Text fields with
 * the next usable record and returns false at end of file, and Close or Dispose releases the
 * stream. The text encoding is detected once, from the first non-empty line, and reused for the
 * rest of the file; Close forgets it so the next Open detects it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Stat = System.IO.FileStream;
using Dratalix.Unitext;
using Dratalix.Util;

namespace CLASS.Internal
{
    /// <summary>
    /// Специальный класс для чтения csv-файла однопроходовым алгоритмом по-строчно с минимальными ресурсами памяти
    /// </summary>
    public class CsvReader : IDisposable
    {
        /// <summary>
        /// Null until Open is called, and Read assumes it has been set.
        /// </summary>
        Stat m_Stream;
        EncodingWrapper m_Encode;

        /// <summary>
        /// Рубрика считанной строки
        /// </summary>
        public string Rubric;
        /// <summary>
        /// Текст строки
        /// </summary>
        public string Text;

        /// <summary>
        /// Создаёт CSV-объект и ассоциирует с указанным csv-файлом
        /// </summary>
        /// <param name="fileName"></param>
        public CsvReader(string fileName = null)
        {
            if (fileName != null)
                Open(fileName);
        }

        /// <summary>
        /// Ассоциировать с csv-файлом
        /// </summary>
        /// <param name="fileName"></param>
        public void Open(string fileName)
        {
            // Any file already open is closed first, which also clears the detected encoding.
            Close();
            m_Stream = new Stat(fileName, FileMode.Open, FileAccess.Read);
        }
        /// <summary>
        /// Закрыть
        /// </summary>
        public void Close()
        {
            try
            {
                if (m_Stream != null)
                    m_Stream.Dispose();
                m_Stream = null;
                m_Encode = null;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Текущая позиция в файле в байтах
        /// </summary>
        public long Position
        {
            get { return m_Stream==null ? 0 : m_Stream.Position; }
            set
            {
                if (m_Stream != null)
                    m_Stream.Position = value;
            }
        }

        /// <summary>
        /// Вернуть процент обработки файла (от 0 до 100)
        /// </summary>
        public int Percent 
        {
            get
            {
                if (m_Stream == null || m_Stream.Length == 0)
                    return 0;
                // For files over 100000 bytes the length is divided by 100 first; otherwise
                // Position is multiplied by 100. With Length 250000 and Position 125000 this gives
                // 125000 / 2500 = 50, and with Length 1000 and Position 250 it gives 25000 / 1000
                // = 25.
                return m_Stream.Length > 100000 ? (int)(m_Stream.Position / (m_Stream.Length / 100)) : (int)((m_Stream.Position * 100) / m_Stream.Length);
            }
        }

        /// <summary>
        /// Считать следующую запись. Возвращает false, если достигнут конец файла.
        /// </summary>
        /// <returns></returns>
        public bool Read()
        {
            List<Byte> res = new List<Byte>();
            int b;
            while (true)
            {
                b=m_Stream.ReadByte();
                // CR and LF each end a line, so a CRLF pair produces an empty line that is skipped
                // below.
                if (b == '\r' || b == '\n' || b<0)
                {
                    // the last line may have no line break after it
                    if (res.Count == 0)
                    {
                        if (b < 0)
                            return false;
                        continue;
                    }
                    byte[] bytes = res.ToArray();
                    if (m_Encode == null)
                    {
                        int len=0;
                        // CheckEncoding reports a prefix length, and those leading bytes are
                        // dropped before decoding. If no encoding is found, the line is discarded
                        // and detection is tried again on the next line.
                        m_Encode = TextHelper.CheckEncoding(bytes, ref len);
                        if (m_Encode != null && len > 0)
                        {
                            res.RemoveRange(0, len);
                            bytes = res.ToArray();
                        }
                    }
                    res.Clear();
                    if (m_Encode == null)
                        continue;
                    string line = m_Encode.Decode(bytes, 0, -1);
                    b = line.IndexOf(';');
                    // The record splits at the first semicolon. It is skipped when there is no
                    // semicolon, when the semicolon is the first character, or when fewer than two
                    // characters follow it: "a;bc" passes, while "a;b" and ";abc" are skipped.
                    if (b < 1 || b >= line.Length - 2)
                        continue;
                    Rubric = line.Substring(0, b).Trim();
                    if (Rubric.Length == 0)
                        continue;
                    // Surrounding quotes are removed from the rubric only when it is longer than
                    // two characters.
                    if (Rubric[0] == '"' && Rubric[Rubric.Length - 1] == '"' && Rubric.Length > 2)
                        Rubric = Rubric.Substring(1, Rubric.Length - 2).Trim();
                    Text = line.Substring(b + 1).Trim();
                    if (Text.Length > 0 && Text[0] == '"' && Text[Text.Length - 1] == '"')
                        Text = Text.Substring(1, Text.Length - 2).Trim();
                    // Records whose rubric or text is empty after trimming and unquoting are
                    // skipped, and reading continues with the next line.
                    if (!string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(Rubric))
                        return true;
                    continue;
                }
                res.Add((byte)b);
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
