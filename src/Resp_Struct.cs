using System.Xml.Serialization;

namespace CIS_Generation
{
    /// <summary>
    /// The document service's answer, wrapped in root by CIS_Serv. Elements carry the property names.
    /// </summary>
    [XmlRoot(ElementName = "root")]
    public class Resp_Struct
    {
        public string BitlyURL { get; set; }
        public string StatusCode { get; set; }
        public string StatusDesc { get; set; }
        public string ErrMsg { get; set; }
        public string ProposalNumber { get; set; }
        public string PolicyNumber { get; set; }
    }
}
