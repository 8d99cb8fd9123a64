/*
 * TotalMovement holds one account's totals as text with its movement list, visibility flag and
 * message, and can only be built from a message. TotalMovementModel is one row of value, paid,
 * customer name and discount. GroupedTotalMovementModel is an observable collection of those rows
 * that also carries the account and its totals, so a list can show each account as a group of
 * rows.
 */
using System.Collections.Generic;

namespace Almohaseb3Mobile.Models
{
    public class TotalMovement
    {
        public string Account { get; set; }
        public string TotalValues { get; set; }
        public string TotalPaid { get; set; }
        public string TotalDiscount { get; set; }
        public bool IsVisible { get; set; }
        public List<RemoteBusinessManager.Models.MovementModel> Movements { get; set; }
        public string Msg { get; set; }
        public TotalMovement(string msg){
            Msg = msg;
        }
    }


    public class TotalMovementModel {

        public string Value { get; set; }
        public string Paid { get; set; }
        public string CustomerName { get; set; }
        public string Discount { get; set; }
        
    }
    public class GroupedTotalMovementModel : System.Collections.ObjectModel.ObservableCollection<TotalMovementModel>
    {
        public string Account { get; set; }
        public string TotalValues { get; set; }
        public string TotalPaid { get; set; }
        public string TotalDiscount { get; set; }
    }

}
