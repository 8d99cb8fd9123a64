/*
 * Serves a product-monitoring menu for one activity place. Each button handler shows a loading
 * overlay, checks connectivity, fetches a product report from the remote service and opens a
 * detail page when it succeeds. All handlers share one recovery path: when the first returned item
 * carries a tunnel "not found" message, the page calls UpdateActivities, reads the refreshed
 * address at the static index in App.activityList, and points both activityPlace and the static
 * WebApiServices.SERVER_ADDRESS at it. The two Execute helpers retry once on their own, guarded by
 * isChecked. The expiry and order-limit handlers ask the user first and stop after the refresh.
 */
using Acr.UserDialogs;
using DordeLin;
using RemoteBusinessManager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Almohaseb3Mobile
{
    public partial class ProductControlPage : ContentPage
    {
        /// <summary>
        /// Filled by ExecuteDischargedProducts and handed to DischargedProductsPage; server errors
        /// arrive as text in its first element rather than as a null list.
        /// </summary>
        private List<string> products;
        /// <summary>
        /// Position of this page's activity in App.activityList. It is static, so all instances
        /// share it, and each call to the two-argument constructor overwrites it.
        /// </summary>
        public static int index;
        /// <summary>
        /// Guards the single automatic retry after an address refresh. This page only ever
        /// sets it to true, so after one retry on this page instance, any later tunnel error goes
        /// straight to the offline alert.
        /// </summary>
        private bool isChecked;
        private ActivityPlace activityPlace = new ActivityPlace();
        private WebApiServices services = new WebApiServices();
        private Product product;
        private List<Product> pList = new List<Product>();
        /// <summary>
        /// Result of ExecuteGetAvailableQuantity, passed on to AvailableQuantityPage; errors are
        /// signalled through the Msg of its first element.
        /// </summary>
        private ObservableCollection<Product> productsRange;

        /// <summary>
        /// Leaves activityPlace as a fresh ActivityPlace and changes neither the static index nor
        /// the server address.
        /// </summary>
        public ProductControlPage()
        {
            InitializeComponent();
        }

        public ProductControlPage(ActivityPlace activity, int index)
        {
            InitializeComponent();

            ProductControlPage.index = index;
            Title = "مراقبة الأصناف";

            activityPlace = activity;
            // SERVER_ADDRESS is static, so from here every WebApiServices call, on this page or
            // any other, targets this activity's IP.
            WebApiServices.SERVER_ADDRESS = activity._IP;
        }

        /// <summary>
        /// Returns true only when the list is non-null and non-empty and its first entry matches
        /// neither the licence text nor the tunnel error. Every other outcome is reported to the
        /// user here, and false is returned so the caller does not navigate.
        /// </summary>
        private async Task<bool> ExecuteDischargedProducts()
        {
            products = await services.GetDischargedProducts();
            // A null list means the request itself failed, as opposed to an empty result.
            if (products == null)
            {
                await DisplayAlert("Network error",
                    "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                return false;
            }
            if (products.Count == 0)
            {
                ToastConfig toastConfig = new ToastConfig("لا يوجد بيانات حاليا");
                toastConfig.SetDuration(1500);
                toastConfig.SetBackgroundColor(System.Drawing.Color.FromArgb(3, 155, 229));
                UserDialogs.Instance.Toast(toastConfig);
                return false;
            }
            else
            {
                // The licence text is tested before the tunnel text, so a first entry containing
                // both is reported only as a licence problem.
                if (products[0].Contains("نسخة غير مرخصة"))
                {
                    await DisplayAlert("غير مرخص",
                            "هذه المنظومة غير مرخصة", "ok");
                    return false;
                }
                else if (products[0].Contains("Tunnel") && products[0].Contains("not found"))
                {
                    bool isUpdated = await services.UpdateActivities();
                    if (isUpdated)
                    {
                        if (WebApiServices.SERVER_ADDRESS != App.activityList[index]._IP)
                        {
                            activityPlace._IP = App.activityList[index]._IP;
                            WebApiServices.SERVER_ADDRESS = activityPlace._IP;
                            if (!isChecked)
                            {
                                isChecked = true;
                                // The recursion is at most one level deep, because isChecked is
                                // set before the call.
                                return await ExecuteDischargedProducts();
                            }
                            else
                            {
                                await DisplayAlert("تنبيه",
                                    "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                                return false;
                            }
                        }
                        else
                        {
                            await DisplayAlert("تنبيه",
                                "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                            return false;
                        }
                    }
                    else
                    {
                        await DisplayAlert("خطأ",
                            "حدث خطأ أثناء التحديث", "ok");
                        return false;
                    }
                }
                else
                {
                    if (products.Count > 0)
                        return true;
                    else
                    {
                        ToastConfig toastConfig = new ToastConfig(" لا وجود لنفاذ الكمية");
                        toastConfig.SetDuration(3000);
                        toastConfig.SetBackgroundColor(System.Drawing.Color.FromArgb(3, 155, 229));
                        UserDialogs.Instance.Toast(toastConfig);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// The loading dialog is disposed by the using declaration when the method ends. It
        /// therefore stays up through the fetch and the navigation push, and is also closed on
        /// every early return.
        /// </summary>
        private async void GetDischargedProducts(object sender, EventArgs e)
        {
            using var dialog = UserDialogs.Instance.Loading("يرجى الانتظار...", maskType: MaskType.Gradient);
            // This short delay gives the overlay a moment to appear before the connectivity check
            // begins.
            await Task.Delay(100);
            bool isConnected = await App.IsConnected();
            if (!isConnected)
            {
                await DisplayAlert("تنبيه", App.errorMessage, "ok");
                return;
            }

            bool res = await ExecuteDischargedProducts();
            // Reads the products field that ExecuteDischargedProducts just filled, so the two
            // calls must stay in this order.
            if (res)
                await Navigation.PushAsync(new DischargedProductsPage(products));
        }

        /// <summary>
        /// Builds the target page before any network call. On iOS, an action sheet chooses one of
        /// three expiry pages, and cancelling or any other answer returns before the loading dialog
        /// opens. Other platforms get the tabbed page, which receives the whole activityPlace. A
        /// TestService probe then decides whether to navigate.
        /// </summary>
        private async void ShowExpiredProducts(object sender, EventArgs e)
        {
            Page page;
            if (Device.RuntimePlatform == Device.iOS)
            {
                string action = await DisplayActionSheet("فترة الصلاحية", "الغاء", "منتهية الصلاحية", "حوالي أسبوع", "حوالي شهر");
                switch (action)
                {
                    case "منتهية الصلاحية":
                        // The page receives the IP as it stands now, before the probe and any
                        // address refresh below.
                        page = new ExpiredPage(activityPlace._IP);
                        break;
                    case "حوالي أسبوع":
                        page = new Expired7Page(activityPlace._IP);
                        break;
                    case "حوالي شهر":
                        page = new Expired30Page(activityPlace._IP);
                        break;
                    default:
                        return;
                }
            }
            else
            {
                page = new ExpiryTabbedPage(activityPlace);
            }
            using var dialog = UserDialogs.Instance.Loading("يرجى الانتظار...", maskType: MaskType.Gradient);
            await Task.Delay(100);
            bool isConnected = await App.IsConnected();
            if (!isConnected)
            {
                await DisplayAlert("تنبيه", App.errorMessage, "ok");
                return;
            }

            // test response
            string r = await services.TestService();
            if (r == null)
            {
                await DisplayAlert("Network error",
                    "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                return;
            }
            // Only the exact string "OK" opens the page. A non-null reply that matches none of the
            // three cases ends without any message.
            if (r == "OK")
                await Navigation.PushAsync(page);
            else if (r.Contains("Tunnel") && r.Contains("not found"))
            {
                // If the user declines the update, the handler ends without further feedback.
                bool update = await DisplayAlert("تنبيه", "يجب تحديث البيانات قبل الاستمرار", "تحديث", "الغاء");
                if (update)
                {
                    bool isUpdated = await services.UpdateActivities();
                    if (isUpdated)
                    {
                        // A successful switch only shows a toast and does not navigate. The user
                        // has to tap again, and the next probe then uses the new address.
                        if (WebApiServices.SERVER_ADDRESS != App.activityList[index]._IP)
                        {
                            activityPlace._IP = App.activityList[index]._IP;
                            WebApiServices.SERVER_ADDRESS = activityPlace._IP;
                            ToastConfig toastConfig = new ToastConfig("تم تحديث البيانات");
                            toastConfig.SetDuration(1500);
                            toastConfig.SetBackgroundColor(System.Drawing.Color.FromArgb(3, 155, 229));
                            UserDialogs.Instance.Toast(toastConfig);
                        }
                        else
                        {
                            await DisplayAlert("تنبيه",
                                "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                        }
                    }
                    else
                    {
                        await DisplayAlert("خطأ",
                            "حدث خطأ أثناء التحديث", "ok");
                    }
                }
            }
            else if (r.Contains("نسخة غير مرخصة"))
            {
                await DisplayAlert("غير مرخص",
                            "هذه المنظومة غير مرخصة", "ok");
                return;
            }
        }

        /// <summary>
        /// Appends the current product field to pList and always returns null.
        /// </summary>
        private object AddProduct()
        {
            pList.Add(product);
            return null;
        }


        /// <summary>
        /// Requests the range starting at 0. Errors come in the Msg of the first product, and a
        /// null Msg on that item means success. The tunnel handling mirrors
        /// ExecuteDischargedProducts, including the single retry guarded by the shared isChecked
        /// flag.
        /// </summary>
        private async Task<bool> ExecuteGetAvailableQuantity()
        {
            productsRange = await services.GetAvailableQuantityRange(0);
            if (productsRange == null)
            {
                await DisplayAlert("Network error",
                    "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                return false;
            }
            if (productsRange.Count == 0)
            {
                ToastConfig toastConfig = new ToastConfig("لا يوجد بيانات حاليا");
                toastConfig.SetDuration(1500);
                toastConfig.SetBackgroundColor(System.Drawing.Color.FromArgb(3, 155, 229));
                UserDialogs.Instance.Toast(toastConfig);
                return false;
            }
            // Only the first element's Msg is inspected; the other items are not checked for
            // messages.
            if (productsRange[0].Msg != null)
            {
                if (productsRange[0].Msg.Contains("Tunnel") && productsRange[0].Msg.Contains("not found"))
                {
                    var isUpdated = await services.UpdateActivities();
                    if (isUpdated)
                    {
                        if (WebApiServices.SERVER_ADDRESS != App.activityList[index]._IP)
                        {
                            activityPlace._IP = App.activityList[index]._IP;
                            WebApiServices.SERVER_ADDRESS = activityPlace._IP;
                            if (!isChecked)
                            {
                                isChecked = true;
                                return await ExecuteGetAvailableQuantity();
                            }
                            else
                            {
                                await DisplayAlert("تنبيه",
                                    "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                                return false;
                            }
                        }
                        else
                        {
                            await DisplayAlert("تنبيه",
                                "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                            return false;
                        }
                    }
                    else
                    {
                        await DisplayAlert("خطأ",
                            "حدث خطأ أثناء التحديث", "ok");
                        return false;
                    }

                }
                else if (productsRange[0].Msg.Contains("نسخة غير مرخصة"))
                {
                    await DisplayAlert("غير مرخص",
                        "هذه المنظومة غير مرخصة", "ok");
                    return false;
                }

            }
            else
                return true;
            // Reached when Msg is non-null but contains neither the tunnel nor the licence text.
            // False is returned without showing the user anything.
            return false;
        }

        /// <summary>
        /// The helper stores its result in productsRange before returning true, and this handler
        /// then passes that field to the next page.
        /// </summary>
        private async void ShowAvailableQuantity(object sender, EventArgs e)
        {
            using var dialog = UserDialogs.Instance.Loading("يرجى الانتظار...", maskType: MaskType.Gradient);
            await Task.Delay(100);
            bool isConnected = await App.IsConnected();
            if (!isConnected)
            {
                await DisplayAlert("تنبيه", App.errorMessage, "ok");
                return;
            }

            bool res = await ExecuteGetAvailableQuantity();
            if (res)
                await Navigation.PushAsync(new AvailableQuantityPage(activityPlace, productsRange));
        }

        /// <summary>
        /// Handles everything inline instead of through an Execute helper. It does not use
        /// isChecked and never retries on its own: after a refresh the user must tap again.
        /// </summary>
        private async void GetOrderLimitProducts(object sender, EventArgs e)
        {
            using var dialog = UserDialogs.Instance.Loading("يرجى الانتظار...", maskType: MaskType.Gradient);
            await Task.Delay(100);
            bool isConnected = await App.IsConnected();
            if (!isConnected)
            {
                await DisplayAlert("تنبيه", App.errorMessage, "ok");
                return;
            }

            // This local list hides the products field, so the discharged-products field is left
            // untouched.
            List<Product> products = await services.GetOrderLimit();
            if (products == null)
            {
                await DisplayAlert("Network error",
                    "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                return;
            }
            else
            {
                if (products.Count == 0)
                {
                    ToastConfig toastConfig = new ToastConfig("لا يوجد بيانات حاليا");
                    toastConfig.SetDuration(1500);
                    toastConfig.SetBackgroundColor(System.Drawing.Color.FromArgb(3, 155, 229));
                    UserDialogs.Instance.Toast(toastConfig);
                    return;
                }
                if (products[0].Msg != null)
                {
                    // The licence alert does not return, so the tunnel test below still runs on
                    // the same message.
                    if (products[0].Msg.Contains("نسخة غير مرخصة"))
                    {
                        await DisplayAlert("غير مرخص",
                            "هذه المنظومة غير مرخصة", "ok");
                    }
                    if (products[0].Msg.Contains("Tunnel") && products[0].Msg.Contains("not found"))
                    {
                        // Asks the user before refreshing; declining ends the handler silently.
                        var update = await DisplayAlert("تنبيه", "يجب تحديث البيانات قبل الاستمرار", "تحديث", "الغاء");
                        if (update)
                        {
                            var isUpdated = await services.UpdateActivities();
                            if (isUpdated)
                            {
                                // Same address comparison as in the Execute helpers. A change
                                // updates both activityPlace and the static server address and
                                // then confirms the update with a toast.
                                if (WebApiServices.SERVER_ADDRESS != App.activityList[index]._IP)
                                {
                                    activityPlace._IP = App.activityList[index]._IP;
                                    WebApiServices.SERVER_ADDRESS = activityPlace._IP;
                                    ToastConfig toastConfig = new ToastConfig("تم تحديث البيانات");
                                    toastConfig.SetDuration(1500);
                                    toastConfig.SetBackgroundColor(System.Drawing.Color.FromArgb(3, 155, 229));
                                    UserDialogs.Instance.Toast(toastConfig);
                                }
                                else
                                {
                                    await DisplayAlert("تنبيه",
                                        "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                                }
                            }
                            else
                            {
                                await DisplayAlert("خطأ",
                                    "حدث خطأ أثناء التحديث", "ok");
                            }
                        }
                    }
                }
                else
                {
                    // Navigates only when the first item has no Msg, passing the whole list to
                    // OrderingLimitPage.
                    if (products.Count != 0)
                        await Navigation.PushAsync(new OrderingLimitPage(products));
                    else
                    {
                        ToastConfig toastConfig = new ToastConfig("لاوجود لحد الطلب");
                        toastConfig.SetDuration(3000);
                        toastConfig.SetBackgroundColor(System.Drawing.Color.FromArgb(3, 155, 229));
                        UserDialogs.Instance.Toast(toastConfig);
                    }
                }
            }
        }
    }
}
