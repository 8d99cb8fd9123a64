/*
 * Lets the user pick one date or a date range and shows a person's movements for it, fetched from
 * the web API of the chosen activity place. The four-argument constructor stores the person, place
 * and list index, sets up both date pickers and creates the service client. GetUserMovement needs
 * that state, so the parameterless constructor alone leaves the page unable to query. The switch
 * handler toggles between single-date and range mode. Results go one of four ways: an error toast,
 * a no-data toast, an offer to update stale connection data, or navigation to the details page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Contracts;
using RemoteBusinessManager;
using RemoteBusinessManager.Models;


#pragma warning disable 0618

namespace Almohaseb3Mobile
{
    public partial class MovementDatePage : ContentPage
    {
        Person person;
        WebApiServices services;
        /// <summary>
        /// The place whose _IP address the service client targets. It is rewritten when an update
        /// yields a new address.
        /// </summary>
        ActivityPlace place;
        /// <summary>
        /// Position of this place in App.activityList, used after an update to read the refreshed
        /// address.
        /// </summary>
        int index;

        /// <summary>
        /// Leaves person, place, index and services unset, so the query handler cannot work on a
        /// page built this way.
        /// </summary>
        public MovementDatePage()
        {
            InitializeComponent();
        }

        public MovementDatePage(Person person,string title,ActivityPlace place,int index)
        {
            InitializeComponent();
            Title = title;
            this.person = person;
            this.place = place;
            this.index = index;

            // Only on iOS are both pickers given a white background.
            if (Device.RuntimePlatform == Device.iOS)
            {
                dateFromPicker.BackgroundColor = Color.White;
                dateToPicker.BackgroundColor = Color.White;
            }
            

            // This display format matches the "yyyy-M-d" strings sent to the API, with no leading
            // zeros on month or day.
            dateFromPicker.Format = "yyyy-M-d";
            dateToPicker.Format = "yyyy-M-d";

            // Neither picker allows a date after the moment the page is built.
            dateFromPicker.MaximumDate = DateTime.Now;
            dateToPicker.MaximumDate = DateTime.Now;

            // Picking a start date enables the end picker and raises its minimum, so a range can't
            // end before it starts.
            dateFromPicker.DateSelected += (s,args) =>
            {
                dateToPicker.IsEnabled = true;
                dateToPicker.MinimumDate = dateFromPicker.Date;
            };


            // Sets the initial end-date minimum from the start picker's value at construction,
            // before any selection is made.
            dateToPicker.MinimumDate = dateFromPicker.Date;

            // The client is bound to the place's address as it stands when the page is built.
            services = new WebApiServices(place._IP);
        }

        /// <summary>
        /// On shows the end-date controls and relabels the first picker as the range start. Off
        /// hides them and makes it the single search date.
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

        /// <summary>
        /// Async void because it is a UI event handler. The loading dialog is disposed when either
        /// using block ends, including after navigation or alerts.
        /// </summary>
        async void GetUserMovement(object sender, EventArgs e)
        {
            // The switch chooses range mode (both pickers) or single-date mode (the start picker
            // only).
            if (dateSwitch.IsToggled)
            {
                using (var dialog = UserDialogs.Instance.Loading("جار جلب البيانات...", null, null, true, MaskType.Black))
                {
                    // Yields 100 ms so the loading overlay can appear before the request begins.
                    await Task.Delay(100);

                    // Sends the start and end dates as "yyyy-M-d" strings.
                    var movements = await services.GetMovementsAsync(person.personNo, dateFromPicker.Date.ToString("yyyy-M-d"),dateToPicker.Date.ToString("yyyy-M-d"));

                    // A null result is treated as a connection failure and reported by the toast
                    // in the else branch.
                    if (movements != null)
                    {
                        if (movements.Count == 0)
                        {
                            ToastConfig errorToast = new ToastConfig(" لا يوجد بيانات لهذا التاريخ ");
                            errorToast.SetDuration(3000);
                            errorToast.SetBackgroundColor(System.Drawing.Color.FromArgb(0x03, 0x9b, 0xe5));
                            UserDialogs.Instance.Toast(errorToast);
                        }
                        else if(movements[0].Msg != null && movements[0].Msg.Contains("Tunnel") && movements[0].Msg.Contains("not found"))
                        {
                            // Only the first row's Msg is checked. When it contains both "Tunnel"
                            // and "not found", the server is taken to need refreshed data.
                            // DisplayAlert returns true when the update button is pressed.
                            var update = await DisplayAlert("تنبيه", "يجب تحديث البيانات قبل الاستمرار", "تحديث", "الغاء");

                            if (update)
                            {
                                // Refreshes the activity data, including App.activityList, and
                                // reports success as a bool.
                                var isUpdated = await services.UpdateActivities();
                                if (isUpdated)
                                {
                                    // A changed address at this index is adopted into both place
                                    // and the static SERVER_ADDRESS. An unchanged address means
                                    // the system is treated as offline. In neither case is the
                                    // query retried, so the user must tap again.
                                    if (WebApiServices.SERVER_ADDRESS != App.activityList[index]._IP)
                                    {
                                        place._IP = App.activityList[index]._IP;
                                        WebApiServices.SERVER_ADDRESS = place._IP;
                                        ToastConfig success = new ToastConfig("تم تحديث البيانات");
                                        success.SetDuration(1500);
                                        success.SetBackgroundColor(System.Drawing.Color.FromArgb(0x03, 0x9b, 0xe5));
                                        UserDialogs.Instance.Toast(success);
                                    }
                                    else
                                    {
                                        await DisplayAlert("تنبيه", "المنظومة غير متصلة حاليا. \n حاول لاحقا", "ok");
                                    }
                                }

                                else
                                {
                                    // Shown when UpdateActivities returns false. The query is not
                                    // retried.
                                    await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                                }
                            }
                        }
                        else
                        {
                            // The details page lists MovementModel rows: each movement's date, type
                            // and paid amount.
                            await Navigation.PushAsync(new MovementDetailsPage(new ObservableCollection<MovementModel>(movements.Select(m => new MovementModel { Date = m.Date_paid, AccountName = m.Type_Payment, Paid = m.TotalPaid }))));

                        }
                    }
                    else
                    {
                        // Reached only when the service returned null.
                        ToastConfig errorToast = new ToastConfig("حدث خطأ أثناء الاتصال");
                        errorToast.SetDuration(3000);
                        errorToast.SetBackgroundColor(System.Drawing.Color.FromArgb(0x03, 0x9b, 0xe5));
                        UserDialogs.Instance.Toast(errorToast);
                    }
                }
            }
            else
            {
                // Single-date mode runs the same flow as the range branch.
                using (var dialog = UserDialogs.Instance.Loading("جار جلب البيانات...", null, null, true, MaskType.Black))
                {
                    await Task.Delay(100);

                    // Passes the start date as both ends of the range, so the query covers that
                    // one day.
                    var movements = await services.GetMovementsAsync(person.personNo, dateFromPicker.Date.ToString("yyyy-M-d"), dateFromPicker.Date.ToString("yyyy-M-d"));

                    if (movements != null)
                    {
                        if (movements.Count == 0)
                        {
                            ToastConfig errorToast = new ToastConfig(" لا يوجد بيانات لهذا التاريخ");
                            errorToast.SetDuration(3000);
                            errorToast.SetBackgroundColor(System.Drawing.Color.FromArgb(0x03, 0x9b, 0xe5));
                            UserDialogs.Instance.Toast(errorToast);
                        }
                        else if (movements[0].Msg != null && movements[0].Msg.Contains("Tunnel") && movements[0].Msg.Contains("not found"))
                        {
                            var update = await DisplayAlert("تنبيه", "يجب تحديث البيانات قبل الاستمرار", "تحديث", "الغاء");

                            if (update)
                            {
                                var isUpdated = await services.UpdateActivities();
                                if (isUpdated)
                                {
                                    if (WebApiServices.SERVER_ADDRESS != App.activityList[index]._IP)
                                    {
                                        place._IP = App.activityList[index]._IP;
                                        WebApiServices.SERVER_ADDRESS = place._IP;
                                        ToastConfig success = new ToastConfig("تم تحديث البيانات");
                                        success.SetDuration(1500);
                                        success.SetBackgroundColor(System.Drawing.Color.FromArgb(0x03, 0x9b, 0xe5));
                                        UserDialogs.Instance.Toast(success);
                                    }
                                    else
                                    {
                                        await DisplayAlert("تنبيه", "المنظومة غير متصلة حاليا. \n حاول لاحقا", "ok");
                                    }
                                }
                                else
                                {
                                    await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                                }
                            }
                        }
                        else
                        {
                            // Uses the same mapping as the range branch: Date_paid, Type_Payment
                            // and TotalPaid become each row's date, account name and paid amount.
                            await Navigation.PushAsync(new MovementDetailsPage(new ObservableCollection<MovementModel>(movements.Select(m => new MovementModel { Date = m.Date_paid, AccountName = m.Type_Payment, Paid = m.TotalPaid }))));
                        }
                    }
                    else
                    {
                        // Reached only when the service returned null for the single-date query.
                        ToastConfig errorToast = new ToastConfig("حدث خطأ أثناء الاتصال");
                        errorToast.SetDuration(3000);
                        errorToast.SetBackgroundColor(System.Drawing.Color.FromArgb(0x03, 0x9b, 0xe5));
                        UserDialogs.Instance.Toast(errorToast);
                    }
                }
            }
            
        }
    }
}
