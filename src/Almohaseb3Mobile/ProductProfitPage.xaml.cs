/*
 * Displays a given product list in a page titled with a given date string, clearing each row
 * selection as soon as it happens.
 */
using RemoteBusinessManager;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Almohaseb3Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductProfitPage : ContentPage
    {
        public ProductProfitPage()
        {
            InitializeComponent();
        }
        public ProductProfitPage(List<Product> products, string date)
        {
            InitializeComponent();
            productListView.ItemsSource = products;
            // Resetting SelectedItem right after each pick keeps no row highlighted.
            productListView.ItemSelected += (sender, args) =>
            {
                ((ListView)sender).SelectedItem = null;
            };
            this.Title = date;
        }
    }
}
