using Almohaseb3Mobile;
namespace DordeLin {
	
	
	public partial class ProductSerialPopupPage : global::Rg.Plugins.Popup.Pages.PopupPage {
		
		private global::System.Threading.Tasks.TaskCompletionSource<global::System.Collections.ObjectModel.ObservableCollection<string>> quantityTask = new global::System.Threading.Tasks.TaskCompletionSource<global::System.Collections.ObjectModel.ObservableCollection<string>>();

		public ProductSerialPopupPage() {
			this.InitializeComponent();
		}

		public ProductSerialPopupPage(string quantity) {
			this.InitializeComponent();
			this.AddedQuantity.Text = quantity;
			this.SnListView.ItemsSource = PurchasesPage.Instance.SnList;
		}

		public global::System.Threading.Tasks.Task<global::System.Collections.ObjectModel.ObservableCollection<string>> ReturnPageResult()
		{
			return quantityTask.Task;
		}

		private async void AddSerial_Clicked(object sender, global::System.EventArgs e)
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

			int _AddedQuantity =int.Parse(this.AddedQuantity.Text);
			_AddedQuantity--;
			this.AddedQuantity.Text = _AddedQuantity.ToString();

			if (_AddedQuantity == 0)
			{
				await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
				quantityTask.SetResult(PurchasesPage.Instance.SnList);
			}
		}

		private async void Button_Clicked(object sender, global::System.EventArgs e)
		{
			await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
			quantityTask.SetResult(null);
		}
	}
}
