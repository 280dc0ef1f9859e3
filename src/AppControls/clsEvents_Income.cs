/*
 * Plain data holders: one net receipt total as a double, and one progress-bar count as a decimal.
 */
using System;

namespace MyResident.AppControls
{
    class ClsDharmikNetReceived
    {
        public Double NetReceipt { get; set; }
    }
    class ClsPrograssBarCounts
    {
        public decimal counts { get; set; }
    }
}
