using Almohaseb3Mobile.Models;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Almohaseb3Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TreasuryMovementsPage : ContentPage
    {
        public TreasuryMovementsPage()
        {
            InitializeComponent();
        }

        public TreasuryMovementsPage(List<TreasuryMovement> movements)
        {
            InitializeComponent();
            // Equal from and to strings mean a single day, so the title shows only that date.
            if (OperationsPage.Instance.from == OperationsPage.Instance.to)
            {
                this.Title = OperationsPage.Instance.from;
            }
            else
            {
                this.Title = "من " + OperationsPage.Instance.from + "الى " + OperationsPage.Instance.to;

            }
            MovementsListView.ItemsSource = movements;

            // Money is summed as decimal, so amounts with cents add up exactly.
            decimal sum = 0;
            foreach (var item in movements)
            {
                // decimal.Parse follows the app's en-US culture and throws on a null or non-numeric
                // TotalPaid, aborting page construction.
                sum += decimal.Parse(item.TotalPaid);

            }
            // An empty list shows 0.
            TotalValues.Text = sum.ToString();
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            (sender as ListView).SelectedItem = null; // de-select the row
        }
    }
}
