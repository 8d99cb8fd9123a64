/*
 * Lets the user pick either one date or a date range for a place, fetches profit-and-income data
 * for it and opens a results page. The constructor bounds both pickers between a given start date
 * and today and points the static WebApiServices.SERVER_ADDRESS at the place's _IP. Handle_Toggled
 * only shows or hides the second picker, while GetProfitByApi reads the switch itself to choose
 * which dates to send. In range mode, a "Tunnel … not found" message in the reply lets the user
 * refresh activities and re-point the server address before trying again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using RemoteBusinessManager;

namespace Almohaseb3Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatesRangePage : ContentPage
    {
        /// <summary>
        /// One instance serves every request from this page, but the server address it uses is
        /// static and shared by all instances.
        /// </summary>
        WebApiServices services = new WebApiServices();
        ActivityPlace activityPlace;
        /// <summary>
        /// Position of this place in App.activityList, used after a refresh to look up its new
        /// address and passed on to ProfitIncomePage.
        /// </summary>
        int index;
        /// <summary>
        /// Builds only the UI, so activityPlace stays null and the server address is not set.
        /// </summary>
        public DatesRangePage()
        {
            InitializeComponent();
        }
        public DatesRangePage(string date,ActivityPlace place,int index)
        {
            InitializeComponent();

            if(Device.RuntimePlatform == Device.iOS)
            {
                dateFromPicker.BackgroundColor = Color.White;
                dateToPicker.BackgroundColor = Color.White;
            }
            this.index = index;
            activityPlace = place;
            dateFromPicker.Format = "yyyy-M-d";
            dateToPicker.Format = "yyyy-M-d";
            // The string is parsed with Convert.ToDateTime, so a value it cannot parse throws here
            // and the page is never built.
            dateFromPicker.MinimumDate = Convert.ToDateTime(date);
            dateFromPicker.MaximumDate = DateTime.Now;
            dateToPicker.MaximumDate = DateTime.Now;
            // Picking a start date enables the end picker and raises its minimum to that date, so
            // a range can never end before it starts.
            dateFromPicker.DateSelected += (sender, args) =>
            {
                dateToPicker.IsEnabled = true;
                dateToPicker.MinimumDate = dateFromPicker.Date;
            };
            // Initial bound, so the end picker starts no earlier than the start picker's first
            // date.
            dateToPicker.MinimumDate = dateFromPicker.Date;
            WebApiServices.SERVER_ADDRESS = place._IP;
            Title = place._Name;
        }

        async void GetProfitByApi(object sender,EventArgs e)
        {
            if (dateSwitch.IsToggled)
            {
                IProgressDialog dialog = UserDialogs.Instance.Loading("جار جلب البيانات...", null, null, true, MaskType.Black);
                try
                {
                    // The short pause gives the loading dialog time to appear before the request
                    // starts.
                    await Task.Delay(100);
                    // Dates use the same pattern as the pickers, without leading zeros: month 3,
                    // day 5 ends in "-3-5".
                    var response = await services.GetProfitAndIncome(dateFromPicker.Date.ToString("yyyy-M-d"), dateToPicker.Date.ToString("yyyy-M-d"));
                    if (response != null)
                    {
                        if(response.Count == 0)
                        {
                            var config = new ToastConfig(" لا يوجد بيانات لهذا التاريخ ");
                            config.SetDuration(3000);
                            config.SetBackgroundColor(Color.FromHex("#039be5"));
                            UserDialogs.Instance.Toast(config);
                            return;
                        }
                        // Only the first element is checked for the tunnel message; an empty list
                        // has already returned above.
                        if (response[0].Msg != null && response[0].Msg.Contains("Tunnel") && response[0].Msg.Contains("not found"))
                        {
                            var reply = await DisplayAlert("تنبيه", "يجب تحديث البيانات قبل الاستمرار", "تحديث", "الغاء");
                            if (reply)
                            {
                                if (await services.UpdateActivities())
                                {
                                    // A changed address is stored in both activityPlace and the
                                    // static address, and the method returns so the user taps
                                    // again. An unchanged address means the system is offline.
                                    if(WebApiServices.SERVER_ADDRESS !=  App.activityList[index]._IP)
                                    {
                                        activityPlace._IP = App.activityList[index]._IP;
                                        WebApiServices.SERVER_ADDRESS = activityPlace._IP;
                                        var config2 = new ToastConfig("تم تحديث البيانات");
                                        config2.SetDuration(1500);
                                        config2.SetBackgroundColor(Color.FromHex("#039be5"));
                                        UserDialogs.Instance.Toast(config2);

                                        return;
                                    }
                                    await DisplayAlert("تنبيه", "المنظومة غير متصلة حاليا. \n حاول لاحقا", "ok");
                                }else
                                {
                                    await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                                }
                            }
                            // No navigation after the tunnel message, whether the user refreshed
                            // or cancelled.
                            return;
                        }
                        await Navigation.PushAsync(new ProfitIncomePage(response, activityPlace, index), true);

                    }
                    else
                    {
                        var config = new ToastConfig("حدث خطأ أثناء الاتصال");
                        config.SetDuration(3000);
                        config.SetBackgroundColor(Color.FromHex("#039be5"));
                        UserDialogs.Instance.Toast(config);
                    }
                }
                finally
                {
                    // Runs on every return path and on exceptions, which still escape this async
                    // void handler.
                    dialog?.Dispose();
                }
            }
            else
            {
                IProgressDialog dialog = UserDialogs.Instance.Loading("جار جلب البيانات...", null, null, true, MaskType.Black);
                try
                {
                    await Task.Delay(100);
                    // Single-date mode sends the start date as both ends of the range, and this
                    // branch skips the tunnel check.
                    var response = await services.GetProfitAndIncome(dateFromPicker.Date.ToString("yyyy-M-d"), dateFromPicker.Date.ToString("yyyy-M-d"));
                    if (response != null)
                    {
                        if (response.Count == 0)
                        {
                            var config = new ToastConfig(" لا يوجد بيانات لهذا التاريخ");
                            config.SetDuration(3000);
                            config.SetBackgroundColor(Color.FromHex("#039be5"));
                            UserDialogs.Instance.Toast(config);
                            return;
                        }
                        await Navigation.PushAsync(new ProfitIncomePage(response, activityPlace, index), true);

                    }
                    else
                    {
                        var config = new ToastConfig("حدث خطأ أثناء الاتصال");
                        config.SetDuration(3000);
                        config.SetBackgroundColor(Color.FromHex("#039be5"));
                        UserDialogs.Instance.Toast(config);
                    }
                }
                finally
                {
                    dialog?.Dispose();
                }
            }
        }

        /// <summary>
        /// Toggling on shows the end picker and relabels the first one as the start of a range.
        /// </summary>
        void Handle_Toggled(object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            if (dateSwitch.IsToggled)
            {
                dateToLabel.IsVisible = true;
                dateToPicker.IsVisible = true;
                dateLabel.Text = "من تاريخ:";
            }
            else
            {
                dateToLabel.IsVisible = false;
                dateToPicker.IsVisible = false;
                dateLabel.Text = "تاريخ البحث:";
            }
        }
    }
}
