/*
 * Holds one description and numeric value pair, one row of an analysis result.
 */
using System;

namespace MyResident
{
    class ClsFesticalAnalysis
    {
        public string description { get; set; }
        public Double value { get; set; }
    }
}
