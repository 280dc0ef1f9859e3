/*
 * Data shapes for a member login record and for maintenance receipts, block masters and the
 * maintenance selection list. JData carries the member's identity, contact numbers, user type, an
 * OTP, a pending amount and four feature flags. The flag names match the *_enable switches held
 * statically in InitData.
 */
using System;

namespace MyResident
{
    internal class JData
    {
        public decimal MemberID { get; set; }

        public decimal BlockID { get; set; }

        public string MemberName { get; set; }

        public string ContactNo { get; set; }

        public string alternateno { get; set; }

        /// <summary>
        /// usertype is int, like InitData.UserType. The user-type fields in ClsActiveUsers and
        /// ClsRights are decimal, so moving a value between them needs a cast.
        /// </summary>
        public int usertype { get; set; }

        public string otp { get; set; }

        /// <summary>
        /// Held as float, so amounts keep only about seven significant digits.
        /// </summary>
        public float PendingAmount { get; set; }

        public bool hallbooking { get; set; }

        public bool maintenance { get; set; }

        public bool complaint { get; set; }

        public bool addvehicle { get; set; }

    }
    internal class ClsMaintenanceReceipt
    {
        public decimal recid { get; set; }
        public string recno { get; set; }
        public DateTime recdate { get; set; }
        public string blockno { get; set; }
        public string yearfromto { get; set; }
        public string firstName { get; set; }
        public string rectype { get; set; }
        public string bankname { get; set; }
        public float Amount { get; set; }
        public decimal blockid { get; set; }
        public decimal recdby { get; set; }
    }
    internal class ClsBlockMaster
    {
        public int blockid { get; set; }
        public string blockno { get; set; }
        public string firstname { get; set; }
        public bool active { get; set; }

    }
    internal class ClsMaintenanceSelectionList
    {
        public string yearfromto { get; set; }
        public int rowtype { get; set; }
        public string shortdetail { get; set; }
        public double amount { get; set; }
    }
}
