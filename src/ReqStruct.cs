/*
 * Carries one proposal as posted in JSON, with the property names as the JSON keys the tests send.
 * members holds one Member per insured person, and the tests also send it as an empty array.
 */
using System.Collections.Generic;

namespace CIS_Generation
{
    /// <summary>
    /// The JSON body of CIS_Serv.
    /// </summary>
    public class ReqStruct
    {
        public string proposal_number { get; set; }
        public string policyholder_name { get; set; }
        public string place { get; set; }
        public string date { get; set; }
        public string product_name { get; set; }
        public string plan_name { get; set; }
        /// <summary>
        /// The tests expect 4226 to reach the document service as 4226V3, 5100 to pass unchanged,
        /// and null to fail with a server error.
        /// </summary>
        public string product_code { get; set; }
        public string sum_insured_type { get; set; }
        public string mobile_no { get; set; }
        public string customer_email { get; set; }
        public string agent_email { get; set; }
        public List<Member> members { get; set; }
    }
}
