using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using MySqlConnector;
using Xunit;

namespace CIS_Generation.Tests
{
    /// <summary>
    /// Posts proposals to Service1 opened as stubs/Host opens it, and reads what it logged.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// Serializes proposals, and parses both the outer JSON string and the JSON object inside
        /// it.
        /// </summary>
        static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        /// <summary>
        /// The tests tell the forwarded log row from the inbound one by this RequestUri.
        /// </summary>
        static readonly string UnderlyingUrl = ConfigurationManager.AppSettings["underlying_url"];

        static ServiceTests()
        {
            Host.Program.Start();
        }

        /// <summary>
        /// The defaults give a complete proposal with two members. The GUID in the proposal number
        /// keeps each test's log rows apart, because Rows matches on that text.
        /// </summary>
        static Dictionary<string, object> Proposal(string productCode = "4226", string planName = "activ one max+")
        {
            return new Dictionary<string, object>
            {
                { "proposal_number", "P" + Guid.NewGuid().ToString("N") },
                { "policyholder_name", "Asha Rao" },
                { "place", "Pune" },
                { "date", "2026-12-14" },
                { "product_name", "Activ One" },
                { "plan_name", planName },
                { "product_code", productCode },
                { "sum_insured_type", "Floater" },
                { "mobile_no", "9800000000" },
                { "customer_email", "asha@example.com" },
                { "agent_email", "agent@example.com" },
                { "members", new[] { Member("Asha Rao", "Self"), Member("Ravi Rao", "Spouse") } },
            };
        }

        static Dictionary<string, string> Member(string name, string relation)
        {
            return new Dictionary<string, string> { { "insured_name", name }, { "sum_insured", "500000" }, { "relation_with_proposer", relation } };
        }

        /// <summary>
        /// The operation answers with a JSON string; this returns the text inside it.
        /// </summary>
        static string Post(Dictionary<string, object> proposal)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // The service wraps its JSON answer in a JSON string, so the body is deserialized
                // to a string here, and callers deserialize again to read fields. A non-success
                // HTTP status throws a WebException instead.
                return Json.Deserialize<string>(client.UploadString(Host.Program.Address + "/CIS_Generation", Json.Serialize(proposal)));
            }
        }

        /// <summary>
        /// The log rows whose request holds the text, oldest first: RequestUri, RequestMessage, ResMessage.
        /// </summary>
        static List<string[]> Rows(string text)
        {
            List<string[]> rows = new List<string[]>();
            using (MySqlConnection connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["CIS_Generation"].ConnectionString))
            {
                connection.Open();
                // Wrapping the text in % matches every row whose request contains it. Ordering by
                // Id lets the tests treat row 0 as the inbound call and row 1 as the forwarded
                // one.
                MySqlCommand command = new MySqlCommand("SELECT RequestUri, RequestMessage, ResMessage FROM ServiceLog WHERE RequestMessage LIKE @text ORDER BY Id", connection);
                command.Parameters.AddWithValue("@text", "%" + text + "%");
                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // ResMessage can be NULL and is kept as null.
                        rows.Add(new[] { reader.GetString(0), reader.GetString(1), reader.IsDBNull(2) ? null : reader.GetString(2) });
                    }
                }
            }
            return rows;
        }

        static XElement Sent(Dictionary<string, object> proposal)
        {
            Post(proposal);
            // Single throws unless exactly one row for this proposal went to underlying_url.
            // Column 1 of that row is the XML that the service sent.
            return XElement.Parse(Rows((string)proposal["proposal_number"]).Single(row => row[0] == UnderlyingUrl)[1]);
        }

        [Fact]
        public void Proposal_ReturnsStatusProposalNumberAndLink()
        {
            Dictionary<string, object> proposal = Proposal();
            // Post already removed the outer string, so this second pass turns the inner JSON into
            // a dictionary.
            Dictionary<string, object> answer = Json.Deserialize<Dictionary<string, object>>(Post(proposal));
            Assert.Equal("1", answer["statusCode"]);
            Assert.Equal("Success", answer["statusDesc"]);
            Assert.Equal(proposal["proposal_number"], answer["proposal_number"]);
            Assert.Contains((string)proposal["proposal_number"], (string)answer["Bitly_URL"]);
        }

        [Fact]
        public void Proposal_LogsInboundAndOutboundRows()
        {
            Dictionary<string, object> proposal = Proposal();
            string answer = Post(proposal);
            List<string[]> rows = Rows((string)proposal["proposal_number"]);
            // Exactly two rows are expected: the inbound call and the call forwarded to the
            // document service.
            Assert.Equal(2, rows.Count);
            // The inbound row stores the body exactly as posted, and its ResMessage is the answer
            // text that the client received.
            Assert.Equal(Json.Serialize(proposal), rows[0][1]);
            Assert.Equal(answer, rows[0][2]);
            Assert.Equal(UnderlyingUrl, rows[1][0]);
            XElement sent = XElement.Parse(rows[1][1]);
            // In this example, product code 4226 goes out as 4226V3, plan "activ one max+" as
            // MAXPLUS, and the document id is 615.
            Assert.Equal("615", (string)sent.Element("document_id"));
            Assert.Equal("4226V3", (string)sent.Element("product_code"));
            Assert.Equal("MAXPLUS", (string)sent.Element("plan_name"));
            Assert.Equal(2, sent.Elements("members").Count());
            // The forwarded XML must carry no xsi or xsd namespace declarations.
            Assert.DoesNotContain("xsi", rows[1][1]);
            Assert.DoesNotContain("xsd", rows[1][1]);
            Assert.StartsWith("<StatusCode>1</StatusCode>", rows[1][2]);
        }

        /// <summary>
        /// Codes 6212, 4226 and 4227 gain a version suffix. Another code, such as 5100, is expected
        /// unchanged.
        /// </summary>
        [Theory]
        [InlineData("6212", "6212V4")]
        [InlineData("4226", "4226V3")]
        [InlineData("4227", "4227V3")]
        [InlineData("5100", "5100")]
        public void ProductCode_GetsItsVersion(string productCode, string sent)
        {
            Assert.Equal(sent, (string)Sent(Proposal(productCode)).Element("product_code"));
        }

        /// <summary>
        /// Matching ignores case, and both "plus" and "+" give MAXPLUS. An unknown name passes as
        /// it is. A null plan expects the plan_name element to be absent, since casting a missing
        /// element gives null.
        /// </summary>
        [Theory]
        [InlineData("Activ One MAX", "MAX")]
        [InlineData("activ one max plus", "MAXPLUS")]
        [InlineData("Activ One MAX+", "MAXPLUS")]
        [InlineData("Activ One NXT", "NXT")]
        [InlineData("Activ One VYTL", "VYTL")]
        [InlineData("Activ Health", "Activ Health")]
        [InlineData(null, null)]
        public void PlanName_GetsItsCode(string planName, string sent)
        {
            Assert.Equal(sent, (string)Sent(Proposal("4226", planName)).Element("plan_name"));
        }

        [Fact]
        public void NoMembers_SendsNoMembersElement()
        {
            Dictionary<string, object> proposal = Proposal();
            // An empty array, not null, so the forwarded XML is expected to have no members
            // element at all.
            proposal["members"] = new object[0];
            Assert.Empty(Sent(proposal).Elements("members"));
        }

        [Fact]
        public void MissingProductCode_FailsWithoutDetailsAndLogsTheException()
        {
            // A null product code is expected to make CIS_Serv throw a NullReferenceException.
            Dictionary<string, object> proposal = Proposal(null);
            // WebClient turns the HTTP 500 into a WebException whose Response holds the status and
            // the body.
            HttpWebResponse response = (HttpWebResponse)Assert.Throws<WebException>(() => Post(proposal)).Response;
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                // The client's body must not expose the stack trace, while the log row keeps it.
                Assert.DoesNotContain("CIS_Generation.Service1.CIS_Serv", reader.ReadToEnd());
            }
            // Only the inbound row exists, since nothing was forwarded. Its ResMessage holds the
            // exception message, then ":- ", then text naming CIS_Serv.
            string logged = Rows((string)proposal["proposal_number"]).Single()[2];
            Assert.StartsWith("Object reference not set to an instance of an object:- ", logged);
            Assert.Contains("CIS_Generation.Service1.CIS_Serv", logged);
        }

        [Fact]
        public void MissingProposalNumber_AnswersTheDocumentServiceError()
        {
            Dictionary<string, object> proposal = Proposal();
            proposal["proposal_number"] = null;
            Dictionary<string, object> answer = Json.Deserialize<Dictionary<string, object>>(Post(proposal));
            Assert.Equal("0", answer["statusCode"]);
            Assert.Equal("proposal_number is required", answer["errMsg"]);
        }
    }
}
