/*
 * Data shapes for notices, the event selection list, the phone book, a member profile and an OTP.
 * ClsSelectionList is the only shape here with logic: its netbalance text reports the collected
 * amount minus the expense, and stays blank when no expense is recorded.
 */
using System;

namespace MyResident
{
    class ClsNoticeBoard
    {
        public decimal id { get; set; } //int,
        public DateTime noticedate { get; set; } //datetime,
        public string onboard { get; set; } //nvarchar(2048),
        public DateTime dateTime { get; set; }
    }
    class ClsSelectionList
    {
        public decimal id { get; set; }
        public string eventname { get; set; }
        public string shortdetails { get; set; }
        public string alias { get; set; }
        public double netamount { get; set; }
        public decimal usertype { get; set; }
        public decimal eventsid { get; set; }
        public double netexpense { get; set; }
        /// <summary>
        /// Returns an empty string when netexpense is exactly 0. Otherwise it formats the
        /// difference with the current culture, so netamount 5000 and netexpense 1200 give "Balance
        /// 3800 on Hand"; a negative difference prints with a minus sign.
        /// </summary>
        public string netbalance { get { if (netexpense == 0) return "";  return string.Format("Balance {0} on Hand", netamount - netexpense); } }

    }
    /// <summary>
    /// Same fields as ClsNoticeBoard, except that it has an enddate in place of dateTime.
    /// </summary>
    class ClsNoticeBoardList
    {
        public decimal id { get; set; } //int,
        public DateTime noticedate { get; set; } //datetime,
        public string onboard { get; set; } //nvarchar(2048),
        public DateTime enddate { get; set; } //datetime,
    }
    class ClsPhoneBook
    {
        public decimal memberid { get; set; }
        public decimal blockid { get; set; }
        public string blockno { get; set; }
        public string membername { get; set; }
        public string membertype { get; set; }
        public string contactno { get; set; }
        public string alternateno { get; set; }
        public string whatsappno { get; set; }
    }
    class ClsMyProfile
    {
        public string membername { get; set; }
        public string membertype { get; set; }
        public string contactno { get; set; }
        public string alternateno { get; set; }
        /// <summary>
        /// whatsappcountry is a decimal kept separate from the whatsappno text.
        /// </summary>
        public decimal whatsappcountry { get; set; }
        public string whatsappno { get; set; }
    }
    class ClsOTP
    {
        public string OTP { get; set; }
    }
}
