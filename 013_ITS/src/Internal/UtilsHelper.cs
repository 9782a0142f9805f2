using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Reflection;
using System.Text;
using Dratalix.Util;
using ITS.Load;

namespace ITS.Internal
{
    /// <summary>
    /// Вспомогательные функции
    /// </summary>
    public static class UtilsHelper
    {
        const string DateFormat = "yyyy-MM-ddTHH:mm:ss";

        /// <summary>
        /// Версия
        /// </summary>
        public static string GetVersion()
        {
            return typeof(UtilsHelper).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Дата в формате XML загружаемых объектов
        /// </summary>
        public static string DateToString(DateTime dt)
        {
            return dt.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Разобрать дату (формат DateToString или иной понятный)
        /// </summary>
        public static DateTime? StringToDate(string str)
        {
            if (string.IsNullOrEmpty(str)) return null;
            DateTime dt;
            if (DateTime.TryParseExact(str.Trim(), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)
                || DateTime.TryParse(str.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                return dt;
            return null;
        }

        /// <summary>
        /// Адрес Lotus вида "Имя Фамилия/Отдел/Организация": есть '/', нет '@'
        /// </summary>
        public static bool IsLotusAddress(string addr)
        {
            if (string.IsNullOrEmpty(addr) || addr.IndexOf('@') >= 0) return false;
            int i = addr.IndexOf('/');
            return i > 0 && i < addr.Length - 1;
        }

        /// <summary>
        /// Коммуникация из документа (текст извлекается из файла)
        /// </summary>
        /// <returns>null, если формат не загружается или текста нет</returns>
        public static CommunicationLoad CreateCommunicationFromDocument(string authors, DateTime? date, string fileName, byte[] content, LoadFormatsConfig formats)
        {
            string text = _extractText(fileName, content, formats);
            if (string.IsNullOrEmpty(text)) return null;
            CommunicationLoad res = new CommunicationLoad() { From = authors, Date = date };
            res.AddAttr("file", fileName);
            res.Texts.Add(text);
            return res;
        }

        /// <summary>
        /// Коммуникация из письма: текст письма и тексты вложений
        /// </summary>
        public static CommunicationLoad CreateCommunicationFromMail(string from, string to, DateTime? date, string text, List<string> names, List<byte[]> contents, LoadFormatsConfig formats)
        {
            CommunicationLoad res = new CommunicationLoad() { From = from, To = to, Date = date };
            if (!string.IsNullOrEmpty(text)) res.Texts.Add(text);
            for (int i = 0; names != null && contents != null && i < names.Count && i < contents.Count; i++)
            {
                string txt = _extractText(names[i], contents[i], formats);
                if (string.IsNullOrEmpty(txt)) continue;
                res.AddAttr("attach", names[i]);
                res.Texts.Add(txt);
            }
            if (res.Texts.Count == 0 && string.IsNullOrEmpty(from)) return null;
            return res;
        }

        static string _extractText(string fileName, byte[] content, LoadFormatsConfig formats)
        {
            if (formats != null && !formats.CanLoad(fileName, content)) return null;
            try
            {
                return TextHelper.ExtractText(fileName, content, true);
            }
            catch (Exception ex)
            {
                ConsoleHelper.Write("\r\nERROR: {0}: {1}", fileName, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Заполнить открытые поля объекта из настроек (имя настройки = префикс + имя поля, без учёта
        /// регистра) и из строки запуска ("-имя значение")
        /// </summary>
        internal static void SetFields(object obj, ApplicationSettingsBase settings, string prefix, string[] args)
        {
            Dictionary<string, string> vals = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (settings != null)
                foreach (SettingsProperty p in settings.Properties)
                    if (p.Name.StartsWith(prefix ?? "", StringComparison.OrdinalIgnoreCase) && settings[p.Name] != null)
                        vals[p.Name.Substring((prefix ?? "").Length)] = Convert.ToString(settings[p.Name], CultureInfo.InvariantCulture);
            for (int i = 0; args != null && i < args.Length - 1; i++)
                if (args[i].StartsWith("-"))
                    vals[args[i].Substring(1)] = args[i + 1];
            foreach (FieldInfo f in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                string val;
                if (!vals.TryGetValue(f.Name, out val)) continue;
                double d;
                if (f.FieldType == typeof(string)) f.SetValue(obj, val);
                else if (f.FieldType == typeof(bool)) f.SetValue(obj, string.Compare(val, "true", true) == 0);
                else if ((f.FieldType == typeof(int) || f.FieldType == typeof(float)) && MiscHelper.TryParseDouble(val, out d))
                    f.SetValue(obj, Convert.ChangeType(d, f.FieldType, CultureInfo.InvariantCulture));
            }
        }
    }
}
