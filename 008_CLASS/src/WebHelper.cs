/*
 * Handles classifier requests for a web front end. Process takes request parameters and an
 * optional body, picks or opens an index, runs one command and returns an XML or JSON response
 * string. Indexes are cached in a static dictionary keyed by upper-cased name, with the empty key
 * reserved for the base index given to Initialize; other names are opened on first use from
 * directories under otherIndexPath. All state is static and shared across calls, including the
 * output-format flag and the Stop flag set by the STOP command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.Specialized;
using System.IO;
using Dratalix.Util;
using CLASS.Internal;

namespace CLASS
{
    /// <summary>
    /// Вспомогательный класс для веб-сервиса
    /// </summary>
    public static class WebHelper
    {
        /// <summary>
        /// Directory holding the other indexes. It may be null, in which case only the base index
        /// can be reached.
        /// </summary>
        static string m_IndPath;
        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="baseIndex">Базовый индекс (если null, то другие индексы не резолвятся через него)</param>
        /// <param name="otherIndexPath">Путь к другим индексам</param>
        public static void Initialize(IClassificator baseIndex, string otherIndexPath)
        {
            // The base index is stored under the empty key, which is what a request without NAME
            // resolves to. A second call with a non-null baseIndex throws from Dictionary.Add.
            if (baseIndex != null)
                m_Engines.Add("", baseIndex);
            m_IndPath = otherIndexPath;
        }
        /// <summary>
        /// Деинициализация
        /// </summary>
        public static void Deinizialize()
        {
            // Disposes the base index as well, since it sits in the same dictionary.
            foreach (IClassificator cl in m_Engines.Values)
                cl.Dispose();
            m_Engines.Clear();
        }
        /// <summary>
        /// Set by a request's OUT parameter and left unchanged by requests without it, so the
        /// format carries over from the previous request.
        /// </summary>
        public static bool OutJson = false;
        /// <summary>
        /// Set to true by the STOP command; this class never resets it.
        /// </summary>
        public static bool Stop = false;
        static Dictionary<string, IClassificator> m_Engines = new Dictionary<string, IClassificator>();
        /// <summary>
        /// A null name maps to the empty key, which is the base index. Lookup uses the upper-cased
        /// name, so "abc" and "ABC" share one engine, opened with the casing of the first request.
        /// Returns null for an empty name not in the cache, for a missing index directory, or for a
        /// name that resolves outside that directory.
        /// </summary>
        static IClassificator _getEngine(string val)
        {
            if (val == null)
                val = "";
            IClassificator cl;
            if (m_Engines.TryGetValue(val.ToUpper(), out cl))
                return cl;
            if (string.IsNullOrEmpty(val) || !Directory.Exists(m_IndPath ?? ""))
                return null;
            if (!_isInsideIndexPath(val))
                return null;
            // The engine is cached only after Open returns; if Open throws, nothing is cached and
            // the exception reaches the error output of Process.
            cl = EngineService.CreateClassificator();
            cl.Open(Path.Combine(m_IndPath, val));
            m_Engines.Add(val.ToUpper(), cl);
            return cl;
        }
        static bool _isInsideIndexPath(string val)
        {
            // A trailing separator is added so that a base of C:\idx does not count C:\idx2\x as
            // inside it.
            string basePath = Path.GetFullPath(m_IndPath);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." before the check. With base C:\idx\, "..\other" becomes
            // C:\other and is rejected, and "." resolves to the base itself, which the length test
            // rejects.
            string indexPath = Path.GetFullPath(Path.Combine(basePath, val));
            return indexPath.Length > basePath.Length && indexPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Обработка запроса
        /// </summary>
        /// <param name="pars">Параметры</param>
        /// <param name="input">Входной поток</param>
        /// <returns>Ответ</returns>
        public static string Process(NameValueCollection pars, Stream input)
        {
            StringBuilder res = new StringBuilder();
            try
            {
                string command = null;
                string name = null;
                string rubric = null;
                string fileName = null;
                string text = null;
                // Parameter names are matched case-insensitively, and unrecognised names are
                // ignored.
                foreach (string p in pars.AllKeys)
                {
                    if (string.Compare("TEXT", p, true) == 0)
                        text = pars[p];
                    else if (string.Compare("OUT", p, true) == 0)
                        OutJson = string.Compare("JSON", pars[p] ?? "", true) == 0;
                    else if (string.Compare("NAME", p, true) == 0)
                        name = pars[p];
                    else if (string.Compare("COMMAND", p, true) == 0)
                        command = (pars[p] ?? "").ToUpper();
                    else if (string.Compare("RUBRIC", p, true) == 0)
                        rubric = pars[p];
                    else if (string.Compare("FILENAME", p, true) == 0)
                        fileName = pars[p];
                }
                // The response header is written before the body is read or the command runs, so
                // later failures still end in a complete response with an error entry.
                if (!OutJson)
                    res.AppendFormat("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<result version=\"{0}\">", EngineService.Version.ToString());
                else
                    res.AppendFormat("{{ \"version\":\"{0}\"", EngineService.Version.ToString());
                // The body is used only when no TEXT parameter was given. It is buffered whole in
                // 100000-byte chunks and converted to text by file type; if that fails and no
                // FILENAME was sent, it is extracted again as plain text under the name 1.txt.
                if (input != null && text == null)
                {
                    byte[] file = null;
                    byte[] buf = new byte[100000];
                    using (MemoryStream tmp = new MemoryStream())
                    {
                        while (true)
                        {
                            int count = input.Read(buf, 0, buf.Length);
                            if (count <= 0)
                                break;
                            tmp.Write(buf, 0, count);
                        }
                        file = tmp.ToArray();
                    }
                    if (file != null && file.Length > 0)
                    {
                        text = TextHelper.ExtractText(fileName, file, true);
                        if (text == null && fileName == null)
                            text = TextHelper.ExtractText("1.txt", file, true);
                    }
                }
                if (!OutJson)
                {
                    if (command != null)
                        res.AppendFormat("\r\n <command>{0}</command>", command);
                    if (name != null)
                        res.AppendFormat("\r\n <index>{0}</index>", name.CorrectXmlValue());
                    if (rubric != null)
                        res.AppendFormat("\r\n <rubric>{0}</rubric>", rubric.CorrectXmlValue());
                    // The echoed text is cut to 200 characters plus "...", while the length
                    // attribute still gives the full length.
                    if (text != null)
                        res.AppendFormat("\r\n <text length=\"{0}\">{1}</text>", text.Length, (text.Length > 200 ? text.Substring(0, 200) + "..." : text).CorrectXmlValue());
                }
                else
                {
                    if (command != null)
                        res.AppendFormat(",\r\n \"command\":\"{0}\"", command);
                    if (name != null)
                        res.AppendFormat(",\r\n \"index\":\"{0}\"", name.CorrectJsonValue());
                    if (rubric != null)
                        res.AppendFormat(",\r\n \"rubric\":\"{0}\"", rubric.CorrectJsonValue());
                    if (text != null)
                        res.AppendFormat(",\r\n \"text\":\"{0}\"", (text.Length > 200 ? text.Substring(0, 200) + "..." : text).CorrectJsonValue());
                }
                // STOP returns null instead of a response and skips the index lookup.
                if (string.Compare(command ?? "", "STOP", true) == 0)
                {
                    Stop = true;
                    return null;
                }
                // The index is resolved before the command is checked, so a bad NAME is reported
                // even when COMMAND is missing.
                IClassificator cl = _getEngine(name);
                if (cl == null)
                    throw new Exception(string.Format("Can't open index '{0}'", string.IsNullOrEmpty(name) ? "Main" : name));
                if (string.IsNullOrEmpty(command))
                    throw new Exception("Parameter 'command' not found");
                // Commands were upper-cased above, so "add" and "Add" both match. An unknown
                // command runs nothing and returns only the echoed parameters.
                if (command == "COMMIT")
                    cl.Commit();
                else if (command == "ADD")
                {
                    // ADD needs a RUBRIC parameter (an empty string is accepted) and non-empty
                    // text.
                    if (rubric == null)
                        throw new Exception("Parameter 'Rubric' not defined");
                    if (string.IsNullOrEmpty(text))
                        throw new Exception("Text not found");
                    cl.AddText(rubric, text);
                }
                else if (command == "CLASSIFY")
                {
                    if (string.IsNullOrEmpty(text))
                        throw new Exception("Text not found");
                    // Ranks are rounded to four decimals and, in JSON, written as quoted strings.
                    var ress = cl.Classify(text, false);
                    if (ress != null && ress.Count > 0)
                    {
                        if (!OutJson)
                        {
                            foreach (var ri in ress)
                                res.AppendFormat("\r\n <rubric rank=\"{0}\">{1}</rubric>", Math.Round(ri.Rank, 4).OutDouble(), ri.Name.CorrectXmlValue());
                        }
                        else
                        {
                            res.Append(",\r\n \"rubrics\" : [");
                            for (int k = 0; k < ress.Count; k++)
                            {
                                if (k > 0)
                                    res.Append(",   \r\n");
                                res.AppendFormat("   {{ \"rank\":\"{0}\", \"rubric\":\"{1}\" }}", Math.Round(ress[k].Rank, 4).OutDouble(), ress[k].Name.CorrectJsonValue());
                            }
                            res.Append("\r\n ]");
                        }
                    }
                }
                else if (command == "CLEAR")
                    cl.ClearAll();
            }
            catch (Exception ex)
            {
                // Any exception becomes an error element or field holding its message, and the
                // response is then closed normally.
                if (!OutJson)
                    res.AppendFormat("\r\n <error>{0}</error>", ex.Message.CorrectXmlValue());
                else
                    res.AppendFormat(",\r\n \"error\":\"{0}\"", ex.Message.CorrectJsonValue());
            }
            if (!OutJson)
                res.Append("\r\n</result>");
            else
                res.Append("\r\n}");
            return res.ToString();
        }
    }
}
