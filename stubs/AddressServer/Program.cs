// Stand-in for the address server, which can't be had: answers the client side of Dratalix.Address.AddressService
// (objects, children, statistics, batches of address texts) over HTTP from a local GAR index folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

using Dratalix.Address;
using Dratalix.Address.Internal;

namespace AddressServer
{
    public static class Program
    {
        /// <summary>
        /// AddressServer.exe -index folder [-port n]
        /// </summary>
        public static void Main(string[] args)
        {
            string dir = null;
            int port = 4580;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "-index")
                    dir = args[i + 1];
                else if (args[i] == "-port")
                    port = int.Parse(args[i + 1]);
            }
            if (dir == null || !File.Exists(Path.Combine(dir, GarIndex.FileName)))
            {
                Console.WriteLine("Usage: AddressServer.exe -index <GAR index folder> [-port n]");
                return;
            }
            Start(dir, port);
            Console.WriteLine("Address server on http://localhost:{0}/", port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Start serving the index folder on http://localhost:port/ in a background thread
        /// </summary>
        public static HttpListener Start(string dir, int port)
        {
            GarIndex index = new GarIndex(dir);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            listener.Start();
            Thread th = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try
                    {
                        ctx = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    byte[] data;
                    try
                    {
                        string body = null;
                        if (ctx.Request.HasEntityBody)
                            using (StreamReader rd = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                                body = rd.ReadToEnd();
                        data = Encoding.UTF8.GetBytes(Handle(index, ctx.Request.QueryString["cmd"], ctx.Request.QueryString, body));
                        ctx.Response.ContentType = "text/xml; charset=utf-8";
                    }
                    catch (Exception ex)
                    {
                        ctx.Response.StatusCode = 500;
                        data = Encoding.UTF8.GetBytes(ex.Message);
                    }
                    ctx.Response.OutputStream.Write(data, 0, data.Length);
                    ctx.Response.Close();
                }
            });
            th.IsBackground = true;
            th.Start();
            return listener;
        }

        static string Handle(GarIndex index, string cmd, System.Collections.Specialized.NameValueCollection query, string body)
        {
            StringBuilder res = new StringBuilder();
            using (XmlWriter xml = XmlWriter.Create(res, new XmlWriterSettings() { OmitXmlDeclaration = true }))
            {
                if (cmd == "stat")
                {
                    xml.WriteStartElement("stat");
                    xml.WriteAttributeString("areas", index.AreasCount.ToString());
                    xml.WriteAttributeString("houses", index.HousesCount.ToString());
                    xml.WriteAttributeString("rooms", index.RoomsCount.ToString());
                    xml.WriteEndElement();
                    return _done(xml, res);
                }
                xml.WriteStartElement("list");
                if (cmd == "obj")
                    index.GetObject(query["id"])?.Serialize(xml);
                else if (cmd == "children")
                {
                    string id = query["id"];
                    foreach (GarObject go in index.GetChildren(id == "" ? null : id, query["areas"] == "1"))
                        go.Serialize(xml);
                }
                else if (cmd == "process")
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(body);
                    ProcessTextParams pars = new ProcessTextParams() { DefaultObject = index.GetObject(doc.DocumentElement.GetAttribute("def")) };
                    foreach (string reg in doc.DocumentElement.GetAttribute("regs").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                        pars.DefaultRegions.Add(int.Parse(reg));
                    foreach (XmlNode x in doc.DocumentElement.ChildNodes)
                        AddressParser.Parse(x.InnerText, index, pars).Serialize(xml);
                }
                else
                    throw new ArgumentException("Unknown command " + cmd);
                xml.WriteEndElement();
                return _done(xml, res);
            }
        }

        static string _done(XmlWriter xml, StringBuilder res)
        {
            xml.Flush();
            return res.ToString();
        }
    }
}
