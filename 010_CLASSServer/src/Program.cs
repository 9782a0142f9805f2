/*
 * Runs a console HTTP server over an engine whose classificator opens an index of rubrics. Main
 * merges settings with command-line options, initializes EngineService, optionally opens the main
 * index, hands it to WebHelper, then starts an HttpListener and one worker thread running
 * _process. The worker serves requests one at a time: it rebuilds the query string into a
 * NameValueCollection, passes it with the request body to WebHelper.Process and writes the
 * returned text as UTF-8. Main waits on the console for a key, then stops the thread and listener
 * and deinitializes WebHelper and the engine.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using CLASS;
using CLASS.Server.Properties;
using Dratalix.Util;

namespace CLASS.Server {
    class Program {
        
        static HttpListener m_Listener;
        static Thread m_Thread;
        /// <summary>
        /// Read by _process on each loop pass; only _keyPress sets it.
        /// </summary>
        static Boolean m_Break;
        // The configured output format; a request's "out" parameter applies to that request only.
        static bool m_OutJson;

        static void Main(string[] args) {

            string index_path = Settings.Default.IndexPath;
            string all_idxs_path = Settings.Default.AllIndexesPath;
            string out_format = Settings.Default.OutFormat;
            string address = Settings.Default.Address;
            Int32 port = Settings.Default.Port;

            // Stopping at Length - 1 ignores a trailing option with no value, and a repeated
            // option keeps its last value.
            for (Int32 i = 0; i < args.Length - 1; i++) {
                if (string.Compare(args[i], "-index", true) == 0) {
                    index_path = args[i + 1];
                }
                else if (string.Compare(args[i], "-allindexes", true) == 0) {
                    all_idxs_path = args[i + 1];
                }
                else if (string.Compare(args[i], "-outformat", true) == 0) {
                    out_format = args[i + 1];
                }
                else if (string.Compare(args[i], "-port", true) == 0) {
                    // A non-numeric value leaves port at 0, because TryParse writes 0 on failure.
                    Int32.TryParse(args[i + 1], out port);
                }
                else if (string.Compare(args[i], "-address", true) == 0) {
                    address = args[i + 1];
                }
            }

            ConsoleHelper.Clear(false);

            ConsoleHelper.Write("Initializing engine version {0} ... ", EngineService.Version);
            EngineService.Initialize();
            // The comparison ignores case, so "JSON" also selects JSON; any other value, including
            // null, selects XML.
            WebHelper.OutJson = m_OutJson = string.Compare(out_format, "json", true) == 0;

            ConsoleHelper.Write(" OK, outformat {0} ", WebHelper.OutJson ? "json" : "xml");

            IClassificator classificator = null;
            // With no index path, classificator stays null and WebHelper.Initialize receives null;
            // if the index fails to open, Main returns before the listener starts.
            if (!string.IsNullOrEmpty(index_path)) {

                classificator = EngineService.CreateClassificator();
                try {
                    classificator.Open(index_path);
                    ConsoleHelper.Write("\r\nMain index: {0}  ({1} rubrics) ", index_path, classificator.GetRubrics().Count);
                }
                catch (Exception ex) {
                    ConsoleHelper.Write("\r\nError on open index '{0}': {1}", index_path, ex.Message);
                    return;
                }
            }

            WebHelper.Initialize(classificator, all_idxs_path);

            if (address != null && address.LastIndexOf(':') > 5) {  // http:
                string p = address.Substring(address.LastIndexOf(':') + 1);
                if (!string.IsNullOrEmpty(p) && char.IsDigit(p[0])) {
                    Int32 i = 0;
                    for (; i < p.Length; i++) {
                        if (!char.IsDigit(p[i])) {
                            break;
                        }
                    }
                    Int32.TryParse(p.Substring(0, i), out port);
                }
            }

            ConsoleHelper.Write("\r\nStart server (address: {0}, port: {1}) ... ",
                string.IsNullOrEmpty(address) ? "*" : address, port);

            m_Listener = new HttpListener();
            try {
                // A non-empty address becomes the prefix as given, so the port parsed from it is
                // only shown in the message; the port goes into a prefix only when address is
                // empty.
                if (!string.IsNullOrEmpty(address)) {
                    m_Listener.Prefixes.Add(address);
                }
                else {
                    m_Listener.Prefixes.Add(string.Format("http://*:{0}/", port));
                }

                m_Listener.Start();

                m_Thread = new Thread(_process);
                m_Thread.Start();
            }
            catch (Exception ex) {
                ConsoleHelper.Write(" <- ERROR: {0} ", ex.Message);
                return;
            }

            ConsoleHelper.Write(" OK\r\nReady (to exit server press any key) ... ");

            while (true) {
                ConsoleKeyInfo k = Console.ReadKey(false);
                // Keys that report no character, such as function keys, do not end the wait.
                if (k.KeyChar != 0)
                    break;
                Thread.Sleep(1000);
            }

            ConsoleHelper.Write("\r\nStop server ");
            // The worker is stopped before the listener, and WebHelper before the engine, which
            // reverses the startup order.
            try {
                if (m_Thread != null) {
                    m_Thread.Abort();
                }
            }
            catch {
            }

            try {
                m_Listener.Stop();
                ConsoleHelper.Write("OK");
                WebHelper.Deinizialize();
                EngineService.Deinitialize();
            }
            catch (Exception ex) {
                ConsoleHelper.Write(" <- ERROR: {0} ", ex.Message);
            }

            ConsoleHelper.Write("\r\nGood bye!");
        }

        /// <summary>
        /// GetContext blocks, so m_Break is checked only after a request arrives and each request
        /// is finished before the next is accepted.
        /// </summary>
        private static void _process() {
            while (!m_Break) {

                HttpListenerContext context = m_Listener.GetContext();

                if (context != null) {

                    HttpListenerRequest r = context.Request;
                    HttpListenerResponse resp = context.Response;

                    NameValueCollection pars = r.QueryString;
                    pars = new NameValueCollection();

                    String qs = r.Url.Query;
                    if (qs.Length > 0 && qs[0] == '?') {
                        qs = qs.Substring(1);
                    }

                    foreach (var nameValue in qs.Split('&')) {
                        int pos = nameValue.IndexOf('=');
                        // Pairs with an empty key or value, such as "a=", "=b" or "flag", are
                        // dropped. A repeated key is added again, so the collection holds both
                        // values.
                        if (pos >= 1 && pos < nameValue.Length - 1) {
                            string key = nameValue.Substring(0, pos);
                            string val = nameValue.Substring(pos + 1);
                            if (!string.IsNullOrEmpty(val)) {
                                try {
                                    // '+' becomes a space before unescaping, so "q=a+b%21" yields
                                    // "a b!". If unescaping throws, the raw value is logged and
                                    // still added.
                                    string unescapeVal = Uri.UnescapeDataString(val.Replace('+', ' '));
                                    val = unescapeVal;
                                }
                                catch (Exception) {
                                    ConsoleHelper.WriteLine("\r\nBad url {0}: value '{1}' (key {2})", r.Url.ToString(), val ?? "", key ?? "");
                                }
                                pars.Add(key, val);
                            }
                        }
                    }

                    // WebHelper.OutJson is shared static state, so it is reset from the configured
                    // format before every request.
                    WebHelper.OutJson = m_OutJson;
                    String response = WebHelper.Process(pars, r.InputStream);
                    // When Stop is set the request is closed with no body and the listener stops
                    // serving.
                    if (WebHelper.Stop) {
                        resp.Close();
                        m_Listener.Stop();
                        break;
                    }

                    // A null response is sent as an empty body. ContentLength64 counts UTF-8
                    // bytes, not characters, so "é" adds 2.
                    Byte[] buffer = Encoding.UTF8.GetBytes(response ?? "");

                    resp.ContentEncoding = Encoding.UTF8;
                    // The content type follows OutJson as it stands after Process returns.
                    resp.ContentType = WebHelper.OutJson ? "text/json" : "text/xml";
                    resp.ContentLength64 = buffer.Length;
                    resp.OutputStream.Write(buffer, 0, buffer.Length);
                    try {
                        resp.Close();
                    }
                    catch (Exception) {
                    }
                }
            }
        }

        /// <summary>
        /// Clears m_Break, then sets it whenever a key with char code 27 is read, polling once per
        /// second.
        /// </summary>
        static void _keyPress() {
            m_Break = false;
            while (true) {
                if (Console.ReadKey(false).KeyChar == 27) {
                    m_Break = true;
                }
                Thread.Sleep(1000);
            }
        }
    }
}
