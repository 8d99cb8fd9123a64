/*
 * Collects serial numbers one click at a time into the shared list on PurchasesPage.Instance while
 * counting down the remaining quantity. A caller awaits ReturnPageResult, which completes with
 * that list when the count reaches zero, or with null on cancel.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Almohaseb3Mobile;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
namespace DordeLin {
	
	
	public partial class ProductSerialPopupPage : PopupPage {
		
		private TaskCompletionSource<ObservableCollection<string>> serialsTask = new TaskCompletionSource<ObservableCollection<string>>();

		public ProductSerialPopupPage() {
			this.InitializeComponent();
		}

		public ProductSerialPopupPage(string quantity) {
			this.InitializeComponent();
			this.AddedQuantity.Text = quantity;
			// The list is shared, so serials from earlier entries appear here and count as
			// duplicates.
			this.SnListView.ItemsSource = PurchasesPage.Instance.SnList;
		}

		public Task<ObservableCollection<string>> ReturnPageResult()
		{
			return serialsTask.Task;
		}

		private async void AddSerial_Clicked(object sender, EventArgs e)
		{
			if (this.SerialText.Text ==null || this.SerialText.Text.Trim() =="")
			{
				await DisplayAlert("تنبيه", "يرجى كتابة الرقم المسلسل", "ok");
				return;
			}

			foreach (var item in PurchasesPage.Instance.SnList)
			{
				if (this.SerialText.Text.Trim() == item)
				{
					await DisplayAlert("تنبيه", "هذا الرقم موجود بالفعل", "ok");
					return;
				}
			}
			PurchasesPage.Instance.SnList.Add(this.SerialText.Text.Trim());

			// For example, starting at "3", each accepted serial lowers it, and the third one
			// reaches zero.
			int addedQuantity =int.Parse(this.AddedQuantity.Text);
			addedQuantity--;
			this.AddedQuantity.Text = addedQuantity.ToString();

			if (addedQuantity == 0)
			{
				await PopupNavigation.Instance.PopAsync();
				serialsTask.SetResult(PurchasesPage.Instance.SnList);
			}
		}

		private async void Cancel(object sender, EventArgs e)
		{
			await PopupNavigation.Instance.PopAsync();
			// Null signals cancel, but serials already added stay in the shared list.
			serialsTask.SetResult(null);
		}
	}
}
