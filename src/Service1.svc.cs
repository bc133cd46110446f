/*
 * Turns a JSON proposal request into an XML request for an external endpoint, then turns that
 * endpoint's XML reply back into JSON. CIS_Serv logs the incoming request through DAL and maps the
 * ReqStruct fields onto Root. It builds the XML with SerializeToXml and RemoveXmlnsAttributes,
 * then posts it with APIRequest to the URL in the underlying_url app setting. The reply is logged,
 * parsed into Resp_Struct by DeserializeFromXml and copied into the Json_Resp that is returned.
 * Each request that reaches the endpoint writes two log rows, and each row is later updated with
 * its response; the inbound row gets either the final JSON or the error details.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Security;
using System.Collections;
using System.Xml.Serialization;
using System.Data;
using System.Web;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using System.Configuration;
using System.Xml;
using System.Xml.Linq;

namespace CIS_Generation
{   
    public class Service1 : IService1
    {
        /// <summary>
        /// A null product_code or a null members list makes the mapping below throw. The catch
        /// block then turns that into an HTTP 500 with a fixed message.
        /// </summary>
        public string CIS_Serv(ReqStruct req)
        {
            string underlying_url = ConfigurationManager.AppSettings["underlying_url"];
            
            APIRequest myapi = new APIRequest();
            Hashtable htitem = new Hashtable();
            DAL objdal = new DAL();
            String returnData = String.Empty;
            // This stays 0 until the inbound log insert returns, so a failure before that point
            // makes the catch block update row id 0.
            int inboundLogId = 0;
            // This is a placeholder passed by ref to callApi. Whatever callApi leaves in it is
            // what gets logged and parsed as XML, so this text only survives if that call does not
            // replace it.
            returnData = "{\r\n    \"policy_number\":\"\",\r\n    \"statusCode\":\"0\",\r\n    \"statusDesc\":\"Data Received Sucessfully\",\r\n    \"errMsg\":\"\",\r\n    \"proposal_number\":\"\",\r\n    \"PDFarray\":\"<byteArray>\"\r\n}";
            try
            {
                System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
                string jsonOut = ser.Serialize(req); 
                htitem.Clear();
                htitem.Add("@RequestUri", "https://esbsit.insurer.example/CIS_Generation/Service1.svc/CIS_Generation");
                htitem.Add("@RequestMessage", jsonOut);
                // Returns the new log row id. It is used again at the end, or in the catch block,
                // to attach the response to this row.
                inboundLogId = objdal.execute_sprc_with_return("sp_TPA_InsertServiceLog", htitem);
                
                System.Web.Script.Serialization.JavaScriptSerializer js_token = new System.Web.Script.Serialization.JavaScriptSerializer();
                // The mapping reads from this new object, rebuilt from the logged JSON, rather
                // than from req. The outbound XML is therefore built from exactly what was logged.
                ReqStruct token_root = js_token.Deserialize<ReqStruct>(jsonOut);

                Root request_root = new Root();
                request_root.DocumentId = "615";
                request_root.ProposalNumber = token_root.proposal_number;
                request_root.PolicyholderName = token_root.policyholder_name;
                request_root.PolicyholderCity = token_root.place;
                request_root.PolicyIssuanceDate = token_root.date;
                request_root.ProductName = token_root.product_name;
                request_root.PlanName = token_root.plan_name;
                // Three product codes get a suffix, for example "4226" becomes "4226V3". Every
                // other code passes through unchanged. Calling Equals on a null product_code
                // throws.
                if (token_root.product_code.Equals("6212"))
                {
                    request_root.ProductCode = "6212V4";
                }
                else if (token_root.product_code.Equals("4226"))
                {
                    request_root.ProductCode = "4226V3";
                }
                else if (token_root.product_code.Equals("4227"))
                {
                    request_root.ProductCode = "4227V3";
                }
                else
                {
                    request_root.ProductCode = token_root.product_code;
                }
                // Plan names are compared after ToLower, so "Activ One Max+" and "ACTIV ONE MAX
                // PLUS" both become "MAXPLUS". Names that match nothing keep their original
                // casing. The null check is needed because ToLower would throw on null. Every
                // branch here overrides the earlier PlanName assignment.
                if (token_root.plan_name != null)
                {
                    if (token_root.plan_name.ToLower().Equals("activ one max"))
                    {
                        request_root.PlanName = "MAX";
                    }
                    else if (token_root.plan_name.ToLower().Equals("activ one max plus") || token_root.plan_name.ToLower().Equals("activ one max+"))
                    {
                        request_root.PlanName = "MAXPLUS";
                    }
                    else if (token_root.plan_name.ToLower().Equals("activ one nxt"))
                    {
                        request_root.PlanName = "NXT";
                    }
                    else if (token_root.plan_name.ToLower().Equals("activ one vytl"))
                    {
                        request_root.PlanName = "VYTL";
                    }
                    else
                    {
                        request_root.PlanName = token_root.plan_name;
                    }
                }
                else
                {
                    request_root.PlanName = token_root.plan_name;
                }
                request_root.PolicyType = token_root.sum_insured_type;
                request_root.PolicyholderContactNo = token_root.mobile_no;
                request_root.PolicyholderEmailId = token_root.customer_email;
                request_root.IntermediaryEmailId = token_root.agent_email;

                // With an empty list, Members stays null and no members elements are written. A
                // null members list throws here.
                if (token_root.members.Count > 0)
                {
                    List<Members> rootMemList = new List<Members>();
                    foreach (Member mem in token_root.members)
                    {
                        Members memTemp = new Members();
                        memTemp.SumInsured = mem.sum_insured;
                        memTemp.NameOfInsuredMember = mem.insured_name;
                        memTemp.MemberRelationshipProposer = mem.relation_with_proposer;
                        rootMemList.Add(memTemp);
                    }
                    request_root.Members = rootMemList;
                }
                // The xsi:type attributes are stripped before the namespace declarations are
                // removed, so no remaining attribute still uses the xsi prefix when its
                // declaration goes.
                string xmlOut = SerializeToXml(request_root);
                string xmlOut1 = RemoveXmlnsAttributes(xmlOut);
                    

                
                // returnData is passed by ref, and whatever it holds afterwards is treated as the
                // endpoint's reply.
                myapi.callApi(underlying_url, xmlOut1, ref returnData);


                // The outbound row is inserted only after the call returns, so its id is available
                // at once to store the reply. If callApi throws, no outbound row is written and
                // only the inbound row records the error.
                htitem.Clear();
                htitem.Add("@RequestUri", underlying_url);
                htitem.Add("@RequestMessage", xmlOut1);
                int outboundLogId = objdal.execute_sprc_with_return("sp_TPA_InsertServiceLog", htitem);

                htitem.Clear();
                htitem.Add("@Id", outboundLogId);
                htitem.Add("@ResMessage", returnData);
                objdal.execute_sprc("SP_UpdateLogs", htitem);

                // Wrapping the reply in a root element gives its sibling elements one parent.
                // Without it, a reply made of two top-level elements would be rejected for having
                // more than one root.
                returnData = "<root>" + returnData + "</root>";
                Resp_Struct DetailsSetup = DeserializeFromXml<Resp_Struct>(returnData);
                Json_Resp token = new Json_Resp();

                // Bitly_URL and statusCode fall back to "" and "0" when absent. The other four
                // fields are copied only when present; otherwise they keep whatever Json_Resp
                // starts them with.
                if (DetailsSetup.BitlyURL != null)
                {
                    token.Bitly_URL = DetailsSetup.BitlyURL;
                }
                else token.Bitly_URL = ""; 

                if (DetailsSetup.StatusCode != null)
                {
                    token.statusCode = DetailsSetup.StatusCode;
                }
                else token.statusCode = "0";

                if (DetailsSetup.StatusDesc != null)
                {
                    token.statusDesc = DetailsSetup.StatusDesc;
                }

                if (DetailsSetup.ErrMsg != null)
                {
                    token.errMsg = DetailsSetup.ErrMsg;
                }

                if (DetailsSetup.ProposalNumber != null)
                {
                    token.proposal_number = DetailsSetup.ProposalNumber;
                }

                if (DetailsSetup.PolicyNumber != null)
                {
                    token.policy_number = DetailsSetup.PolicyNumber;
                }

                System.Web.Script.Serialization.JavaScriptSerializer jt = new System.Web.Script.Serialization.JavaScriptSerializer();
                string jsonMsg = jt.Serialize(token);

                // The first log row, keyed by inboundLogId, gets the final JSON returned to the
                // caller, pairing the inbound request with the outbound reply.
                htitem.Clear();
                htitem.Add("@Id", inboundLogId);
                htitem.Add("@ResMessage", jsonMsg);
                objdal.execute_sprc("SP_UpdateLogs", htitem);
                return jsonMsg;
                

               
            }
            catch (Exception ex)
            {
                string error = ex.Message;
                // The details complete the inbound log row; the caller gets a failure without them.
                htitem.Clear();
                htitem.Add("@Id", inboundLogId);
                htitem.Add("@ResMessage", error + ":- " + ex.StackTrace);
                objdal.execute_sprc("SP_UpdateLogs", htitem);
                // Sets HTTP 500 on the outgoing response so callers can detect the failure from
                // the status, since the body is only a short message.
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.InternalServerError;
                return "The proposal could not be processed";
            }
        }

        /// <summary>
        /// Object-typed properties, as in Root and Members, are written by XmlSerializer with
        /// attributes such as xsi:type="xsd:string". Reparsing the output as an XElement allows
        /// those attributes to be removed. XElement.ToString also drops the XML declaration that
        /// XmlSerializer writes.
        /// </summary>
        static string SerializeToXml<T>(T obj)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var stringWriter = new StringWriter())
            {
                serializer.Serialize(stringWriter, obj);
                XElement xml = XElement.Parse(stringWriter.ToString());

                RemoveXsiTypeAttributes(xml);

                // Return the modified XML string
                return xml.ToString();
            }
        }

        /// <summary>
        /// ToList takes a snapshot of the attributes first, because removing an attribute while
        /// enumerating the live Attributes() sequence would disturb the iteration. Only attributes
        /// named type in the schema-instance namespace are removed.
        /// </summary>
        static void RemoveXsiTypeAttributes(XElement element)
        {
            foreach (var elem in element.DescendantsAndSelf())
            {
                foreach (var attr in elem.Attributes().ToList())
                {
                    if (attr.Name.LocalName == "type" && attr.Name.NamespaceName == "http://www.w3.org/2001/XMLSchema-instance")
                    {
                        attr.Remove();
                    }
                }
            }
        }
        /// <summary>
        /// Only the xsd and xsi prefix declarations on the root are removed; declarations on child
        /// elements stay. XDocument.ToString returns the text without an XML declaration.
        /// </summary>
        private static string RemoveXmlnsAttributes(string xml)
        {
            // Load XML from string
            var xDoc = XDocument.Parse(xml);

            // Remove the xsd and xsi namespace declarations from the root
            XElement root = xDoc.Root;
            if (root != null)
            {
                root.Attributes()
                    .Where(a => a.IsNamespaceDeclaration && (a.Name.LocalName == "xsd" || a.Name.LocalName == "xsi"))
                    .Remove();
            }

            // Serialize XML back to string
            return xDoc.ToString();
        }


        /// <summary>
        /// A reply that does not match T's XML mapping makes Deserialize throw
        /// InvalidOperationException. In CIS_Serv that exception is caught and logged as a failure.
        /// </summary>
        private static T DeserializeFromXml<T>(string xml)
        {
            var serializer = new XmlSerializer(typeof(T));

            using (StringReader textReader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(textReader);
            }
        }


    }

    /// <summary>
    /// Each instance becomes one members element. Root.Members is marked XmlElement rather than
    /// XmlArray, so two members produce two sibling members elements directly under root, with no
    /// wrapping list element.
    /// </summary>
    [XmlRoot(ElementName = "members")]
    public class Members
    {

        [XmlElement(ElementName = "insured_name")]
        public object NameOfInsuredMember { get; set; }

        [XmlElement(ElementName = "sum_insured")]
        public object SumInsured { get; set; }

        [XmlElement(ElementName = "relation_with_proposer")]
        public object MemberRelationshipProposer { get; set; }
    }

    /// <summary>
    /// Sets the outbound XML shape: each property becomes a child element named by its attribute,
    /// for example PolicyholderCity is written as place. Null properties produce no element.
    /// Because the properties are typed object, the serialized output carries xsi:type attributes
    /// until SerializeToXml strips them.
    /// </summary>
    [XmlRoot(ElementName = "root")]
    public class Root
    {

        [XmlElement(ElementName = "document_id")]
        public object DocumentId { get; set; }

        [XmlElement(ElementName = "proposal_number")]
        public object ProposalNumber { get; set; }

        [XmlElement(ElementName = "policyholder_name")]
        public object PolicyholderName { get; set; }

        [XmlElement(ElementName = "place")]
        public object PolicyholderCity { get; set; }

        [XmlElement(ElementName = "date")]
        public object PolicyIssuanceDate { get; set; }

        [XmlElement(ElementName = "product_name")]
        public object ProductName { get; set; }

        [XmlElement(ElementName = "plan_name")]
        public object PlanName { get; set; }
        [XmlElement(ElementName = "product_code")]
        public object ProductCode { get; set; }

        [XmlElement(ElementName = "master_policy_no")]
        public object MasterPolicyNo { get; set; }

        [XmlElement(ElementName = "policy_type")]
        public object PolicyType { get; set; }

        [XmlElement(ElementName = "mobile_no")]
        public object PolicyholderContactNo { get; set; }

        [XmlElement(ElementName = "policyholder_email_id")]
        public object PolicyholderEmailId { get; set; }

        [XmlElement(ElementName = "agent_email")]
        public object IntermediaryEmailId { get; set; }

        [XmlElement(ElementName = "members")]
        public List<Members> Members { get; set; }
    }
}
