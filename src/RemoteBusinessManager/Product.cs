/*
 * Product or stock item as exchanged with the server, with prices, quantities, units, purchase
 * details and serial numbers. Most values are strings, and the two quantity prices are reformatted
 * to three decimals when read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Almohaseb3Mobile;
using Almohaseb3Mobile.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace RemoteBusinessManager
{
	public class Product
	{
		public Product()
		{

		}
		public Product(string msg)
		{
			this.Msg = msg;
		}
		/// <summary>
		/// Cost and charge go through the formatting properties, so they are stored raw and
		/// formatted only when read.
		/// </summary>
		public Product(string name, string cost, string charge)
		{
			this.Name = name;
			this.quantityCost = cost;
			this.quantityCharge = charge;
		}
		private string name, quantity, quantity_Cost, quantity_Charge, msg, unitType,
			outQuantity, itemCost, itemCharge, soldQuantity, supplier, container, expiryDate, sellingPrice;

		private List<ProductQuantityDetails> detailsList;
		private List<Invoice> invoiceList;
		private string returnedQuantity;

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}
		/// <summary>
		/// The stored string is parsed with the current culture and shown with exactly three
		/// decimals. For example, "12.5" reads as "12.500" and "1.23456" as "1.235". A null value
		/// reads as "0.000", and text that is not a number throws FormatException.
		/// </summary>
		public string quantityCost
		{
			get
			{
				return String.Format("{0:0.000}", Convert.ToDouble(quantity_Cost));
			}
			set
			{
				quantity_Cost = value;
			}
		}
		/// <summary>
		/// Formats in the same way as quantityCost.
		/// </summary>
		public string quantityCharge
		{
			get
			{
				return String.Format("{0:0.000}", Convert.ToDouble(quantity_Charge));
			}
			set
			{
				quantity_Charge = value;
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
		public string AvailableQuantity { get; set; }
		public string OverallUnits { get; set; }
		public string Item_Cost { get; set; }
		public string ExpDate { get; set; }
		public string PlaceExchanges { get; set; }
		public string Msg
		{
			get
			{
				return msg;
			}
			set
			{
				msg = value;
			}
		}

		public string UnitType
		{
			get
			{
				return unitType;
			}
			set
			{
				unitType = value;
			}
		}

		public string OutQuantity
		{
			get
			{
				return outQuantity;
			}
			set
			{
				outQuantity = value;
			}
		}

		public string ItemCost
		{
			get
			{
				return itemCost;
			}
			set
			{
				itemCost = value;
			}
		}

		public string SoldQuantity
		{
			get
			{
				return soldQuantity;
			}
			set
			{
				soldQuantity = value;
			}
		}

		public string ItemCharge
		{
			get
			{
				return itemCharge;
			}
			set
			{
				itemCharge = value;
			}
		}

		public string Charge_Value { get; set; }
		public string Charge_Value2 { get; set; }

		public ObservableCollection<string> SnList { get; set; }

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



		public string Container
		{
			get
			{
				return container;
			}
			set
			{
				container = value;
			}
		}

		public string SellingPrice
		{
			get
			{
				return sellingPrice;
			}
			set
			{
				sellingPrice = value;
			}
		}

		public List<ProductQuantityDetails> DetailsList
		{
			get
			{
				return detailsList;
			}
			set
			{
				detailsList = value;
			}
		}
		public List<Invoice> InvoiceList
		{
			get
			{
				return invoiceList;
			}
			set
			{
				invoiceList = value;
			}
		}

		public string ReturnedQuantity
		{
			get
			{
				return returnedQuantity;
			}
			set
			{
				returnedQuantity = value;
			}
		}

		public string ExpiryDate
		{
			get
			{
				return expiryDate;
			}
			set
			{
				expiryDate = value;
			}
		}

		/// <summary>
		/// Scientific_Name and ScientificName are two independent auto-properties and do not share
		/// a value.
		/// </summary>
		public string Scientific_Name { get; set; }

		public string ScientificName { get; set; }

		public string Total { get; set; }

		public string Item_No { get; set; }

		public string ItemDetailsNo { get; set; }

		public bool TypeValidity { get; set; }

		/// <summary>
		/// Newtonsoft.Json neither writes nor reads this flag.
		/// </summary>
		[JsonIgnore]
		public bool ItemSn { get; set; }

		public List<ProductUnit> Units { get; set; }

		public List<ProductPurchaseDetails> PurchaseDetails { get; set; }
		public List<string> ExpDates { get; set; }
		
		public string BuyPrice { get; set; }

		public string Barcode { get; set; }
	}
}
