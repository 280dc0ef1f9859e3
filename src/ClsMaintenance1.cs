/*
 * Data shapes for block and member masters, share fund and maintenance receipts, and a blood group
 * list row. Also defines one-field holders for year ranges, transaction types, member types and a
 * pending maintenance amount.
 */
using System;

namespace MyResident
{
    class BlockMST
    {
        public decimal blockid { get; set; }
        public string firstname { get; set; }
        public string secondname { get; set; }
        public string contactno { get; set; }
        /// <summary>
        /// tenantcount is an int, unlike most counts in these shapes, which are decimal.
        /// </summary>
        public int tenantcount { get; set; }

    }
    /// <summary>
    /// Holds a receipt number, received date and share fund amount. The amount is decimal here,
    /// while Maintenance1 keeps its amount as a float.
    /// </summary>
    class  ShareFund
    {
        public string recno { get; set; }
        public DateTime recddate { get; set; }
        public decimal sharefund { get; set; }

    }
    class Maintenance1
    {
        public string recno { get; set; }
        public DateTime recdate { get; set; }
        public float amount { get; set; }
        public string bankname { get; set; }

    }
    class ClsYearFromTo
    {
        public string YearFromTo { get; set; }
    }
    class ClsTranType
    {
        public string TranType { get; set; }
    }
    class ClsPendingMaintenanceAmount { public float PendingAmount { get; set; } }
    /// <summary>
    /// Holds the same block identity as ClsBlockMaster, but with a decimal BlockID, Pascal-case
    /// names, and added Category, RowNo and SecondName fields.
    /// </summary>
    class _BlockMaster
    {
        public decimal BlockID { get; set; }
        public string Category { get; set; }
        public string RowNo { get; set; }
        public string BlockNo { get; set; }
        public string FirstName { get; set; }
        public string SecondName { get; set; }
        public bool Active { get; set; }
    }
    /// <summary>
    /// One member row tied to a block by BlockID. Its Active flag is separate from the block's own
    /// Active flag.
    /// </summary>
    class MemberMaster
    {
        public decimal MemberID { get; set; }
        public decimal BlockID { get; set; }
        public string MemberType { get; set; }
        public string MemberName { get; set; }
        public string ContactNo { get; set; }
        public string alternateno { get; set; }
        /// <summary>
        /// Contact numbers are strings, so leading zeros and plus signs are kept as given.
        /// </summary>
        public string whatsappno { get; set; }
        public string Email { get; set; }
        public bool Active { get; set; }
    }

    class ClsMemberType
    {
        public string membertype { get; set; }
    }
    class ClsBloodGroupList
    {
        public decimal subID { get; set; } //int,
        public decimal MemberID { get; set; } //int,
        public string BlockNo { get; set; } //varchar(20),
        public string MemberName { get; set; } //varchar(50),
        public string Relation { get; set; } //varchar(50),
        public string BloodGroup { get; set; } //varchar(20),
        public string ContactNo { get; set; }
    }
}
