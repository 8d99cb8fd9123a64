/*
 * Shows a list of expired products fetched from a web API at a given address, with filtering by
 * name and buttons to jump to either end of the list. The constructor that takes the address
 * builds the service, binds the observable collection to the list view and queues GetData. GetData
 * streams items from the service and adds them one at a time on the main thread through the shared
 * product field. The search handler swaps the list's source between a name filter over that same
 * collection and the collection itself. The scroll handlers work from the collection's first and
 * last items.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using RemoteBusinessManager;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Almohaseb3Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Expired30Page : ContentPage
    {
        /// <summary>
        /// Set only by the constructor that takes an address; the parameterless constructor leaves
        /// it null and starts no load.
        /// </summary>
        WebApiServices services;

        ObservableCollection<ExpiredProduct> products = new ObservableCollection<ExpiredProduct>();

        ExpiredProduct product;

        public Expired30Page()
        {
            InitializeComponent();
        }

        public Expired30Page(string ip)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            services = new WebApiServices(ip);
            productListView.ItemsSource = products;
            // Clearing the selection on every tap means no row stays highlighted.
            productListView.ItemTapped += (sender, args) =>
            {
                ((ListView)sender).SelectedItem = null;
            };
            // Loading is queued on the main thread so the constructor returns immediately and the
            // page can appear while items stream in.
            Device.BeginInvokeOnMainThread(async () => { await GetData(); });
        }

        async Task GetData()
        {
                // The refresh indicator stays on until the whole stream ends, and the search
                // handler reads it to decide whether to start its own refresh.
                productListView.BeginRefresh();
                try
                {
                    await foreach (var p in services.GetExpired30())
                    {
                        // The item is handed to AddProduct through this field because
                        // InvokeOnMainThreadAsync takes a parameterless callback; awaiting it keeps
                        // each add done before the field is overwritten.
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
                // Reached after both a finished and a failed stream; the image shows when no item
                // arrived, whether the result was empty or the error came before the first item.
                productListView.EndRefresh();
                if (products.Count == 0)
                    img.IsVisible = true;
        }

        object AddProduct()
        {
            products.Add(product);
            // The returned value is not used by GetData.
            return null;
        }

        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // While a load is running, the filter is applied without touching the refresh state,
            // so the load's indicator is not ended early.
            if (productListView.IsRefreshing)
            {
                var keyword = searchBar.Text;
                // A blank or whitespace-only keyword brings back the full collection; otherwise
                // "pen" matches both "Pencil" and "PEN" because case is ignored.
                if (!string.IsNullOrWhiteSpace(keyword))
                    productListView.ItemsSource = products.Where(s => s.Name.Contains(keyword, StringComparison.OrdinalIgnoreCase));
                else
                    productListView.ItemsSource = products;
            }
            else
            {
                productListView.BeginRefresh();
                var keyword = searchBar.Text;
                if (!string.IsNullOrWhiteSpace(keyword))
                    productListView.ItemsSource = products.Where(s => s.Name.Contains(keyword, StringComparison.OrdinalIgnoreCase));
                else
                    productListView.ItemsSource = products;
                productListView.EndRefresh();
            }
        }

        private void GoBack(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void ScrollTop(object sender, EventArgs e)
        {
            if (products.Count == 0)
                return;
            // Scrolls to the first item of the full collection, not of the filtered view.
            productListView.ScrollTo(products.ElementAt(0), ScrollToPosition.Start, false);
        }

        private void ScrollBottom(object sender, EventArgs e)
        {
            if (products.Count == 0)
                return;
            // Scrolls to the last item of the full collection, aligned to the bottom edge.
            productListView.ScrollTo(products.ElementAt(products.Count - 1), ScrollToPosition.End, false);
        }
    }
}
