/*
 * Lists movement records in a page, clears the list's selection after each tap, and shows a tapped
 * label's text in an alert.
 */
using System;
using System.Collections.ObjectModel;
using RemoteBusinessManager.Models;
using Almohaseb3Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Almohaseb3Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MovementDetailsPage : ContentPage
    {
        public MovementDetailsPage()
        {
            InitializeComponent();
        }

        public MovementDetailsPage(ObservableCollection<MovementModel> movements)
        {
            InitializeComponent();
            movementsListView.ItemsSource = movements;
            // Resetting SelectedItem right after a tap stops rows from staying highlighted, so a
            // row can be tapped again.
            movementsListView.ItemTapped += (sender, args) => ((ListView)sender).SelectedItem = null;
        }

        private void ExtendedLabel_Clicked(object sender, EventArgs e)
        {
            ExtendedLabel item = sender as ExtendedLabel;
            // Senders that are not an ExtendedLabel are ignored.
            if (item != null)
            {
                DisplayAlert("تنبيه", item.Text, "ok");
            }
        }
    }
}
