/*
 * Popup page that lists the given products, sums their total strings into one figure shown with a
 * suffix, and closes itself by popping the popup stack.
 */
using Rg.Plugins.Popup.Pages;
using RemoteBusinessManager;
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Xamarin.Forms;

namespace Almohaseb3Mobile
{
    public partial class InvoiceDetailsPopupPage : PopupPage
    {
        public InvoiceDetailsPopupPage()
        {
            InitializeComponent();
        }

        public InvoiceDetailsPopupPage(ObservableCollection<Product> products) 
        {
            InitializeComponent();
            ProductListView.ItemsSource = products;

            float sum = 0;


            foreach (Product product in products)
            {
                // Parses each total with the current culture, so a non-numeric total throws; for
                // example "2.5" and "3" sum to 5.5.
                sum += float.Parse(product.Total);
            }

            // "F2" keeps two decimals, so 5.5 shows as "5.50".
            this.TotalText.Text = sum.ToString("F2") + " دينار";
        }

        private void Close(object sender, EventArgs e)
        {
            // Popped with animation; the returned task is not awaited.
            Rg.Plugins.Popup.Services.PopupNavigation
                                   .Instance
                                   .PopAsync(true);
        }
    }
}
