/*
 * One summary row per function: name, description, the two person counts, total income and the
 * number of receipts.
 */
using System;

namespace MyResident
{
    class ClsFestivalSummary
    {
        public string funcname { get; set; }
        public string description { get; set; }
        public decimal person { get; set; } //int,
        public decimal persons_fast { get; set; } //int,
        public Double totalincome { get; set; }
        public int receipts { get; set; } //int,
    }
}
