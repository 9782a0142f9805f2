/*
 * Runs the TestServer program's Main in-process with given arguments and checks what it sends and
 * prints. Run loads the assembly by name, invokes Main through reflection and captures the console
 * output, restoring the old writer even if Main throws.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace Dratalix.Tests.TestServer
{
    public class TestServerTests
    {
        static string Run(params string[] args)
        {
            var main = Assembly.Load("TestServer").GetType("TestServer.Program")
                .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            var old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(sw);
            try { main.Invoke(null, new object[] { args }); }
            finally { Console.SetOut(old); }
            return sw.ToString();
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            // Binding to port 0 lets the system pick a free port, and the listener is stopped at
            // once so the caller can reuse that port or leave it unused.
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void PostsVersionCommandToAddressAndPort()
        {
            int port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            string query = null, method = null;
            // Serves exactly one request, recording its method and query and answering with a
            // fixed body that the program is expected to print.
            var serve = Task.Run(() =>
            {
                var ctx = listener.GetContext();
                query = ctx.Request.Url.Query;
                method = ctx.Request.HttpMethod;
                var buf = System.Text.Encoding.UTF8.GetBytes("CLASS 1.0");
                ctx.Response.OutputStream.Write(buf, 0, buf.Length);
                ctx.Response.Close();
            });
            string output = Run("-address", "127.0.0.1", "-port", port.ToString());
            // Waits at most five seconds for the serving task before stopping the listener.
            serve.Wait(5000);
            listener.Stop();
            Assert.Equal("POST", method);
            Assert.Equal("?command=version", query);
            Assert.StartsWith(string.Format("Try to connect http://127.0.0.1:{0} ... OK:", port), output);
            Assert.Contains("CLASS 1.0", output);
        }

        [Fact]
        public void DefaultsToLocalhost4567AndReportsErrors()
        {
            // nothing listens on the port given: the error is printed, not thrown
            string output = Run("-address", "127.0.0.1", "-port", FreePort().ToString());
            Assert.Contains(" error: ", output);
            // With no arguments the program connects to localhost on port 4567; only the output
            // prefix is checked, since nothing need be listening there.
            output = Run();
            Assert.StartsWith("Try to connect http://localhost:4567 ... ", output);
        }
    }
}
