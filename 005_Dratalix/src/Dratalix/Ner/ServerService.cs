/*
 * Sends text to an SDK server over HTTP and turns its XML reply into an AnalysisResult.
 * GetServerVersion is a probe that returns null when the request fails with a WebException.
 * ProcessOnServer posts the text together with the names of the processor's specific analyzers. It
 * then reads the entity elements in two passes: the first creates every referent and maps it by
 * id, and the second fills slots and occurrences, so a slot can point to an entity listed after
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using Dratalix.Morph;

namespace Dratalix.Ner
{
    /// <summary>
    /// Обработка текста на сервере SDK (HTTP: GET адрес/version, POST адрес/process?lang=..&amp;spec=..)
    /// </summary>
    public static class ServerService
    {
        /// <summary>
        /// Версия SDK на сервере (null - сервер недоступен)
        /// </summary>
        public static string GetServerVersion(string address)
        {
            // Only WebException is caught; any other exception from the request reaches the
            // caller.
            try
            {
                using (WebClient web = new WebClient() { Encoding = Encoding.UTF8 })
                    return web.DownloadString(address.TrimEnd('/') + "/version").Trim();
            }
            catch (WebException)
            {
                return null;
            }
        }

        /// <summary>
        /// Обработать текст на сервере; сущности восстанавливаются анализаторами процессора proc
        /// </summary>
        public static AnalysisResult ProcessOnServer(string address, Processor proc, string text, MorphLang lang = null)
        {
            // сервер обрабатывает теми же специфическими анализаторами, что есть в proc
            string xml, spec = string.Join(";", new List<Analyzer>(proc.Analyzers).FindAll(a => a.IsSpecific).ConvertAll(a => a.Name));
            // A null lang is sent as an empty lang parameter; spec is empty when proc has no
            // specific analyzers.
            using (WebClient web = new WebClient() { Encoding = Encoding.UTF8 })
                xml = web.UploadString(string.Format("{0}/process?lang={1}&spec={2}", address.TrimEnd('/'), lang == null ? "" : lang.ToString(), spec), text);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            AnalysisResult res = new AnalysisResult() { Sofa = new SourceOfAnalysis(text) };
            MorphLang bl;
            MorphLang.TryParse(doc.DocumentElement.GetAttribute("lang"), out bl);
            res.BaseLanguage = bl;
            // сначала сущности, затем значения-ссылки между ними (по id)
            Dictionary<string, Referent> ids = new Dictionary<string, Referent>();
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("entity"))
            {
                // Falls back to a plain Referent with the same type name when proc gives no
                // specialised class for that type.
                Referent r = proc._createReferent(e.GetAttribute("typ")) ?? new Referent(e.GetAttribute("typ"));
                ids[e.GetAttribute("id")] = r;
                res.Entities.Add(r);
            }
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("entity"))
            {
                Referent r = ids[e.GetAttribute("id")];
                // Only slot and occ children are used; occ needs integer b and e attributes,
                // because int.Parse throws otherwise.
                foreach (XmlElement x in e.ChildNodes)
                {
                    if (x.Name == "slot")
                    {
                        Referent v;
                        // A slot whose ref id is known stores the referent itself; otherwise,
                        // including an unknown ref, the value attribute string is stored.
                        object val = x.HasAttribute("ref") && ids.TryGetValue(x.GetAttribute("ref"), out v) ? v : (object)x.GetAttribute("value");
                        int cou;
                        // A missing or non-numeric count leaves cou at 0.
                        int.TryParse(x.GetAttribute("count"), out cou);
                        r.AddSlot(x.GetAttribute("name"), val, false, cou);
                    }
                    else if (x.Name == "occ")
                        r.AddOccurence(new TextAnnotation(null, null, r) { Sofa = res.Sofa, BeginChar = int.Parse(x.GetAttribute("b")), EndChar = int.Parse(x.GetAttribute("e")) });
                }
            }
            return res;
        }
    }
}
