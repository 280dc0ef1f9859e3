/*
 * Data shapes for event collection receipts and a member picker. Each shape adds read-only text
 * joined from its own fields, so one string can be shown in place of several values.
 */
using System;

namespace MyResident
{
    class ClsEventsCollectionList
    {
        public decimal id { get; set; } //int,
        public decimal memberid { get; set; } //int,
        public string rowno { get; set; }
        public string blockno { get; set; } //varchar(50),
        public string membername { get; set; } //varchar(50),
        public string contactno { get; set; } //varchar(20),
        public double amount { get; set; } //decimal,
        /// <summary>
        /// recddate and recdate are two separate date fields, and each is set on its own.
        /// </summary>
        public DateTime recddate { get; set; } //datetime,
        public DateTime recdate { get; set; } //datetime,
        public string membertype { get; set; }
        public decimal persons { get; set; }
        public decimal persons_fast { get; set; }
        public decimal recno { get; set; } //int,
        public string recdfrom { get; set; } //varchar(50)
        /// <summary>
        /// Joins name and type in parentheses, so type Owner gives "name (Owner)". A null type
        /// leaves empty parentheses, because concatenating null adds nothing.
        /// </summary>
        public string membername_type { get { return membername + " (" + membertype + ")"; } }

        /// <summary>
        /// Shows both person counts with a slash, so 4 and 1 give "4 / 1". Decimal ToString keeps
        /// the stored scale, so 4.0 prints as "4.0".
        /// </summary>
        public string txtPersons { get { return persons.ToString() + " / " + persons_fast.ToString(); } }

    }
    class ClsMemberMst
    {
        public decimal memberid { get; set; }        
        public string blockno { get; set; }             
        public string membername { get; set; }        
        public string membertype { get; set; }
        public string contactno { get; set; }
        public decimal persons { get; set; }
        /// <summary>
        /// Appends the person count in parentheses, so 3 gives "name (3)"; the count prints with
        /// its stored decimal scale.
        /// </summary>
        public string namepersons { get { return membername + " (" + persons.ToString() + ")"; } }

    }
}
