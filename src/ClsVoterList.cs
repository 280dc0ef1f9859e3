/*
 * One voter list row: the person's sub-id and member id, block, name, voter serial number, voter
 * id and an active flag.
 */
namespace MyResident
{
    class ClsVoterList
    {
        public decimal subid { get; set; } //int,
        public decimal memberid { get; set; } //int,
        public string blockno { get; set; }
        public string membername { get; set; } //varchar(50),
        public decimal votersrno { get; set; } //decimal,
        public string voterid { get; set; } //varchar(10),
        public bool active { get; set; } //bit
    }
}
