/*
 * Shows one activity place's daily profit records with summed totals, and opens a product
 * breakdown for a tapped day. The constructor points the shared server address at the place's IP,
 * rewrites each record's date in place, sums profit and income into labels and binds the list.
 * Tapping a day fetches that day's products. If the reply reports a missing tunnel, the handler
 * offers to refresh activities and retarget the address from App.activityList at the stored index.
 * The scroll handlers jump to either end of the list.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Almohaseb3Mobile
{
    public partial class ProfitIncomePage : ContentPage
    {
        /// <summary>
        /// Kept so the scroll handlers can reach the first and last items; it stays null when the
        /// parameterless constructor is used.
        /// </summary>
        ObservableCollection<RemoteBusinessManager.Profit> list;
        private RemoteBusinessManager.WebApiServices services = new RemoteBusinessManager.WebApiServices();
        /// <summary>
        /// Position of this place in App.activityList, read after an activity update to pick up its
        /// new IP.
        /// </summary>
        int index;
        public ProfitIncomePage()
        {
            InitializeComponent();
        }
        public ProfitIncomePage(ObservableCollection<RemoteBusinessManager.Profit> list, RemoteBusinessManager.ActivityPlace activityPlace, int index)
        {
            InitializeComponent();


            // SERVER_ADDRESS is static, so this retargets every WebApiServices instance, not only
            // this page's.
            RemoteBusinessManager.WebApiServices.SERVER_ADDRESS = activityPlace._IP;
            this.list = list;
            this.index = index;

            float profit = 0;
            float income = 0;

            // Records are changed in place, so the caller's collection also ends up holding the
            // rewritten dates.
            for (int i = 0; i < list.Count; i++)
            {
                // Values are converted through double and summed as float; a value that won't
                // parse throws here.
                profit += (float)Convert.ToDouble(list[i].Trading_Profit);
                income += (float)Convert.ToDouble(list[i].Trading_Income);

                DateTime dt = Convert.ToDateTime(list[i].Trading_Date);
                string dateShort = dt.ToShortDateString();
                // The dash form stored here is later sent to GetProductProfit as both start and
                // end.
                dateShort = dateShort.Replace("/", "-");
                list[i].Trading_Date = dateShort;
            }


            // Totals show three decimals plus a fixed currency suffix.
            profitLabel.Text = profit.ToString("F3") + " دينار";
            incomeLabel.Text = income.ToString("F3") + " دينار";

            pfListView.ItemsSource = list;

            pfListView.ItemTapped += async (sender, args) =>
            {
                ((ListView)sender).SelectedItem = null;
                var day = (RemoteBusinessManager.Profit)args.Item;

                using (UserDialogs.Instance.Loading("يرجى الانتظار...", null, null, true, MaskType.Black))
                {

                    // The short delay lets the loading dialog appear before the request starts.
                    await Task.Delay(100);
                    List<RemoteBusinessManager.Product> products = await services.GetProductProfit(day.Trading_Date, day.Trading_Date);
                    if (products != null)
                    {
                        if (products.Count == 0)
                        {

                            ToastConfig toastConfig = new ToastConfig("لا يوجد بيانات");
                            toastConfig.SetDuration(1500);
                            toastConfig.SetBackgroundColor(Color.FromHex("#039be5"));
                            UserDialogs.Instance.Toast(toastConfig);
                            return;
                        }

                        // A first item whose message holds both words means the server tunnel is
                        // gone and the stored address is stale.
                        if (products[0].Msg != null && products[0].Msg.Contains("Tunnel") && products[0].Msg.Contains("not found"))
                        {
                            var update = await DisplayAlert("تنبيه", "يجب تحديث البيانات قبل الاستمرار", "تحديث", "الغاء");

                            if (update)
                            {
                                var isUpdated = await services.UpdateActivities();

                                if (isUpdated)
                                {
                                    // An unchanged IP after a successful update means the place is
                                    // still offline, so the user is told to try later.
                                    if (RemoteBusinessManager.WebApiServices.SERVER_ADDRESS != App.activityList[index]._IP)
                                    {
                                        activityPlace._IP = App.activityList[index]._IP;
                                        RemoteBusinessManager.WebApiServices.SERVER_ADDRESS = activityPlace._IP;

                                        ToastConfig toastConfig2 = new ToastConfig("تم تحديث البيانات");
                                        toastConfig2.SetDuration(1500);
                                        toastConfig2.SetBackgroundColor(Color.FromHex("#039be5"));
                                        UserDialogs.Instance.Toast(toastConfig2);
                                    }
                                    else
                                    {
                                        await DisplayAlert("تنبيه","المنظومة غير متصلة حاليا. \n حاول لاحقا","ok");
                                        return;
                                    }
                                    
                                }
                                else
                                {
                                    await DisplayAlert("خطأ","حدث خطأ أثناء التحديث","ok");
                                }
                            }
                            // Every path through the refresh branch returns without refetching;
                            // the user taps the day again to query the new address.
                            return;
                        }

                        await Navigation.PushAsync(new ProductProfitPage(products, day.Trading_Date));

                        return;
                    }
                  
                    // Reached only when GetProductProfit returned null.
                    ToastConfig toast = new ToastConfig("حدث خطأ أثناء الاتصال"); toast.SetDuration(3000); toast.SetBackgroundColor(Color.FromHex("#039be5")); UserDialogs.Instance.Toast(toast);
                }
            };

        }

        private void ScrollTop(object sender, EventArgs e)
        {
            // Guards against an empty list and the null left by the parameterless constructor.
            if (list == null || list.Count == 0)
                return;
            pfListView.ScrollTo(list[0], ScrollToPosition.Start, false);
        }

        
        private void ScrollBottom(object sender, EventArgs e)
        {
            if (list == null || list.Count == 0)
                return;
            pfListView.ScrollTo(list[list.Count - 1], ScrollToPosition.End, false);
        }

      
    }
}
