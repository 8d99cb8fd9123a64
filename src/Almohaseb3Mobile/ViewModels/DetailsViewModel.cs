/*
 * Exposes the quantity, container and cost text of a ProductQuantityDetails for binding; each
 * property reads the wrapped object at access time, so a null details fails on first read.
 */
using System.Net.Http;
using Xamarin.Forms;

namespace Almohaseb3Mobile.ViewModels
{
    public class DetailsViewModel 
    {
        ProductQuantityDetails details;
       
       
        public DetailsViewModel(ProductQuantityDetails details)
        {
            this.details = details;
        }
        public string CurrentQuantity => details.CurrentQuantity;
        public string Container => details.Container;             
        public string CurrentCost => details.CurrentCost;
    }
}
