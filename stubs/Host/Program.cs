// Stand-in for IIS, which hosts Service1.svc in production: opens the real CIS_Generation.Service1
// with WebServiceHost and starts the stand-in for the document service at underlying_url.
using System;
using System.Configuration;
using System.ServiceModel.Web;
using System.Threading;

namespace Host
{
    public static class Program
    {
        public const string Address = "http://127.0.0.1:8090/CIS_Generation/Service1.svc";

        public static WebServiceHost Start()
        {
            DocumentService.Start(ConfigurationManager.AppSettings["underlying_url"]);
            WebServiceHost host = new WebServiceHost(typeof(CIS_Generation.Service1), new Uri(Address));
            host.Open();
            return host;
        }

        static void Main()
        {
            Start();
            Console.WriteLine("CIS_Generation: POST " + Address + "/CIS_Generation");
            Console.WriteLine("Document service stand-in: " + ConfigurationManager.AppSettings["underlying_url"]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
