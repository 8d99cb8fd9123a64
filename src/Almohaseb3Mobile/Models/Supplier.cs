/*
 * Holds a supplier's name, person number and invoices, plus a message; the message constructor
 * sets only Msg, leaving Invoices null.
 */
using System.Collections.Generic;

namespace Almohaseb3Mobile.Models
{
    public class Supplier
    {
        public string Name { get; set; }
        public string PersonNo { get; set; }
        public List<RemoteBusinessManager.Invoice> Invoices { get; set; }
        public string Msg { get; set; }

        public Supplier()
        {

        }

        public Supplier(string msg)
        {
            Msg = msg;
        }
    }
}
