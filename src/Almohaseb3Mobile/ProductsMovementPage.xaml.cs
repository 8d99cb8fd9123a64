using System.Collections.Generic;
using Almohaseb3Mobile.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Almohaseb3Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductsMovementPage : ContentPage
    {
        public ProductsMovementPage()
        {
            InitializeComponent();
        }
        public ProductsMovementPage(List<ProductMovement> movements)
        {
            InitializeComponent();

            // Equal from and to strings mean a single-day query, so the title shows only that
            // date.
            if (OperationsPage.Instance.from == OperationsPage.Instance.to)
            {
                Title = OperationsPage.Instance.from;
            }
            else
            {
                Title = "من "+OperationsPage.Instance.from+"الى "+OperationsPage.Instance.to;

            }

            ProductListView.ItemsSource = movements;

            // Money is summed as decimal, so amounts with cents add up exactly.
            decimal total = 0;
            foreach (var movement in movements)
            {
                // decimal.Parse uses the app's en-US culture and throws on null or non-numeric
                // TotalValue, so one bad row stops the page from opening.
                total += decimal.Parse(movement.TotalValue);
            }

            TotalValues.Text = total.ToString();
        }
        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Deselect Item
            ((ListView)sender).SelectedItem = null;
        }

    }
}
