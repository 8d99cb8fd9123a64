/*
 * Date-based access-control lookup for one activity place: the constructor points the shared
 * WebApiServices address at the place's IP, and the button handler checks connectivity, then calls
 * ExecuteAccessControl. That method fetches the records for the picked date into the products
 * field and decides whether to open AccessControlPage with them or to show an alert or toast. When
 * the server replies with a tunnel-not-found message, the activity list is refreshed, and the
 * lookup is retried once against the place's new IP.
 */
using Acr.UserDialogs;
using RemoteBusinessManager;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Almohaseb3Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccessControlDatePage : ContentPage
    {
        private ActivityPlace activityPlace;
        private List<AccessControl> products;
        /// <summary>
        /// Limits the address-change retry in ExecuteAccessControl to one per page instance;
        /// nothing resets it.
        /// </summary>
        bool isChecked = false;
        /// <summary>
        /// Position of this place in App.activityList, used to read its refreshed IP after
        /// UpdateActivities.
        /// </summary>
        int index;
        WebApiServices services = new WebApiServices();
        public AccessControlDatePage()
        {
            InitializeComponent();
        }
        public AccessControlDatePage(ActivityPlace place, int index)
        {
            InitializeComponent();
            if(Device.RuntimePlatform == Device.iOS)
            {
            datePicker.BackgroundColor = Color.White;

            }
            Title = place._Name;
            datePicker.Date = DateTime.Now;
            activityPlace = place;
            // SERVER_ADDRESS is static, so every WebApiServices instance now targets this place.
            WebApiServices.SERVER_ADDRESS = place._IP;
            this.index = index;

        }
        private async Task<bool> ExecuteAccessControl()
        {

            // The date goes out both as text, with month and day not zero-padded, and as a
            // DateTime.
            products = await services.GetAccessControl(datePicker.Date.ToString("yyyy-M-d"), datePicker.Date);
            // A null list is treated as a network failure, while an empty list only shows a toast.
            if (products == null)
            {
                await DisplayAlert("Network error", "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                return false;

            }
            if (products.Count == 0)
            {
                // Create our configuration object
                var toastAlert = new ToastConfig("لا يوجد بيانات");
                toastAlert.SetDuration(3000);
                toastAlert.SetBackgroundColor(System.Drawing.Color.FromArgb(003, 155, 229));
                UserDialogs.Instance.Toast(toastAlert);
                return false;


            }
            else
            {
                // Only the first record's Msg is inspected; a null Msg means the list holds real
                // data and counts as success.
                if (products[0].Msg != null)
                {

                    if (products[0].Msg.Contains("نسخة غير مرخصة"))
                    {
                        await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                        return false;
                    }
                    else if (products[0].Msg.Contains("Tunnel") && products[0].Msg.Contains("not found"))
                    {
                        bool IsSuccess = await services.UpdateActivities();

                        if (IsSuccess)
                        {
                            // A changed IP is adopted and the lookup retried, while an unchanged
                            // IP means the place itself is offline.
                            if (WebApiServices.SERVER_ADDRESS != App.activityList[index]._IP)
                            {
                                activityPlace._IP = App.activityList[index]._IP;
                                WebApiServices.SERVER_ADDRESS = activityPlace._IP;
                                if (!isChecked)
                                {
                                    isChecked = true;
                                    return await ExecuteAccessControl();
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
                            await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                            return false;

                        }
                    }
                }
                else
                {
                    return true;

                }
            }

            // Reached for an unrecognised Msg, or when the IP changed but the one retry was
            // already used; no alert is shown.
            return false;
        }

        private async void GetAccessControl(System.Object sender, System.EventArgs e)
        {
            // Disposing the loading overlay at the end of the using block also closes it on the
            // early return.
            using (UserDialogs.Instance.Loading("يرجى الانتظار...", null, null, true, MaskType.Clear))
            {
                await Task.Delay(100);
                bool isConnected = await App.IsConnected();

                if (!isConnected)
                {
                    await DisplayAlert("تنبيه", App.errorMessage, "ok");
                    return;

                }
                bool IsSuccess = await ExecuteAccessControl();
                if (IsSuccess)
                {
                    // Relies on ExecuteAccessControl having just filled the products field.
                    await Navigation.PushAsync(new AccessControlPage(products));
                }
            }
        }

    }
}
