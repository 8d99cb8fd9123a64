/*
 * Shows a paged list of products and their available quantities, loaded from a remote service,
 * with endless scrolling and a name search. The constructor binds the first page and hooks
 * ItemAppearing so that reaching the last row asks for the next page. That request goes through
 * the full-list path or the search path, depending on isByName. Both paths share rangeList,
 * currentIndex and isRange: a fetch helper fills rangeList and reports success, then its caller
 * appends the page to products. Search text changes restart at index 0, and clearing the search
 * restores products from temp and the saved index.
 */
using System;
using System.Collections.ObjectModel;
using RemoteBusinessManager;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Net.Http;
using Almohaseb3Mobile.ViewModels;
using Acr.UserDialogs;
using Plugin.Connectivity;

namespace Almohaseb3Mobile
{
    public partial class AvailableQuantityPage : ContentPage
    {
        PopupPage popupView;
        /// <summary>
        /// Holds the page most recently returned by either fetch helper; callers read it only after
        /// the helper has returned true.
        /// </summary>
        public ObservableCollection<Product> rangeList;
        WebApiServices services;
        /// <summary>
        /// The getter casts BindingContext, so reading it throws if the context is not a
        /// ProductsGroupViewModel.
        /// </summary>
        ProductsGroupViewModel ViewModel { get { return (ProductsGroupViewModel)BindingContext; } set { BindingContext = value; } }


        /// <summary>
        /// The collection bound to the list view; the constructor below replaces this instance with
        /// the caller's range.
        /// </summary>
        ObservableCollection<Product> products = new ObservableCollection<Product>();
        public ObservableCollection<Product> temp = new ObservableCollection<Product>();

        Product product;

        /// <summary>
        /// Static, so these two sources are shared by every instance of this page.
        /// </summary>
        public static CancellationTokenSource CtsRange;
        public static CancellationTokenSource Cts;



        /// <summary>
        /// Only builds the UI; services, the bound list and the scroll handlers are set up by the
        /// other constructor.
        /// </summary>
        public AvailableQuantityPage()
        {
            InitializeComponent();

        }
      
        /// <summary>
        /// place._IP is the address the WebApiServices instance is built with. range is bound as
        /// is, not copied, so pages appended later also show up in the caller's collection.
        /// </summary>
        public AvailableQuantityPage(ActivityPlace place,ObservableCollection<Product> range)
        {
            InitializeComponent();
            services = new WebApiServices(place._IP);
            NavigationPage.SetHasNavigationBar(this, false);

            products = range;
            // temp holds the unfiltered list from the first page on, so clearing a search restores
            // it even when no further page loads.
            temp = new ObservableCollection<Product>(range);
            productListView.ItemsSource = products;

         
            // Clearing the selection right away keeps a tapped row from staying highlighted.
            productListView.ItemTapped += (sender, args) =>
            {
                var listView = (ListView)sender;
                listView.SelectedItem = null;
            };

            productListView.ItemAppearing += async (sender, args) =>
            {
                if (products != null)
                {
                    // For example, with 20 products the row at index 19 appearing gives
                    // currentIndex 19; after the increment below it becomes 20, the offset sent
                    // for the next page.
                    currentIndex = products.IndexOf((Product)args.Item);
                    // isRange is set while a page is loading, so the last item appearing again
                    // meanwhile does not ask for the same page twice.
                    if (currentIndex == (products.Count - 1) && !isRange)
                    {
                        currentIndex++;
                        // Saved so that clearing the search box can restore this offset.
                        currentTempIndex = currentIndex;
                        isRange = true;
                        Refresher.IsVisible = true;
                        Refresher.IsRunning = true;
                        // While a search is active, scrolling to the end loads the search's
                        // next page instead of paging the full list.
                        if (isByName)
                            await GetAvailableRangeByName(keyword);
                        else
                            await GetAvailableRange();
                    }

                }

            };


      
        }

        int currentIndex;
        int currentTempIndex;
        bool isRange;
        bool isByName;
        String keyword;
        /// <summary>
        /// Loads the next page of the full list at currentIndex. On success it appends the page to
        /// products and then rebuilds temp from products. Whatever the outcome of the fetch, it
        /// then hides the spinner and clears isRange.
        /// </summary>
        async Task GetAvailableRange()
        {
            // Only the static CtsRange field is cancelled here; no request in this page is started
            // with its token.
            if (CtsRange != null)
                if (!CtsRange.IsCancellationRequested)
                    CtsRange.Cancel();

            bool isConnected = await App.IsConnected();

            if (!isConnected)
            {
                isRange = false;
                await DisplayAlert("تنبيه", App.errorMessage, "ok");
                return;
            }
            bool result = await ExecuteGetAvailableRange();
            if (result)
            {
                // temp is cleared and refilled from the whole products list rather than appended
                // to, so it ends equal to products. For example, 20 shown plus a page of 20 leaves
                // temp with 40.
                temp.Clear();
                foreach (Product p in rangeList)
                    products.Add(p);
                foreach (Product p in products)
                    temp.Add(p);

            }


            Refresher.IsRunning = false;
            Refresher.IsVisible = false;
            isRange = false;
        }

        /// <summary>
        /// Allows a single retry after a tunnel error. Nothing in this page resets it, so after one
        /// retry later tunnel errors go straight to the alert.
        /// </summary>
        bool isChecked;
        /// <summary>
        /// Fetches one page into rangeList and returns true only when it holds data. A null result
        /// means the request failed and shows a toast. An empty list means there is nothing more to
        /// load and returns false quietly. A non-null Msg on the first item means the server sent a
        /// message instead of products.
        /// </summary>
        async Task<bool> ExecuteGetAvailableRange()
        {

            rangeList = await services.GetAvailableQuantityRange(currentIndex);
            if (rangeList == null)
            {
                ToastConfig toastConfig = new ToastConfig("حدث خطأ أثناء الاتصال بالمنظومة");
                toastConfig.SetDuration(800);
                toastConfig.SetBackgroundColor(Xamarin.Forms.Color.FromHex("#800080"));
                UserDialogs.Instance.Toast(toastConfig);
                return false;
            }


            if (rangeList.Count == 0)
            {
              
                return false;
            }
            else if (rangeList[0].Msg != null)
            {
                // On a tunnel error the activity list is refreshed. If the entry at
                // ProductControlPage.index now has a different IP, the shared static
                // SERVER_ADDRESS is switched and the fetch is retried once. Otherwise an alert is
                // shown.
                if (rangeList[0].Msg.Contains("Tunnel") && rangeList[0].Msg.Contains("not found"))
                {
                    if (await services.UpdateActivities())
                    {
                        if (WebApiServices.SERVER_ADDRESS != App.activityList[ProductControlPage.index]._IP)
                        {
                            WebApiServices.SERVER_ADDRESS = App.activityList[ProductControlPage.index]._IP;
                            if (!isChecked)
                            {
                                isChecked = true;
                                return await ExecuteGetAvailableRange();
                            }
                            else
                            {
                                await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                                return false;
                            }
                        }
                        else
                        {
                            await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                            return false;
                        }
                    }
                    else
                    {
                        ToastConfig toastConfig = new ToastConfig("حدث خطأ أثناء التحديث");
                        toastConfig.SetDuration(800);
                        toastConfig.SetBackgroundColor(Xamarin.Forms.Color.FromHex("#800080"));
                        UserDialogs.Instance.Toast(toastConfig);
                        return false;
                    }

                }

                else if (rangeList[0].Msg.Contains("نسخة غير مرخصة"))
                {
                    await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                    return false;

                }
                // Any other server message gives false without telling the user.
                return false;
            }

            return true;
        }
        /// <summary>
        /// The keyword parameter hides the keyword field; the scroll handler passes the field in,
        /// and the search box passes its current text.
        /// </summary>
        public async Task GetAvailableRangeByName(String keyword)
        {
            if (Cts != null)
                if (!Cts.IsCancellationRequested)
                    Cts.Cancel();

            bool isConnected = await App.IsConnected();

            if (!isConnected)
            {
                isRange = false;
                await DisplayAlert("تنبيه", App.errorMessage, "ok");
                return;
            }
            bool result = await ExecuteGetAvailableRangeByName(keyword);
            if (result)
            {
                // Binds a fresh collection if products is null, so the appends below have a
                // target.
                if (products == null)
                {
                    products = new ObservableCollection<Product>();
                    productListView.ItemsSource = products;
                }
                // A new search (index 0) replaces the whole list and its later pages are
                // appended; temp is left unchanged so the unfiltered list stays available.
                if (currentIndex == 0)
                    products.Clear();
                foreach (Product p in rangeList)
                    products.Add(p);

            }

            Refresher.IsRunning = false;
            Refresher.IsVisible = false;
            isRange = false;

        }
        /// <summary>
        /// Works like ExecuteGetAvailableRange, but sends the keyword together with currentIndex.
        /// The single retry reuses the same keyword.
        /// </summary>
        async Task<bool> ExecuteGetAvailableRangeByName(String keyword)
        {
            rangeList = await services.GetAvailableRangeByName(keyword, currentIndex);
            if (rangeList == null)
            {
                ToastConfig toastConfig = new ToastConfig("حدث خطأ أثناء الاتصال بالمنظومة");
                toastConfig.SetDuration(800);
                toastConfig.SetBackgroundColor(Xamarin.Forms.Color.FromHex("#800080"));
                UserDialogs.Instance.Toast(toastConfig);
                return false;
            }
            // On an empty page the caller skips its clear and append, so for a new search that
            // finds nothing the list keeps what it showed before.
            if (rangeList.Count == 0)
            {
               
                return false;
            }
            else if (rangeList[0].Msg != null)
            {
                if (rangeList[0].Msg.Contains("Tunnel") && rangeList[0].Msg.Contains("not found"))
                {
                    if (await services.UpdateActivities())
                    {
                        if (WebApiServices.SERVER_ADDRESS != App.activityList[ProductControlPage.index]._IP)
                        {
                            WebApiServices.SERVER_ADDRESS = App.activityList[ProductControlPage.index]._IP;
                            if (!isChecked)
                            {
                                isChecked = true;
                                return await ExecuteGetAvailableRangeByName(keyword);
                            }
                            else
                            {
                                await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                                return false;
                            }
                        }
                        else
                        {
                            await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                            return false;
                        }
                    }
                    else
                    {
                        ToastConfig toastConfig = new ToastConfig("حدث خطأ أثناء التحديث");
                        toastConfig.SetDuration(800);
                        toastConfig.SetBackgroundColor(Xamarin.Forms.Color.FromHex("#800080"));
                        UserDialogs.Instance.Toast(toastConfig);
                        return false;
                    }

                }

                else if (rangeList[0].Msg.Contains("نسخة غير مرخصة"))
                {
                    await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                    return false;

                }
                return false;
            }

            return true;
        }


        /// <summary>
        /// Every text change starts its own request. BeginRefresh and EndRefresh bracket the whole
        /// update, and EndRefresh runs after the awaited search has finished.
        /// </summary>
        public async void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            productListView.BeginRefresh();
            // Resetting to 0 makes GetAvailableRangeByName treat this as a new search and replace
            // the list instead of appending to it.
            currentIndex = 0;
            var text = searchBar.Text;
            // searchBar.Text can be null when the bar is cleared; it counts as empty.
            if (!string.IsNullOrWhiteSpace(text))
            {
                isByName = true;
                keyword = text;

                await GetAvailableRangeByName(text);
            }
            else
            {
                products.Clear();
                foreach (Product p in temp)
                    products.Add(p);
                // Restores the offset saved when the last page was requested, so scrolling
                // afterwards continues from there.
                currentIndex = currentTempIndex;
                productListView.ItemsSource = products;
                isByName = false;
            }
            productListView.EndRefresh();
        }

        void GoBack(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        /// <summary>
        /// ScrollTo needs an item, so an empty or null list is skipped.
        /// </summary>
        void ScrollTop(object sender, EventArgs e)
        {
            if (products != null && products.Count > 0)
                productListView.ScrollTo(products[0], ScrollToPosition.Start, false);
        }
        void ScrollBottom(object sender, EventArgs e)
        {
            if (products != null && products.Count > 0)
                productListView.ScrollTo(products[products.Count - 1], ScrollToPosition.End, false);
        }


        /// <summary>
        /// If a popup is open, the back button closes it and returns true, which stops the page
        /// from being popped. With no popup recorded or none on the stack, the default back
        /// navigation runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (popupView == null)
                return base.OnBackButtonPressed();
            else if (PopupNavigation.Instance.PopupStack.Count == 0)
                return base.OnBackButtonPressed();

            PopupNavigation.Instance.PopAsync(true);
            popupView = null;
            return true;
        }
    }
}
