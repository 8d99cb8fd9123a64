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
		    productListView.ItemTapped += (sender, item) =>
		    {
			    ((ListView)sender).SelectedItem = null;
		    };
		    // Runs on a worker thread, so GetData starts off the UI thread; only the list
		    // additions are sent back to the main thread.
		    Task.Run(async () => { await GetData(); });
	    }

	    async Task GetData()
	    {
		    productListView.BeginRefresh();
		    await foreach (var p in services.GetExpired())
		    {
			    // AddPerson reads this field, so it must be set before each main-thread call.
			    // Awaiting that call keeps the next item from overwriting it first.
			    product = p;
			    await Device.InvokeOnMainThreadAsync(AddPerson);
		    }
		    productListView.EndRefresh();
		    if (products.Count == 0)
		    {
			    img.IsVisible = true;
		    }
	    }

	    object AddPerson() {
		    products.Add(product);
		    return null;
	    }

	    private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
	    {
		    // While the initial load is still refreshing, the filter is applied without a second
		    // BeginRefresh/EndRefresh pair, which would end the load's refresh indicator early.
		    if (productListView.IsRefreshing)
		    {
			    String keyword = searchBar.Text;
			    if (!keyword.Trim().Equals(""))
				    productListView.ItemsSource = products.Where(s => s.Name.Contains(keyword, StringComparison.OrdinalIgnoreCase));
			    else
				    productListView.ItemsSource = products;
			    return;
		    }

		    productListView.BeginRefresh();
		    String keyword2 = searchBar.Text;
		    if (!keyword2.Trim().Equals(""))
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
		    // Throws when products is empty.
		    productListView.ScrollTo(products[0], ScrollToPosition.Start, false);
	    }

	    private void ScrollBottom(object sender, EventArgs e)
	    {
		    productListView.ScrollTo(products[products.Count-1], ScrollToPosition.End, false);
	    }
    }
}
