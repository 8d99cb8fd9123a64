/*
 * Searches products by name through a remote web API, lists the matches, and opens a tracking page
 * for a match when it is tapped. Typing, or pressing the search button, shows a toast and locks
 * the list in a refreshing state. It then runs SearchProducts on a worker thread, which swaps the
 * results in on the main thread. GetProductsByName is a separate path: it checks connectivity
 * first, then calls ExecuteGetProductByName, which reads a server message, may switch the server
 * address and retries once. Both collections are replaced or reused as the list's source, so which
 * object the list shows changes over time.
 */
namespace Almohaseb3Mobile {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using RemoteBusinessManager;
    using System.Threading;
    using System.Threading.Tasks;
    using Xamarin.Forms.Xaml;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    
    
    public partial class ProductNameTrackPage : ContentPage {
        
        /// <summary>
        /// Static, so one source is shared by every instance of this page. A search cancels it only
        /// if it exists and is not already cancelled.
        /// </summary>
        public static CancellationTokenSource Cts;
        
        /// <summary>
        /// Position in App.activityList whose _IP the tunnel branch reads when it refreshes the
        /// server address.
        /// </summary>
        int index;
        
        ActivityPlace activityPlace;
        
        /// <summary>
        /// Set when the tunnel retry runs. Nothing here resets it, so one page instance retries at
        /// most once over its life.
        /// </summary>
        bool isChecked;
        
        /// <summary>
        /// The list's normal source. SearchProducts replaces the whole object, so the list must be
        /// pointed at it again afterwards.
        /// </summary>
        ObservableCollection<Product> productsList = new ObservableCollection<Product>();
        
        /// <summary>
        /// Shown as the list source while a search loads, and filled by ExecuteGetProductByName.
        /// </summary>
        ObservableCollection<Product> productDetails = new ObservableCollection<Product>();
        
        /// <summary>
        /// Builds only the layout: no list source or tap handler is wired, index stays 0 and
        /// activityPlace stays null.
        /// </summary>
        public ProductNameTrackPage() {
            this.InitializeComponent();
        }
        
        public ProductNameTrackPage(int index, ActivityPlace activityPlace) {
            this.InitializeComponent();
            this.index = index;
            this.activityPlace = activityPlace;
            NavigationPage.SetHasNavigationBar(this, false);
            productsListView.ItemsSource = productsList;
            productsListView.ItemTapped += (sender, args) => {
                ((ListView)sender).SelectedItem = null;
                var item = (Product)args.Item;
                Navigation.PushAsync(new ProductTrackingPage(item));
            };
        }
        
        void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e) {
            // Only clearing text that had two or more characters empties the list. For example
            // "ab" to "" clears it, but "a" to "" does not.
            if (e.NewTextValue == "" && e.OldTextValue.Length > 1 && productsList != null) {
                this.productsList.Clear();
            }
            // Typing starts a search only once the trimmed text has more than two characters, e.g.
            // "ab " does not but "abc" does. A null text counts as empty.
            if (searchBar.Text?.Trim().Length > 2) {
                try {
                    if (Cts != null && !Cts.IsCancellationRequested) {
                        Cts.Cancel();
                    }
                    // The toast stays up for 3000 ms while the search runs.
                    var config = new Acr.UserDialogs.ToastConfig("يرجى الانتظار");
                    config.SetDuration(3000);
                    config.SetBackgroundColor(Xamarin.Forms.Color.FromHex("#039be5"));
                    Acr.UserDialogs.UserDialogs.Instance.Toast(config);
                    // While loading, the list shows productDetails, is disabled and shows the
                    // refresh spinner; SearchProducts undoes all three.
                    productsListView.ItemsSource = productDetails;
                    productsListView.IsEnabled = false;
                    productsListView.BeginRefresh();
                    if (productsList != null) {
                        this.productsList.Clear();
                    }
                    // The query runs off the UI thread so typing stays responsive; SearchProducts
                    // marshals its UI changes back.
                    Task.Run(async () => {
                        await SearchProducts();
                    });
                }
                catch {
                }
            }
        }
        
        private async Task SearchProducts() {
            // The service result replaces productsList rather than filling it, which is why
            // ItemsSource is set again below.
            this.productsList = await new WebApiServices().GetProductsTrackByName(this.searchBar.Text);
            Device.BeginInvokeOnMainThread(() => {
                productsListView.EndRefresh();
                productsListView.IsEnabled = true;
                productsListView.ItemsSource = productsList;
            });
        }
        
        void GoBack(object sender, EventArgs e) {
            this.Navigation.PopAsync();
        }
        
        public async Task GetProductsByName(string name) {
            this.productsListView.IsRefreshing = true;
            // Yields for 100 ms after turning the spinner on and before the connectivity check.
            await Task.Delay(100);
            bool isConnected = await App.IsConnected();
            if (isConnected == false) {
                await DisplayAlert("تنبيه", App.errorMessage, "ok");
                this.productsListView.IsRefreshing = false;
                return;
            }
            else {
                // On success, productDetails is copied into the existing productsList on the main
                // thread, so the list's source object stays the same.
                bool done = await this.ExecuteGetProductByName(name);
                if (done) {
                    Device.BeginInvokeOnMainThread(() => {
                        this.productsList.Clear();
                        foreach (var i in this.productDetails) {
                            this.productsList.Add(i);
                        }
                        this.productsListView.ItemsSource = this.productsList;
                    });
                }
                // Runs straight after the copy is queued, so the spinner may stop before the rows
                // appear.
                this.productsListView.IsRefreshing = false;
            }
        }
        
        /// <summary>
        /// Fetches the items named like name into productDetails. Only the first item's Msg is
        /// inspected, and the checks run in a fixed order, so a message matching several markers
        /// takes the earlier branch. Returns true when no marker matches: data, or no match.
        /// </summary>
        private async Task<bool> ExecuteGetProductByName(string name) {
            this.productDetails = await new WebApiServices().GetProductsTrackByName(name);
            if (this.productDetails == null) {
                await DisplayAlert("Network error", "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                return false;
            }
            else if (productDetails.Count == 0 || productDetails[0].Msg == null) {
                return true;
            }
            else if (productDetails[0].Msg.Contains("Tunnel") && productDetails[0].Msg.Contains("not found")) {
                bool isUpdated = await new WebApiServices().UpdateActivities();
                if (isUpdated) {
                    // For example, if SERVER_ADDRESS is A and the refreshed entry holds B, the
                    // address becomes B and the fetch is retried.
                    if (WebApiServices.SERVER_ADDRESS != App.activityList[index]._IP) {
                        activityPlace._IP = App.activityList[index]._IP;
                        WebApiServices.SERVER_ADDRESS = activityPlace._IP;
                        if (!isChecked) {
                            isChecked = true;
                            return await this.ExecuteGetProductByName(name);
                        }
                        else {
                            await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                            return false;
                        }
                    }
                    else {
                        await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                        return false;
                    }
                }
                else {
                    await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                    return false;
                }
            }
            else if (productDetails[0].Msg.Contains("نسخة غير مرخصة")) {
                await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                return false;
            }
            else if (productDetails[0].Msg.Contains("UPDATE")) {
                await DisplayAlert("تنبيه", "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة", "ok");
                return false;
            }
            else if (productDetails[0].Msg.Contains("EMPTY")) {
                await DisplayAlert("تنبيه", "لايوجد بيانات لهذا المنتج", "ok");
                return false;
            }
            // A message that matches none of the markers is treated as success.
            return true;
        }
        
        /// <summary>
        /// Needs just one non-space character, against more than two when typing, and otherwise
        /// takes the same steps as SearchBar_OnTextChanged.
        /// </summary>
        void searchBar_SearchButtonPressed(object sender, EventArgs e) {
            if (searchBar.Text?.Trim().Length > 0) {
                try {
                    if (Cts != null && !Cts.IsCancellationRequested) {
                        Cts.Cancel();
                    }
                    var config = new Acr.UserDialogs.ToastConfig("يرجى الانتظار");
                    config.SetDuration(3000);
                    config.SetBackgroundColor(Xamarin.Forms.Color.FromHex("#039be5"));
                    Acr.UserDialogs.UserDialogs.Instance.Toast(config);
                    productsListView.ItemsSource = productDetails;
                    productsListView.IsEnabled = false;
                    productsListView.BeginRefresh();
                    if (productsList != null) {
                        this.productsList.Clear();
                    }
                    Task.Run(async () => {
                        await SearchProducts();
                    });
                }
                catch {
                }
            }
        }
    }
}
