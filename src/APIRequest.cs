using System.Net;
using System.Text;

namespace CIS_Generation
{
    public class APIRequest
    {
        /// <summary>
        /// POSTs the XML in data to url and sets returnData to the body of the answer. A failed call throws.
        /// </summary>
        public void callApi(string url, string data, ref string returnData)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/xml";
                returnData = client.UploadString(url, data);
            }
        }
    }
}
