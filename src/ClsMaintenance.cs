/*
 * Data shapes for committee members per year range, blocks with pending maintenance, pending
 * tenant charges, a person list and tenant receipts. Each row carries decimal ids alongside
 * display text such as the block number and member name.
 */
using System;

namespace MyResident
{
    class ClsCommittee
    {
        public decimal id { get; set; } //int,
        public string yearfromto { get; set; } //varchar(50),
        public decimal memberid { get; set; } //int,
        public string description { get; set; } //varchar(50),
        public string blockno { get; set; } //varchar(20),
        public string membername { get; set; } //varchar(20),
        public string contactno { get; set; } //varchar(20),
    }
    class ClsPendingMaintenanceList
    {
        public decimal blockid { get; set; } //int,
        public string blockno { get; set; } //varchar(20),
        public string firstname { get; set; } //: "OWNER"
        /// <summary>
        /// pendingamount is a float, so it keeps about seven significant digits, while the ids are
        /// decimal.
        /// </summary>
        public float pendingamount { get; set; }
    }
    class ClsPendingTenantCharges
    {
        public decimal id { get; set; } //int,
        public decimal memberid { get; set; }
        public string blockno { get; set; } //varchar(20),
        public string membername { get; set; } //varchar(50),
        public float pendingamount { get; set; } //: 15000,
    }
    class ClsPersonList
    {
        public decimal subid { get; set; } //int,
        public decimal memberid { get; set; } //int,
        public string blockno { get; set; }
        public string membername { get; set; } //varchar(50)
    }
    class ClsTenantReceipt
    {
        public decimal id { get; set; }
        public decimal charge_id { get; set; }
        public DateTime recdate { get; set; } //datetime,
        public string recno { get; set; }
        public float amount { get; set; } //: 1500,
        public string rectype { get; set; }
        public string bankname { get; set; }
        /// <summary>
        /// rowno is a string, so ordering rows by it compares text and puts "10" before "9".
        /// </summary>
        public string rowno { get; set; }
        public decimal memberid { get; set; }
        public string blockno { get; set; }
        public string membername { get; set; }
    }
}
