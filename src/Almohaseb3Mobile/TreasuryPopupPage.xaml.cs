/*
 * Shows a popup for choosing a date or a date range and a user, then asks OperationsPage to load
 * treasury movements for them. The constructor fills the picker from
 * OperationsPage.Instance.ReportUsers, and a picker index maps back into that list to set
 * personNo. ShowTreasuries closes the popup before it starts the load.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Almohaseb3Mobile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TreasuryPopupPage : PopupPage
	{
		public TreasuryPopupPage()
		{
			InitializeComponent();
			// Adds an "all users" entry with Person_No "0" at index 0 of the shared ReportUsers
			// list, so picker indexes line up with that list; it is fetched anew before each popup.
			OperationsPage.Instance.ReportUsers.Insert(0, new RemoteBusinessManager.Person
			{
				Name = "كل المستخدمين",
				Person_No = "0"
			});
			foreach (var item in OperationsPage.Instance.ReportUsers)
			{
				usernames.Add(item.Name);
			}
			UserPicker.ItemsSource = usernames;
			UserPicker.SelectedIndex = 0;
			UserPicker.SelectedIndexChanged += (sender, args) =>
			{
				var selectedIndex = ((Picker)sender).SelectedIndex;
				// This reads Person_No at the same index in ReportUsers, so usernames and that
				// list must stay in the same order; index 0 gives "0".
				personNo = OperationsPage.Instance.ReportUsers[selectedIndex].Person_No;
			};
		}
		List<string> usernames = new List<string>();
		/// <summary>
		/// "0" matches the default SelectedIndex of 0, the all-users entry, until the picker
		/// changes.
		/// </summary>
		string personNo = "0";
		public async void ShowTreasuries(object sender, EventArgs e)
		{
			await PopupNavigation.Instance.PopAsync();
			if (dateSwitch.IsToggled)
			{
				await OperationsPage.Instance.GetTreasuriesMovements(dateFromPicker.Date.ToShortDateString(), dateToPicker.Date.ToShortDateString(), personNo);
			}
			else
			{
				// With the range switch off, the start date is passed as both ends, so only that
				// one day is searched.
				await OperationsPage.Instance.GetTreasuriesMovements(dateFromPicker.Date.ToShortDateString(), dateFromPicker.Date.ToShortDateString(), personNo);
			}

		}
		private void Handle_Toggled(object sender, ToggledEventArgs e)
		{
			// When the range switch is on, the end date is shown and the first date becomes the
			// start of the range.
			if (dateSwitch.IsToggled)
			{
				dateToLabel.IsVisible = true;
				dateToPicker.IsVisible = true;
				dateLabel.Text = "من تاريخ:";
			}
			else
			{
				dateToLabel.IsVisible = false;
				dateToPicker.IsVisible = false;
				dateLabel.Text = "تاريخ البحث:";
			}
		}
	}
}
