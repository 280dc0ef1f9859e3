/*
 * Data shapes for complaints and reviews. A complaint row is keyed by ID and MemberID and carries
 * the block, registration date, category, status text and notes. A review row carries the member,
 * block, date, type and review text. Each has a one-field holder used for lists of categories or
 * types.
 */
using System;

namespace MyResident
{
    class ClsComplain
    {
        public int ID { get; set; } //int,
        public int MemberID { get; set; } //int,
        public string BlockNo { get; set; } //varchar(20),
        public DateTime RegDate { get; set; } //datetime,
        public string CompFor { get; set; } //nvarchar(1),
        public string CompStatus { get; set; }
        public string Remarks { get; set; } //nvarchar(256)
        public string Note { get; set; }
    }
    class ClsCompType
    {
        public string Compfor { get; set; }
    }

    class ClsReview
    {
        public decimal id { get; set; } //int,
        public decimal memberid { get; set; } //int,
        public string membername { get; set; } //varchar(50),
        public string blockno { get; set; } //varchar(50),
        public DateTime review_date { get; set; } //datetime,
        public string review_type { get; set; } //varchar(50),
        public string review { get; set; } //nvarchar(2048)
    }
    class ClsReviewType
    {
        /// <summary>
        /// Shares the property name Compfor with ClsCompType, so code that reads either list by
        /// property name uses the same name for both.
        /// </summary>
        public string Compfor { get; set; }
    }
}
