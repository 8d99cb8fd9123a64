/*
 * Shows grouped total-movement records in a list, with summary totals and a date title. Both
 * constructors store the page in the static Instance; one binds OperationsPage's shared
 * TotalMovements, the other binds the passed groups and reads the date range from OperationsPage.
 */
using Almohaseb3Mobile.Models;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Almohaseb3Mobile
{
    public partial class TotalMovementDetailsPage : ContentPage
    {
        public static TotalMovementDetailsPage Instance;

        public TotalMovementDetailsPage()
        {
            InitializeComponent();
            Instance = this;
            lstView.ItemsSource = OperationsPage.Instance.TotalMovements;
        }
        public TotalMovementDetailsPage(ObservableCollection<GroupedTotalMovementModel> groups)
        {
            InitializeComponent();
            Instance = this;

            lstView.ItemsSource = groups;
            // Totals come from the first group only, so groups must contain at least one element.
            SetTotals(groups[0].TotalValues, groups[0].TotalPaid, groups[0].TotalDiscount);
            SetDates(OperationsPage.Instance.from, OperationsPage.Instance.to);
        }

        /// <summary>
        /// Clearing the selection on tap keeps the row from staying highlighted.
        /// </summary>
        void ListView_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;

        }
        internal void SetTotals(string totalValues, string totalPaid, string totalDiscounts)
        {
            TotalValues.Text = totalValues;
            TotalPaid.Text = totalPaid;
            TotalDiscounts.Text = totalDiscounts;
        }
        internal void SetDates(string from, string to)
        {
            // Equal dates give a single-date title instead of a range.
            if(from == to)
            {
                Title = from;
                return;
            }
            Title = "من " + from + " الى " + to;
        }
    }
}
