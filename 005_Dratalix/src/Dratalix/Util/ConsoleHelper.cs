using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Dratalix.Util
{
    /// <summary>
    /// Вывод на консоль и в лог-файл, с памятью последних строк
    /// </summary>
    public static class ConsoleHelper
    {
        /// <summary>
        /// Папка лог-файлов
        /// </summary>
        public static string LogDirectory;
        /// <summary>
        /// Лог-файл (null - не писать)
        /// </summary>
        public static string LogFileName;
        /// <summary>
        /// Сколько дней хранить лог-файлы в LogDirectory
        /// </summary>
        public static int RemoveLogsOlderThisDays;
        /// <summary>
        /// Не выводить на консоль
        /// </summary>
        public static bool HideConsoleOutput;
        /// <summary>
        /// Не писать в лог-файл
        /// </summary>
        public static bool HideLogOutput;

        const int MaxLines = 100;
        static List<string> m_Lines = new List<string>();
        static StringBuilder m_Line = new StringBuilder();
        static object m_Lock = new object();

        /// <summary>
        /// Вывести строку (с параметрами - как string.Format)
        /// </summary>
        public static void Write(string str, params object[] args)
        {
            if (str == null) return;
            if (args != null && args.Length > 0) str = string.Format(str, args);
            lock (m_Lock)
            {
                if (!HideConsoleOutput) Console.Write(str);
                if (!HideLogOutput && !string.IsNullOrEmpty(LogFileName))
                {
                    try
                    {
                        File.AppendAllText(LogFileName, str, Encoding.UTF8);
                    }
                    catch (IOException)
                    {
                    }
                }
                foreach (char ch in str)
                {
                    if (ch == '\r') continue;
                    if (ch != '\n')
                    {
                        m_Line.Append(ch);
                        continue;
                    }
                    m_Lines.Add(m_Line.ToString());
                    m_Line.Length = 0;
                    if (m_Lines.Count > MaxLines) m_Lines.RemoveAt(0);
                }
            }
        }

        public static void WriteLine(string str, params object[] args)
        {
            Write((str ?? "") + "\r\n", args);
        }

        /// <summary>
        /// Вывести объём занятой памяти
        /// </summary>
        public static void WriteMemory(bool collect)
        {
            if (collect) GC.Collect();
            Write("\r\nMemory: {0}Mb ", GC.GetTotalMemory(false) / 1000000);
        }

        /// <summary>
        /// Последние выведенные строки
        /// </summary>
        public static List<string> GetLastLines()
        {
            lock (m_Lock)
            {
                List<string> res = new List<string>(m_Lines);
                if (m_Line.Length > 0) res.Add(m_Line.ToString());
                return res;
            }
        }

        /// <summary>
        /// Забыть последние строки; removeOld - удалить из LogDirectory лог-файлы старше RemoveLogsOlderThisDays дней
        /// </summary>
        public static void Clear(bool removeOld)
        {
            lock (m_Lock)
            {
                m_Lines.Clear();
                m_Line.Length = 0;
            }
            if (!removeOld || string.IsNullOrEmpty(LogDirectory) || !Directory.Exists(LogDirectory)) return;
            string ext = Path.GetExtension(LogFileName ?? "");
            foreach (string f in Directory.GetFiles(LogDirectory, "*" + ext))
            {
                if (File.GetLastWriteTime(f) < DateTime.Now.AddDays(-RemoveLogsOlderThisDays))
                    File.Delete(f);
            }
        }
    }
}
