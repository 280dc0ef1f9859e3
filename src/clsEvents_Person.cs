/*
 * Data shapes for a household member's personal details, with one-field holders for the relation,
 * occupation, blood group and gender choice lists.
 */
using System;

namespace MyResident
{
    class SubMembers
    {
        public decimal subid { get; set; } //int,
        public string membername   { get; set; }
        public string gender { get; set; }
        public string relation { get; set; }
        public string occupation { get; set; }
        public string bloodgroup { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so it holds DateTime.MinValue until a birth date is set.
        /// </summary>
        public DateTime birthdate { get; set; }
        public decimal votersrno { get; set; }
        public string voterid { get; set; }
    }
    class ClsRelation
    {
        public string relation { get; set; }
    }
    class ClsOccupation
    {
        public string occupation { get; set; }
    }
    class ClsBloodGroup
    {
        public string bloodgroup { get; set; }
    }
    class ClsGender
    {
        public string gender { get; set; }
    }
}
