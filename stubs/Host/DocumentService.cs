// Stand-in for the document service behind underlying_url, which is outside code. It reads the <root>
// XML that CIS_Serv posts and answers with the elements that Resp_Struct reads, without a root
// element. It renders no document.
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Host
{
    public static class DocumentService
    {
        public static void Start(string url)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    Answer(listener.GetContext(), url);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private static void Answer(HttpListenerContext context, string url)
        {
            XElement request;
            using (StreamReader reader = new StreamReader(context.Request.InputStream))
            {
                request = XElement.Parse(reader.ReadToEnd());
            }
            string proposal = (string)request.Element("proposal_number");
            XElement[] answer = string.IsNullOrEmpty(proposal)
                ? new[] { new XElement("StatusCode", 0), new XElement("StatusDesc", "Failure"), new XElement("ErrMsg", "proposal_number is required") }
                : new[] { new XElement("StatusCode", 1), new XElement("StatusDesc", "Success"), new XElement("ProposalNumber", proposal),
                    new XElement("BitlyURL", url + (string)request.Element("document_id") + "/" + proposal) };
            byte[] body = Encoding.UTF8.GetBytes(string.Concat<XElement>(answer));
            context.Response.ContentType = "application/xml";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
