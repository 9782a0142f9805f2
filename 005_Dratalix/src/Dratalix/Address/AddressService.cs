/*
 * Serves GAR object lookups and address extraction from text, either through a remote server or
 * through a local GarIndex held in GarHelper. The server takes priority whenever m_ServerUri is
 * set. SetServerUri stores the URI only after a "stat" request to it succeeds. SetGarIndexPath
 * clears the server URI and loads the local index. Remote calls go through _request, and the child
 * elements of each reply become GarObject or TextAddress instances. Batch parsing sends every text
 * in one POST and matches the replies to the texts by position.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

using Dratalix.Address.Internal;

namespace Dratalix.Address
{
    /// <summary>
    /// Сервис адресов: индекс ГАР (локальный или через сервер) и выделение адресов из текста
    /// </summary>
    public static class AddressService
    {
        /// <summary>
        /// Base server URL always ending in '/'; null means local mode.
        /// </summary>
        static string m_ServerUri;

        /// <summary>
        /// Открыть локальный индекс ГАР (директория с файлом gar.txt); работа через сервер прекращается
        /// </summary>
        public static bool SetGarIndexPath(string dir)
        {
            // Both sources are cleared first, so a failed open leaves neither server nor index
            // active.
            m_ServerUri = null;
            GarHelper.GarIndex = null;
            if (string.IsNullOrEmpty(dir) || !File.Exists(Path.Combine(dir, GarIndex.FileName)))
                return false;
            GarHelper.GarIndex = new GarIndex(dir);
            return true;
        }

        public static string GetGarIndexPath()
        {
            return GarHelper.GarIndex?.BaseDir;
        }

        /// <summary>
        /// Работать через сервер (null - перестать); false, если сервер не отвечает
        /// </summary>
        public static bool SetServerUri(string uri)
        {
            // Cleared first, so an empty URI or a failed probe leaves server mode off. The local
            // index is not touched, so it serves again once the URI is null.
            m_ServerUri = null;
            if (string.IsNullOrEmpty(uri))
                return true;
            // For example "abc" becomes "abc/", and the probe URL becomes "abc/?cmd=stat".
            if (!uri.EndsWith("/"))
                uri += "/";
            try
            {
                // Only web and XML parsing errors turn into false; any other exception propagates
                // to the caller.
                _request(uri, "stat", null, null);
            }
            catch (Exception ex) when (ex is WebException || ex is XmlException)
            {
                return false;
            }
            m_ServerUri = uri;
            return true;
        }

        public static string GetServerUri()
        {
            return m_ServerUri;
        }

        static XmlElement _request(string uri, string cmd, string query, string body)
        {
            using (WebClient wc = new WebClient())
            {
                wc.Encoding = Encoding.UTF8;
                // Callers pass query text starting with '&', so cmd "obj" and id "a5" give
                // "{uri}?cmd=obj&id=a5".
                string url = string.Format("{0}?cmd={1}{2}", uri, cmd, query ?? "");
                // A null body means a GET; otherwise the body is POSTed as UTF-8 text.
                string xml = body == null ? wc.DownloadString(url) : wc.UploadString(url, body);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                return doc.DocumentElement;
            }
        }

        /// <summary>
        /// Non-element nodes such as whitespace are skipped. Deserialize yields null for lines with
        /// fewer than eight columns, and those nulls are still added.
        /// </summary>
        static List<GarObject> _readGars(XmlElement xml)
        {
            List<GarObject> res = new List<GarObject>();
            foreach (XmlNode x in xml.ChildNodes)
                if (x is XmlElement)
                    res.Add(GarObject.Deserialize(x as XmlElement));
            return res;
        }

        /// <summary>
        /// Объект ГАР по идентификатору (a{n}, h{n}, r{n}); null для null и неизвестного
        /// </summary>
        public static GarObject GetObject(string id)
        {
            if (id == null)
                return null;
            if (m_ServerUri != null)
                return _readGars(_request(m_ServerUri, "obj", "&id=" + Uri.EscapeDataString(id), null)).Find(o => o != null);
            return GarHelper.GarIndex?.GetObject(id);
        }

        /// <summary>
        /// Дочерние объекты (null - объекты верхнего уровня)
        /// </summary>
        /// <param name="onlyAreas">только адресные объекты (без домов и помещений)</param>
        public static List<GarObject> GetChildrenObjects(string id, bool onlyAreas)
        {
            if (m_ServerUri != null)
                return _readGars(_request(m_ServerUri, "children", string.Format("&id={0}&areas={1}", Uri.EscapeDataString(id ?? ""), onlyAreas ? 1 : 0), null));
            // With nothing open this returns null, while server mode always returns a list.
            if (GarHelper.GarIndex == null)
                return null;
            return GarHelper.GarIndex.GetChildren(id, onlyAreas);
        }

        /// <summary>
        /// Статистика (null, если ничего не открыто)
        /// </summary>
        public static GarStatistic GetGarStatistic()
        {
            if (m_ServerUri != null)
            {
                XmlElement xml = _request(m_ServerUri, "stat", null, null);
                // A missing attribute reads as "", so int.Parse throws instead of returning
                // partial statistics.
                return new GarStatistic() { AreaCount = int.Parse(xml.GetAttribute("areas")), HouseCount = int.Parse(xml.GetAttribute("houses")), RoomCount = int.Parse(xml.GetAttribute("rooms")) };
            }
            GarIndex gi = GarHelper.GarIndex;
            return gi == null ? null : new GarStatistic() { AreaCount = gi.AreasCount, HouseCount = gi.HousesCount, RoomCount = gi.RoomsCount };
        }

        /// <summary>
        /// Выделить адрес из текста
        /// </summary>
        /// <param name="pars">параметры (может быть null)</param>
        public static TextAddress ProcessSingleAddressText(string text, ProcessTextParams pars)
        {
            if (m_ServerUri != null)
            {
                List<TextAddress> res = ProcessSingleAddressTexts(new List<string>() { text }, pars);
                // A null batch result means a server error, so null is returned rather than
                // indexing into it.
                return res == null ? null : res[0];
            }
            Stopwatch sw = Stopwatch.StartNew();
            // The elapsed time covers only the local parse.
            TextAddress ta = AddressParser.Parse(text, GarHelper.GarIndex, pars);
            ta.Milliseconds = (int)sw.ElapsedMilliseconds;
            return ta;
        }

        /// <summary>
        /// Выделить адреса из нескольких текстов (через сервер - одним запросом); null при ошибке сервера
        /// </summary>
        public static List<TextAddress> ProcessSingleAddressTexts(List<string> texts, ProcessTextParams pars)
        {
            List<TextAddress> res = new List<TextAddress>();
            // In local mode each text is parsed on its own; ProcessSingleAddressText does not call
            // back here, because the URI is null.
            if (m_ServerUri == null)
            {
                foreach (string txt in texts)
                    res.Add(ProcessSingleAddressText(txt, pars));
                return res;
            }
            StringBuilder body = new StringBuilder();
            using (XmlWriter xml = XmlWriter.Create(body))
            {
                xml.WriteStartElement("texts");
                if (pars != null)
                {
                    // Region codes are joined with spaces, for example [77, 50] gives "77 50"; an
                    // empty list still writes an empty attribute.
                    xml.WriteAttributeString("regs", string.Join(" ", pars.DefaultRegions.ConvertAll(r => r.ToString()).ToArray()));
                    if (pars.DefaultObject != null)
                        xml.WriteAttributeString("def", pars.DefaultObject.Id);
                }
                foreach (string txt in texts)
                    xml.WriteElementString("text", txt ?? "");
                xml.WriteEndElement();
            }
            try
            {
                // Only WebException is caught below, so malformed XML from the server propagates
                // as an exception.
                foreach (XmlNode x in _request(m_ServerUri, "process", null, body.ToString()).ChildNodes)
                {
                    TextAddress ta = new TextAddress();
                    ta.Deserialize(x as XmlElement);
                    res.Add(ta);
                }
            }
            catch (WebException)
            {
                return null;
            }
            // Replies are matched to texts by position, so a count mismatch yields null instead of
            // a misaligned list.
            return res.Count == texts.Count ? res : null;
        }
    }
}
