/*
 * Data shapes for hall bookings, with the event's start and end, booking status and confirmation
 * details. Also holds a list of event names and an availability count.
 */
using System;

namespace MyResident
{
    class ClsHallBooking
    {
        public int ID { get; set; } //int,
        public int MemberID { get; set; } //int,
        public string MemberName { get; set; } //varchar(50),
        public string contactno { get; set; } //varchar(20),
        public string Event { get; set; } //nvarchar(50),
        public string BlockNo { get; set; } //varchar(20),
        public DateTime BookingDate { get; set; } //datetime,
        public DateTime EventStart { get; set; } //datetime,
        public DateTime EventEnd { get; set; } //datetime,
        public string BookingStatus { get; set; } //varchar(10),
        /// <summary>
        /// EventDays is stored as its own value and is not computed from EventStart and EventEnd
        /// here, so nothing in this class keeps the two in step.
        /// </summary>
        public int EventDays { get; set; } //int,
        public string confirmby_name { get; set; } //varchar(50),
        public DateTime confirmationdt { get; set; } //datetime,
    }
    class ClsEvents
    {
        public string Events { get; set; }
    }
    class ClsAvailability
    {
        public int Counts { get; set; }
    }
}
