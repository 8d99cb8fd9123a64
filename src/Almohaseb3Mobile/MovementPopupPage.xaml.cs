/*
 * Popup page that lists movement records and totals their Value and Paid amounts. The
 * parameterless constructor only builds the UI; the collection constructor also binds the list and
 * fills the two total labels.
 */
using RemoteBusinessManager.Models;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Almohaseb3Mobile
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MovementPopupPage : PopupPage
    {
        public MovementPopupPage()
        {
            InitializeComponent();

        }

        public MovementPopupPage(ObservableCollection<MovementModel> details)
        {
            InitializeComponent();

            movementsListView.ItemsSource = details;
            // Clearing SelectedItem on every tap keeps rows from staying highlighted, so the list
            // stays display-only.
            movementsListView.ItemTapped += (sender, args) => { ((ListView)sender).SelectedItem = null; };

            // Money is summed as decimal, so amounts with cents add up exactly.
            decimal totalValue = 0, totalPaid = 0;
            foreach (var item in details)
            {
                // Blank or whitespace-only amounts are skipped; other text goes to decimal.Parse.
                // For example, values "10.5", "" and "4" total 14.5.
                if (!item.Value.Trim().Equals(""))
                {


                    totalValue += decimal.Parse(item.Value);
                }
                if (!item.Paid.Trim().Equals(""))
                {

                    totalPaid += decimal.Parse(item.Paid);
                }
            }

            // decimal.ToString uses the current culture's formatting.
            valueLabel.Text = totalValue.ToString()+" دينار";
            paidLabel.Text = totalPaid.ToString()+" دينار";
        }

    }
}
