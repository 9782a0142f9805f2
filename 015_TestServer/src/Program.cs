/*
 * Sends a version query by HTTP POST to an address built from the -address and -port arguments,
 * then prints the reply or the error.
 */
using System;
using System.Net;


namespace TestServer
{
    class Program
    {
        /* TestServer.exe -address ip verstion */
        
        static void Main(string[] args)
        {
            string address = null;
            int port = 0;
            // Stops one short of the end so each flag has a value after it; a later duplicate flag
            // overrides an earlier one.
            for (int argix = 0; argix < args.Length-1; argix++)
            {
                if (String.Compare(args[argix], "-port", true)== 0)
                    Int32.TryParse(args[argix + 1], out port);
                else
                    if (String.Compare(args[argix], "-address", true)== 0)
                        address = args[argix + 1];
            }

            if (address == null)
            {
                address = "localhost";
                // Port 4567 is used only when -address is absent.
                if (port == 0)
                    port = 4567;
            }

            if (!address.StartsWith("http"))
                address = "http://" + address;

            // A zero, negative or unparsable port appends nothing.
            if (port > 0)
                address += String.Format(":{0}", port);

            Console.Write("Try to connect {0} ... ", address);

            if (!address.EndsWith("/"))
                address += "/";

            WebClient webClient = new WebClient();
            try
            {
                var result = webClient.UploadString(String.Format("{0}?command=version", address), "123");
                if (result == null)
                    Console.WriteLine("null result");
                else
                    Console.WriteLine("OK:\r\n{0}", result);
            }
            catch (Exception exp)
            {
                // Connection or HTTP status failures print only the exception message.
                Console.WriteLine(" error: {0} ", exp.Message);
            }
        }
    }
}
