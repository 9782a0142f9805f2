// Stand-in for the SDK's processing server (the real one is not part of the project): an HTTP
// server that answers "GET /version" with the SDK version and "POST /process?lang=..&spec=.." (the text in
// UTF-8; spec: the specific analyzers to add to the general ones) with the entities found by the SDK,
// as XML that Dratalix.Ner.ServerService reads back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using Dratalix.Morph;
using Dratalix.Ner;

namespace NerServer
{
    public static class Program
    {
        /// <summary>
        /// NerServer [prefix], prefix by default http://localhost:1111/
        /// </summary>
        public static void Main(string[] args)
        {
            // the same analyzers as the desk that sends the texts
            Dratalix.Ner.Test.Program.Initialize();
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://localhost:1111/");
                listener.Start();
                Console.WriteLine("NerServer {0} listens on {1}", ProcessorService.Version, string.Join(" ", listener.Prefixes));
                while (true)
                    Answer(listener.GetContext());
            }
        }

        /// <summary>
        /// Ответить на один запрос
        /// </summary>
        public static void Answer(HttpListenerContext ctx)
        {
            string res;
            try
            {
                string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
                if (path.EndsWith("/version"))
                    res = ProcessorService.Version;
                else if (path.EndsWith("/process") && ctx.Request.HttpMethod == "POST")
                {
                    string text;
                    using (StreamReader rd = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                        text = rd.ReadToEnd();
                    MorphLang lang;
                    MorphLang.TryParse(ctx.Request.QueryString["lang"], out lang);
                    using (Processor proc = ProcessorService.CreateSpecificProcessor(ctx.Request.QueryString["spec"]))
                        res = ResultToXml(proc.Process(new SourceOfAnalysis(text), null, lang));
                }
                else
                {
                    ctx.Response.StatusCode = 404;
                    res = "unknown command";
                }
            }
            catch (Exception ex)
            {
                ctx.Response.StatusCode = 500;
                res = ex.Message;
            }
            byte[] buf = Encoding.UTF8.GetBytes(res);
            ctx.Response.ContentType = "text/plain; charset=utf-8";
            ctx.Response.ContentLength64 = buf.Length;
            ctx.Response.OutputStream.Write(buf, 0, buf.Length);
            ctx.Response.Close();
        }

        /// <summary>
        /// Сущности с атрибутами (ссылки на другие сущности - по id) и вхождениями
        /// </summary>
        public static string ResultToXml(AnalysisResult ar)
        {
            Dictionary<Referent, int> ids = new Dictionary<Referent, int>();
            foreach (Referent r in ar.Entities)
                ids[r] = ids.Count + 1;
            StringBuilder res = new StringBuilder();
            using (XmlWriter xml = XmlWriter.Create(res, new XmlWriterSettings() { OmitXmlDeclaration = true }))
            {
                xml.WriteStartElement("result");
                xml.WriteAttributeString("lang", ar.BaseLanguage == null ? "" : ar.BaseLanguage.ToString());
                foreach (Referent r in ar.Entities)
                {
                    xml.WriteStartElement("entity");
                    xml.WriteAttributeString("id", ids[r].ToString());
                    xml.WriteAttributeString("typ", r.TypeName);
                    foreach (Slot s in r.Slots)
                    {
                        int id;
                        if (s.Value == null || (s.Value is Referent && !ids.TryGetValue(s.Value as Referent, out id)))
                            continue;
                        xml.WriteStartElement("slot");
                        xml.WriteAttributeString("name", s.TypeName);
                        if (s.Value is Referent)
                            xml.WriteAttributeString("ref", ids[s.Value as Referent].ToString());
                        else
                            xml.WriteAttributeString("value", s.Value.ToString());
                        xml.WriteAttributeString("count", s.Count.ToString());
                        xml.WriteEndElement();
                    }
                    foreach (TextAnnotation a in r.Occurrence)
                    {
                        xml.WriteStartElement("occ");
                        xml.WriteAttributeString("b", a.BeginChar.ToString());
                        xml.WriteAttributeString("e", a.EndChar.ToString());
                        xml.WriteEndElement();
                    }
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
            }
            return res.ToString();
        }
    }
}
