/*
 * Lists products in a popup. Tapping a row closes the popup and passes that row's position back to
 * the tracking page, which selects and shows the matching entry.
 */
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using RemoteBusinessManager;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Almohaseb3Mobile{
    public partial class ProductDatesPopupPage : PopupPage{
        
        public ProductDatesPopupPage()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Only this constructor wires up tapping. The parameterless one shows an empty, inert
        /// list.
        /// </summary>
        public ProductDatesPopupPage(ProductTrackingPage page,List<Product> products)
        {
            InitializeComponent();
            ProductListView.ItemsSource = products;

            ProductListView.ItemTapped += (object sender, ItemTappedEventArgs args) =>
            {
                var listView = (ListView)sender;
                
                // Clearing the selection removes the row highlight.
                listView.SelectedItem = null;
                PopupNavigation.Instance.PopAsync();
                // The page receives the row's index in products, not the product itself.
                page.SetPickerIndex(args.ItemIndex);
                page.ShowData(args.ItemIndex);
            };
            
            
            
        }
    }
}
