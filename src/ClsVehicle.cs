/*
 * Data shapes for vehicles and their movements, user rights, member vehicles, vehicle companies
 * and owners. ClsVehicleList rows pair raw decimal fields with read-only twins that truncate
 * counts to int and format the track time. ClsVehicleListGroup wraps such rows under one member's
 * id, block and name as an observable collection for grouped lists. ClsVehicleOwner turns its
 * member count into display text that is blank when the count is not positive.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MyResident
{
    class ClsVehicleList
    {
        public decimal vehicleid { get; set; } //int,
        public decimal memberid { get; set; } //int,
        public string vehiclename { get; set; } //nvarchar(50),
        public string blockno { get; set; } //varchar(20),
        public string membername { get; set; } //varchar(50),
        public string vehicleno { get; set; } //nvarchar(20),
        public string vehicletype { get; set; } //varchar(50),
        public string company { get; set; } //varchar(50)
        public string tracktype { get; set; } //varchar(50)
        public DateTime trackdatetime { get; set; } //datetime,
        /// <summary>
        /// Formats as two-digit day, abbreviated month name, four-digit year and 24-hour time. The
        /// month name follows the current culture, and an unset value prints as the DateTime
        /// default.
        /// </summary>
        public string _trackdatetime { get { return trackdatetime.ToString("dd-MMM-yyyy HH:mm"); } }
        public decimal counts_vehicle { get; set; } //int,
        /// <summary>
        /// The cast drops the fraction toward zero, so 2.9 gives 2; a value outside int range
        /// throws OverflowException. The other underscore twins below work the same way.
        /// </summary>
        public int _counts_vehicle { get { return (int)counts_vehicle; } }
        public decimal counts_member { get; set; } //int,
        public int _counts_member { get { return (int)counts_member; } }
        public decimal persons { get; set; } //int,
        public int _persons { get { return (int)persons; } }

        public string move_reason { get; set; }
    }
    /// <summary>
    /// Inherits ObservableCollection, so adding or removing rows raises change notifications. The
    /// header properties have private setters and are set only in the constructors.
    /// </summary>
    class ClsVehicleListGroup : ObservableCollection<ClsVehicleList>
    {
        public decimal MemberID { get; private set; }
        public string MemberName { get; private set; }
        public int Counts_Member { get; private set; }
        public string BlockNo { get; private set; }
        /// <summary>
        /// Builds a group with no rows; rows are added afterwards through the collection's own
        /// methods.
        /// </summary>
        public ClsVehicleListGroup(decimal memberid, string blockno, string membername, decimal counts_member)
        {
            MemberID = memberid;
            BlockNo = blockno;
            MemberName = membername;
            // Truncates the count to int, so 3.7 becomes 3.
            Counts_Member = (int)counts_member;
        }
        /// <summary>
        /// Passes source to the base constructor, which copies its rows into the new collection; a
        /// null source throws ArgumentNullException.
        /// </summary>
        public ClsVehicleListGroup(decimal memberid, string blockno, string membername, decimal counts_member, IEnumerable<ClsVehicleList> source) : base(source)
        {
            MemberID = memberid;
            BlockNo = blockno;
            MemberName = membername;
            Counts_Member = (int)counts_member;
        }
    }
    class ClsSummary
    {
        public string description { get; set; }
        public decimal value { get; set; }
    }
    class ClsVehicleReason
    {
        public decimal id { get; set; } //int,
        public string reasonname { get; set; } //varchar(250),

    }
    /// <summary>
    /// Rights row: member identity with a decimal user type and mField text. ClsMemberMstRights
    /// carries the same member fields without mField.
    /// </summary>
    class ClsRights
    {
        public decimal memberid { get; set; }
        public string membername { get; set; }
        public string blockno { get; set; }
        public decimal usertype { get; set; }
        public string mField { get; set; }
    }
    class ClsMemberMstRights
    {
        public decimal memberid { get; set; }
        public string blockno { get; set; }
        public string membername { get; set; }
        public decimal usertype { get; set; }
    }
    class MemberVehicle
    {
        public decimal ID { get; set; }
        public decimal MemberID { get; set; }
        public string VehicleName { get; set; }
        public string VehicleNo { get; set; }
        public string VehicleType { get; set; }
        public string Company { get; set; }
        public int UpdateBy { get; set; }
        public DateTime UpdateOn { get; set; }
    }
    class ClsVehicleCompany
    {
        public string Company { get; set; }
    }
    class ClsVehicleOwner
    {
        public decimal blockid { get; set; }
        public string blockno { get; set; }
        public decimal memberid { get; set; }
        public string membername { get; set; }
        public bool active { get; set; }
        public decimal counts_member { get; set; }
        /// <summary>
        /// Returns the truncated count as text when it is positive, so 2.7 gives "2". Returns an
        /// empty string when the count is zero or negative.
        /// </summary>
        public string trip
        {
            get
            {
                if (counts_member > 0)
                {
                    return ((int)counts_member).ToString();
                }
                else
                {
                    return "";
                }
            }
        }
    }
}
