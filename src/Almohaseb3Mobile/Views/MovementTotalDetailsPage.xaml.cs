/*
 * Shows the general movement totals page, binding it to a new GeneralMovementViewModel. It clears
 * list selection after each tap, and lets the hardware back button close an open popup before it
 * leaves the page.
 */
using Almohaseb3Mobile.ViewModels;
using Rg.Plugins.Popup.Services;
using RemoteBusinessManager.Models;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Almohaseb3Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MovementTotalDetailsPage : ContentPage
    {
        MovementPopupPage popupView;
        public MovementTotalDetailsPage ()
		{
			InitializeComponent ();
			
			Title = "اجمالي عام الحركة";
			this.BindingContext = new GeneralMovementViewModel();
			// Clearing the selection removes the highlight, so the same row can be tapped again
			// and still raise ItemTapped.
			MovementsListView.ItemTapped += (sender, args) =>
			{
				((ListView)sender).SelectedItem = null;
			};
		}

        public ObservableCollection<MovementModel> Movements { get; }
        /// <summary>
        /// Falls back to normal navigation when no popup is tracked or the popup stack is empty;
        /// otherwise it pops the top popup and returns true, so the page stays.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (popupView == null)
            {
                return base.OnBackButtonPressed();
            }
            var stack = PopupNavigation.Instance.PopupStack;
            if (stack.Count == 0)
            {
                return base.OnBackButtonPressed();
            }

            PopupNavigation.Instance.PopAsync();
            popupView = null;

            return true;
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
    }
}
