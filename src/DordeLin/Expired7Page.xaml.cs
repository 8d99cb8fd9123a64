/*
 * Shows a searchable list of expiring products that are streamed from a web service at a given
 * address. The ip constructor creates the service, binds the list to an observable collection and
 * queues GetData. GetData adds each streamed item to that collection on the main thread, and shows
 * an empty-state image when nothing arrives. The search bar switches the list's source between the
 * full collection and a name filter. The scroll buttons jump to the ends of the full collection.
 */
using Plugin.Connectivity;
using Almohaseb3Mobile;
using RemoteBusinessManager;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DordeLin
{
    public partial class Expired7Page : ContentPage
    {
        private WebApiServices services;
        private ExpiredProduct product;
        ObservableCollection<ExpiredProduct> products = new ObservableCollection<ExpiredProduct>();
        /// <summary>
        /// Only loads the XAML, so no service is created and the list is not bound to the
        /// collection.
        /// </summary>
        public Expired7Page()
        {
            InitializeComponent();
        }

        public Expired7Page(string ip)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            services = new WebApiServices(ip);

            productListView.ItemsSource = products;
            productListView.ItemTapped += (object sender, ItemTappedEventArgs args) =>
            {
                var listView = (ListView)sender;
                // Clearing the selection on each tap keeps a tapped row from staying selected.
                listView.SelectedItem = null;
            };
            // GetData is queued on the main thread, so the constructor returns before loading
            // starts and the list is only touched from that thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await GetData();
            });
        }

        private async Task GetData()
        {
            // Besides showing the indicator, this sets IsRefreshing, which SearchBar_OnTextChanged
            // checks while items are still loading.
            productListView.BeginRefresh();

            try
            {
                await foreach (var item in services.GetExpired7())
                {
                    // The item is parked in a field because AddProduct takes no arguments; awaiting
                    // each add keeps the field from being overwritten before it is read.
                    product = item;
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

            // This check runs after the refresh ends, so the image appears both when the service
            // returns no items and when a failure comes before the first item.
            if (products.Count == 0)
            {
                img.IsVisible = true;
            }
        }

        /// <summary>
        /// Reads the item that GetData stored last, and the caller discards the null result.
        /// </summary>
        private object AddProduct()
        {

            products.Add(product);
            return null;
        }

        void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // During a refresh the source is swapped without starting or ending another refresh,
            // so the loading indicator stays on.
            if (productListView.IsRefreshing)
            {
                var keyword = searchBar.Text;
                if (!string.IsNullOrWhiteSpace(keyword))
                {
                    // Matches the keyword anywhere in the name, ignoring case, so "ab" keeps both
                    // "Tablet" and "ABC".
                    productListView.ItemsSource = (from s in products
                                                   where s.Name.Contains(keyword, StringComparison.OrdinalIgnoreCase)
                                                   select s);
                }
                else
                {
                    // An empty or whitespace-only keyword restores the full collection.
                    productListView.ItemsSource = products;
                }
                return;
            }
            else
            {
                // Outside a load, the swap gets its own refresh, which is ended after the branch.
                productListView.BeginRefresh();
                var keyword = searchBar.Text;
                if (!string.IsNullOrWhiteSpace(keyword))
                {
                    productListView.ItemsSource = (from s in products
                                                   where s.Name.Contains(keyword, StringComparison.OrdinalIgnoreCase)
                                                   select s);
                }
                else
                {
                    productListView.ItemsSource = products;
                }
            }

            productListView.EndRefresh();
        }
        private void GoBack(object sender, EventArgs e)
        {
            // The result is not awaited, so the handler returns before the pop completes.
            Navigation.PopAsync();
        }

        void ScrollTop(object sender, EventArgs e)
        {
            // ScrollTo needs an existing item, so an empty list is skipped; it scrolls by the full
            // list, not the filtered one.
            if (products.Count == 0)
                return;
            productListView.ScrollTo(products[0], ScrollToPosition.Start, false);
        }

        void ScrollBottom(object sender, EventArgs e)
        {
            if (products.Count == 0)
                return;
            // Aligns the last item of the full collection with the bottom of the view.
            productListView.ScrollTo(products[products.Count - 1], ScrollToPosition.End, false);
        }
    }
}
