/*
 * Shows one product's stock details in a popup: quantity, units, cost and an origin value, with a
 * list of expiry dates and a list of purchase places. Both lists are paired by position, so
 * tapping a row in either selects the same index in the other and shows that purchase entry's
 * available quantity.
 */
using RemoteBusinessManager;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Almohaseb3Mobile
{
    public partial class ProductDetailsPopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public ProductDetailsPopupPage()
        {
            InitializeComponent();
        }

        public ProductDetailsPopupPage(Product product)
        {
            InitializeComponent();

            // Reads the first purchase entry before any tap, so the product needs at least one
            // PurchaseDetails item.
            QuantityText.Text = product.PurchaseDetails[0].AvailableQuantity;
            UnitsText.Text = product.OverallUnits;
            CostText.Text = product.Item_Cost;

            if (product.ExpDates != null && product.ExpDates.Count > 0)
            {
                ExpiryListView.ItemsSource = product.ExpDates;

                ExpiryListView.ItemTapped += (object sender, ItemTappedEventArgs e) =>
                {
                    int index = e.ItemIndex;

                    // The two lists must line up by position: tapping the second date selects the
                    // second place.
                    PlaceListView.SelectedItem = product.PurchaseDetails[index];
                    QuantityText.Text = product.PurchaseDetails[index].AvailableQuantity;
                };
            }
            else
            {
                ExpiryListView.IsVisible = false;
                ExpiryListView.IsEnabled = false;
            }

            PlaceListView.ItemsSource = product.PurchaseDetails;
            PlaceListView.ItemTapped += (object sender, ItemTappedEventArgs e) =>
            {
                int index = e.ItemIndex;

                // Without expiry dates there is no list to select in, so only the quantity
                // updates.
                if (product.ExpDates != null && product.ExpDates.Count > 0)
                {
                    ExpiryListView.SelectedItem = product.ExpDates[index];
                }
                QuantityText.Text = product.PurchaseDetails[index].AvailableQuantity;
            };

            OriginText.Text = product.OutQuantity;
        }

        private void ProductListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {

        }
    }
}
