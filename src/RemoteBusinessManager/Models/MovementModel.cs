/*
 * Data object for one account or sales movement row, with every value held as a string.
 */
namespace RemoteBusinessManager.Models
{
    public class MovementModel
    {
        public string Msg {
            get;set;
        }

        public MovementModel() { }

		/// <summary>
		/// Fills only Msg and leaves all other fields null.
		/// </summary>
		public MovementModel(string msg)
		{
			this.Msg = msg;
		}


        public string Value { get; set; }
        public string Paid { get; set; }
        public string Date { get; set; }
        public string Username { get; set; }
        public string CustomerName { get; set; }
        public string MovementNumber { get; set; }
        public string ProductName { get; set; }
        public string AccountName { get; set; }
        public string Discount { get; set; }
        public string SoldQuantity { get; set; }
        public string PersonName { get; set; }
        public string Total { get; set; }
        public string ChargeValue { get; set; }
        public string Barcode { get; set; }
    }
}
