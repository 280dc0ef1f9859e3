/*
 * Data shapes for an expense list, one row per expense with its date, payee, remarks, amount and
 * payer, plus a holder for a single net expense total.
 */
using System;

namespace MyResident.AppControls
{
    class ClsExpCollectionList
    {
        public decimal id { get; set; } //int,
        public DateTime expdate { get; set; } //datetime,
        public string payto { get; set; } //varchar(100),
        public string remarks { get; set; } //nvarchar(2048),
        public double amount { get; set; } //: 0
        public decimal paidby { get; set; }
    }
    class ClsExpenseNet
    {
        public double NetAmount { get; set; }
    }
}
