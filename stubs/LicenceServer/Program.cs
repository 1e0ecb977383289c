// Stand-in for the licence server, which can't be had: a small HTTP listener that answers every
// RegisterActionRunner SOAP request with a well-formed refusal (false). It never accepts a serial
// number. Start it with the prefix of the ActionRunner_ProductRegistration_RegistrationService
// setting's URL (default http://localhost:8731/).
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace LicenceServer
{
    public static class Program
    {
        private const string Refusal =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
            "<RegisterActionRunnerResponse xmlns=\"http://tempuri.org/\">" +
            "<RegisterActionRunnerResult>false</RegisterActionRunnerResult>" +
            "</RegisterActionRunnerResponse></soap:Body></soap:Envelope>";

        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://localhost:8731/";
            Start(prefix);
            Console.WriteLine("Licence server stand-in refusing every registration at " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening at once and answers requests on a background thread.
        /// </summary>
        public static HttpListener Start(string prefix)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    Refuse(listener.GetContext());
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Refuse(HttpListenerContext context)
        {
            var body = Encoding.UTF8.GetBytes(Refusal);
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
