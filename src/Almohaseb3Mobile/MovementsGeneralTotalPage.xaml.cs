/*
 * A Xamarin.Forms page that binds a general-movement view model, starts its load command on
 * construction, and exposes itself through a static field so other code can push three total
 * strings into its labels.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Almohaseb3Mobile.ViewModels;

namespace Almohaseb3Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MovementsGeneralTotalPage : ContentPage
    {

        /// <summary>
        /// Holds the most recently constructed page and stays null until one is created.
        /// </summary>
        public static MovementsGeneralTotalPage Instance;
        public MovementsGeneralTotalPage()
        {
            InitializeComponent();
            Instance = this;
            BindingContext = new GeneralMovementViewModel();
            MovementsListView.ItemTapped += (sender, args) =>
            {
                var listView = (ListView)sender;
                // Clearing the selection stops a tapped row from staying highlighted and lets the
                // same row be tapped again.
                listView.SelectedItem = null;
            };
            var model = BindingContext as BaseViewModel;
            // The load command runs only if the binding context is a BaseViewModel.
            if (model != null)
                model.LoadCommand.Execute(null);

        }
        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var listView = (ListView)sender;
            listView.SelectedItem = null;
        }

        public void SetTotals(string totalValues,string totalPaid,string totalDiscounts)
        {
            TotalValues.Text = totalValues;
            TotalPaid.Text = totalPaid;
            TotalDiscounts.Text = totalDiscounts;
        }
    }
}
