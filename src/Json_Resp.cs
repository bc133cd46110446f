/*
 * Holds the fields of the service's JSON answer. The tests read the keys statusCode, statusDesc,
 * errMsg, proposal_number and Bitly_URL, spelled exactly as these properties are.
 */
namespace CIS_Generation
{
    /// <summary>
    /// The JSON that CIS_Serv returns.
    /// </summary>
    public class Json_Resp
    {
        public string policy_number { get; set; }
        public string statusCode { get; set; }
        public string statusDesc { get; set; }
        public string errMsg { get; set; }
        public string proposal_number { get; set; }
        public string Bitly_URL { get; set; }
    }
}
