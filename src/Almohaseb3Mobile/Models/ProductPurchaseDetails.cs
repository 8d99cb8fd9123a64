/*
 * Describes one purchase detail of a product: quantity and cost as float, expiry date and
 * available quantity as text, and exchange and offer places by number and name.
 */
namespace Almohaseb3Mobile.Models
{
    public class ProductPurchaseDetails
    {
        public int ItemDetailsNo { get; set; }
        public float ItemQuantity { get; set; }
        public float ItemCost { get; set; }    
        public string ExpDate { get; set; }
        public int PlaceExchangeNo { get; set; }
        public string PlaceExchangeName { get; set; }
        public int PlaceOfferNo { get; set; }
        public string PlaceOfferName { get; set; }
        public string AvailableQuantity { get; set; }
    }
}
