/*
 * Shows the product name strings passed to the constructor in a list view and filters them as the
 * search bar text changes. The constructor's list is kept as the unfiltered source that each
 * search starts from. The back handler pops this page off the navigation stack.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Almohaseb3Mobile
{
    public partial class DischargedProductsPage : ContentPage
    {
        List<String> products;
        public DischargedProductsPage()
        {
            InitializeComponent();
        }

        public DischargedProductsPage(List<String> dischargedProducts)
        {
            InitializeComponent();
            this.products = dischargedProducts;
            productsListView.ItemsSource = dischargedProducts;
            // Clearing the selection after each tap keeps tapped rows from staying highlighted.
            productsListView.ItemTapped += (object sender, ItemTappedEventArgs args) =>
            {
                ((ListView)sender).SelectedItem = null;
            };

        }

        void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            productsListView.BeginRefresh();
            var keyword = searchBar.Text;
          
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                // Case-insensitive substring match, so a keyword of "mil" keeps "Milk".
                productsListView.ItemsSource = products.FindAll(s => s.Contains(keyword, StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                // Empty or whitespace-only text restores the full stored list.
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
