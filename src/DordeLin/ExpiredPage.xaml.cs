/*
 * Builds a page that lists expired products fetched through a WebApiServices created from the
 * given address, adds each one to the on-screen list as it arrives, and lets the user filter by
 * name, scroll to either end, or go back. The address constructor starts the load. GetData passes
 * each item to AddProduct through the shared product field, then shows an image if nothing was
 * added.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Almohaseb3Mobile;
using RemoteBusinessManager;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DordeLin
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpiredPage
    {
	    private WebApiServices services;
	    /// <summary>
	    /// Bound as the list's ItemsSource, so each Add shows up in the list while loading
	    /// continues.
	    /// </summary>
	    private ObservableCollection<ExpiredProduct> products = new ObservableCollection<ExpiredProduct>();
	    private ExpiredProduct product;
	    public ExpiredPage ()
	    {
		    InitializeComponent();
	    }

	    public ExpiredPage(String ip)
	    {
		    InitializeComponent();
		    NavigationPage.SetHasNavigationBar(this, false);
		    services = new WebApiServices(ip);
		    productListView.ItemsSource = products;
		    // Clearing the selection on tap keeps rows from staying highlighted.
		    productListView.ItemTapped += (sender, args) =>
		    {
			    ((ListView)sender).SelectedItem = null;
		    };
		    // Queued on the main thread, so the constructor returns first and GetData only
		    // touches the list from that thread.
		    Device.BeginInvokeOnMainThread(async () => { await GetData(); });
	    }

	    async Task GetData()
	    {
		    productListView.BeginRefresh();
		    try
		    {
			    await foreach (var p in services.GetExpired())
			    {
				    // AddProduct reads this field, so it must be set before each main-thread call.
				    // Awaiting that call keeps the next item from overwriting it first.
				    product = p;
				    await Device.InvokeOnMainThreadAsync(AddProduct);
			    }
		    }
		    catch (Exception)
		    {
			    // A failed load ends the refresh like an empty one, after saying so.
			    var toast = new Acr.UserDialogs.ToastConfig("حدث خطأ أثناء الاتصال بالمنظومة");
			    toast.SetDuration(800);
			    toast.SetBackgroundColor(Color.FromHex("#800080"));
			    Acr.UserDialogs.UserDialogs.Instance.Toast(toast);
		    }
		    productListView.EndRefresh();
		    // This check runs after the catch, so the empty-state image also shows when the load
		    // failed before any item arrived.
		    if (products.Count == 0)
		    {
			    img.IsVisible = true;
		    }
	    }

	    /// <summary>
	    /// Returning a value lets this method group be passed to InvokeOnMainThreadAsync as a
	    /// function.
	    /// </summary>
	    object AddProduct() {
		    products.Add(product);
		    return null;
	    }

	    private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
	    {
		    // While a load is running, only the source is swapped, so GetData's EndRefresh stays
		    // the one that ends the refresh.
		    if (productListView.IsRefreshing)
		    {
			    String keyword = searchBar.Text;
			    if (!string.IsNullOrWhiteSpace(keyword))
				    productListView.ItemsSource = products.Where(s => s.Name.Contains(keyword, StringComparison.OrdinalIgnoreCase));
			    else
				    productListView.ItemsSource = products;
			    return;
		    }

		    productListView.BeginRefresh();
		    String keyword2 = searchBar.Text;
		    if (!string.IsNullOrWhiteSpace(keyword2))
			    productListView.ItemsSource = products.Where(s => s.Name.Contains(keyword2, StringComparison.OrdinalIgnoreCase));
		    else
			    productListView.ItemsSource = products;
		    productListView.EndRefresh();
	    }


	    private void GoBack(object sender, EventArgs e)
	    {
		    Navigation.PopAsync();
	    }

	    private void ScrollTop(object sender, EventArgs e)
	    {
		    // An empty list has no item to scroll to.
		    if (products.Count == 0)
			    return;
		    productListView.ScrollTo(products[0], ScrollToPosition.Start, false);
	    }

	    private void ScrollBottom(object sender, EventArgs e)
	    {
		    if (products.Count == 0)
			    return;
		    productListView.ScrollTo(products[products.Count-1], ScrollToPosition.End, false);
	    }
    }
}
