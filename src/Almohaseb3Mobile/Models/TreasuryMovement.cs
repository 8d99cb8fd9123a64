/*
 * Records one treasury payment: type, date, account, comment, person and total paid. The only
 * constructor takes a message, so other fields start at default.
 */
using System;

namespace Almohaseb3Mobile.Models
{
    public class TreasuryMovement
    {
        public string Msg { get; set; }
        public string PaymentType { get; set; }
        public DateTime DatePaid { get; set; }
        public string AccountName { get; set; }
        public string Comment { get; set; }
        public string PersonName { get; set; }
        public string TotalPaid { get; set; }
        public TreasuryMovement(string msg)
        {
            Msg = msg;
        }
    }
}
