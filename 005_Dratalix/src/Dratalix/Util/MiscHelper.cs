using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Dratalix.Util
{
    /// <summary>
    /// Разные полезные функции
    /// </summary>
    public static class MiscHelper
    {
        /// <summary>
        /// Разобрать вещественное число (допускается и точка, и запятая)
        /// </summary>
        public static bool TryParseDouble(string str, out double res)
        {
            res = 0;
            if (string.IsNullOrEmpty(str)) return false;
            return double.TryParse(str.Trim().Replace(',', '.'), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out res);
        }

        /// <summary>
        /// Вывести вещественное число с точкой
        /// </summary>
        public static string OutDouble(this double val)
        {
            return val.ToString(NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Разобрать вещественное число (допускается и точка, и запятая); при неудаче res не меняется
        /// </summary>
        public static bool TryParseFloat(string str, ref float res)
        {
            double d;
            if (!TryParseDouble(str, out d)) return false;
            res = (float)d;
            return true;
        }

        /// <summary>
        /// Сжать данные (GZip)
        /// </summary>
        public static byte[] FlateGZip(byte[] data)
        {
            using (MemoryStream res = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(res, CompressionMode.Compress))
                    zip.Write(data, 0, data.Length);
                return res.ToArray();
            }
        }

        /// <summary>
        /// Распаковать данные, сжатые FlateGZip
        /// </summary>
        public static byte[] Deflate(byte[] data)
        {
            using (MemoryStream res = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
                    zip.CopyTo(res);
                return res.ToArray();
            }
        }

        /// <summary>
        /// Подготовить значение для записи в ячейку CSV с разделителем ';'
        /// </summary>
        /// <param name="txt">значение</param>
        /// <param name="singleLine">заменить переходы на новую строку пробелами</param>
        /// <returns>значение, при необходимости в кавычках; null для пустого</returns>
        public static string CorrectCsvValue(string txt, bool singleLine)
        {
            if (string.IsNullOrEmpty(txt))
                return null;
            if (singleLine)
                txt = txt.Trim().Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
            return Dratalix.Address.Internal.CsvWrapper.CorrectCsvValue(txt);
        }

        /// <summary>
        /// Подготовить строку для значения XML: спецсимволы заменяются сущностями, недопустимые в XML символы опускаются
        /// </summary>
        public static string CorrectXmlValue(this string txt)
        {
            if (txt == null) return null;
            StringBuilder res = new StringBuilder(txt.Length);
            foreach (char ch in txt)
            {
                if (ch == '&') res.Append("&amp;");
                else if (ch == '<') res.Append("&lt;");
                else if (ch == '>') res.Append("&gt;");
                else if (ch == '"') res.Append("&quot;");
                else if (ch >= 0x20 || ch == '\t' || ch == '\r' || ch == '\n') res.Append(ch);
            }
            return res.ToString();
        }

        /// <summary>
        /// Подготовить строку для значения JSON (в кавычках): экранируются кавычки, обратная косая черта и управляющие символы
        /// </summary>
        public static string CorrectJsonValue(this string txt)
        {
            if (txt == null) return null;
            StringBuilder res = new StringBuilder(txt.Length);
            foreach (char ch in txt)
            {
                if (ch == '"' || ch == '\\') res.Append('\\').Append(ch);
                else if (ch == '\r') res.Append("\\r");
                else if (ch == '\n') res.Append("\\n");
                else if (ch == '\t') res.Append("\\t");
                else if (ch < 0x20) res.AppendFormat("\\u{0:X4}", (int)ch);
                else res.Append(ch);
            }
            return res.ToString();
        }
    }
}
