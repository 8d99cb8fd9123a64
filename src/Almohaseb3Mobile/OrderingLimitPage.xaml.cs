/*
 * Shows the product list passed in by the caller and filters it by name as the search text
 * changes. The full list stays in a field, so each search starts from every product and not from
 * the last result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RemoteBusinessManager;

namespace Almohaseb3Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderingLimitPage : ContentPage
	{
        List<Product> products;
		public OrderingLimitPage()
		{
			InitializeComponent();
		}
        public OrderingLimitPage(List<Product> products)
        {
            InitializeComponent();
            this.products = products;
            productsListView.ItemsSource = products;
            // Clearing the selection after each tap keeps rows from staying highlighted.
            productsListView.ItemSelected += (sender, args) => { ((ListView)sender).SelectedItem = null; };
            Title = "منتجات بلغت حد الطلب" ;

        }
        void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {

            productsListView.BeginRefresh();
            var keyword = searchBar.Text;
            if (!string.IsNullOrWhiteSpace(keyword))
            {


                // Case-insensitive substring match, so "mil" matches "Milk"; FindAll returns a new
                // list and leaves the stored one unchanged.
                productsListView.ItemsSource = products.FindAll(s => s.Name.Contains(keyword, StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                // Empty or whitespace-only text restores the full list.
                productsListView.ItemsSource = products;
            }
            productsListView.EndRefresh();
        }
        private void GoBack(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

    }
}
