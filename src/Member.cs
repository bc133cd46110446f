/*
 * One insured person in a proposal, listed in ReqStruct.members, with every value as text.
 */
namespace CIS_Generation
{
    public class Member
    {
        public string insured_name { get; set; }
        public string sum_insured { get; set; }
        public string relation_with_proposer { get; set; }
    }
}
