/*
 * Plain data object that carries one invoice or item line between the app and its server, with
 * string fields for most values and a Msg field for a status text.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Almohaseb3Mobile.Models;

namespace RemoteBusinessManager
{
    public class Invoice
    {
        
        /// <summary>
        /// Backing fields for the four properties below that are written out in full, and they
        /// behave like auto-properties.
        /// </summary>
        private string supplier, quantity, price, date;

        public Invoice()
        {
        }

        
		
		public string Person_No { get; set; }

		public string PersonName { get; set; }

		public string Item_No { get; set; }

		public string ItemDetails_No { get; set; }

        public string Supplier
        {
            get
            {
                return supplier;
            }
            set
            {
                supplier = value;
            }
        }
        public string Quantity
        {
            get
            {
                return quantity;
            }
            set
            {
                quantity = value;
            }
        }
        public string Price
        {
            get
            {
                return price;
            }
            set
            {
                price = value;
            }
        }
        public string Date
        {
            get
            {
                return date;
            }
            set
            {
                date = value;
            }
        }

		public string Movementrestrictions_No { get; set; }

		public string Purchase_invoice { get; set; }

		/// <summary>
		/// PlaceExchangeNo and PlaceOfferNo are ints, so they default to 0 rather than null when
		/// missing.
		/// </summary>
		public int PlaceExchangeNo { get; set; }

        public string User_No { get; set; }

		public string Computer_Name { get; set; }

		public string PurchasePrice { get; set; }

        public List<ProductUnit> Units { get; set; }

        public string ExpDate { get; set; }

		public string ChargeValue { get; set; }

		/// <summary>
		/// A float kept next to the string ChargeValue, and nothing here keeps the two in step.
		/// </summary>
		public float ChargeValue2 { get; set; }

		public string DeviceID { get; set; }

		public int PlaceOfferNo { get; set; }

		public string Barcode { get; set; }

		public string Msg { get; set; }

		public ObservableCollection<string> SnList { get; set; }

		/// <summary>
		/// Sets only Msg, which leaves every list and string null.
		/// </summary>
		public Invoice(string msg) {
			this.Msg = msg;
		}
	}
}
