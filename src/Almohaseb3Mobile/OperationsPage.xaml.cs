/*
 * Drives the main menu page for one selected activity. The constructor points the static
 * WebApiServices.SERVER_ADDRESS at the activity's IP and disables button pairs according to the
 * user's Level and Permissions. It then starts a silent background fetch of person alarms. Each
 * menu action follows the same path: show a loading dialog, check App.IsConnected, call an Execute
 * method, then push a result page or popup. The Execute method fetches into a page field and sorts
 * the reply into data, empty, licence, update or tunnel cases. On a reply holding both Tunnel and
 * not found, the methods refresh the activity list, reload the IP from App.activityList[index] and
 * retry once, guarded by the shared isChecked flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RemoteBusinessManager;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using RemoteBusinessManager.Models;
using Almohaseb3Mobile.Models;
using static Xamarin.Forms.Internals.Profile;
using ZXing.Net.Mobile.Forms;
using ZXing;
using ZXing.Aztec.Internal;
using ZXing.QrCode.Internal;
using System.Net.Http;

namespace Almohaseb3Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OperationsPage : ContentPage
    {
        /// <summary>
        /// Filled by both ExecuteGetReportUsers and ExecuteGetTreasuryUsers, so it holds whichever
        /// user list was fetched last.
        /// </summary>
        public List<Person> ReportUsers;
        public ObservableCollection<MovementModel> Movements;
        /// <summary>
        /// Raw per-account totals from ExecuteTotalMovementDetails; SetMovementReport regroups them
        /// into display models rather than passing this list on.
        /// </summary>
        public List<TotalMovement> TotalMovements;
        /// <summary>
        /// Filled by ExecuteGeneralMovementsTotal and left on the page for later readers after a
        /// successful fetch.
        /// </summary>
        public ObservableCollection<GeneralMovement> GeneralMovements;
        /// <summary>
        /// Replaced by the constructor's argument. Its _IP is overwritten in place whenever a
        /// tunnel recovery finds a new address for this activity.
        /// </summary>
        public ActivityPlace activityPlace = new ActivityPlace();
        /// <summary>
        /// Null until the constructor's background fetch returns. A non-empty Msg on the first
        /// entry marks a status reply rather than a list of alarms.
        /// </summary>
        public List<Person> personsAlarms;
        /// <summary>
        /// One service client serves every request made from this page.
        /// </summary>
        private readonly WebApiServices services = new WebApiServices();
        /// <summary>
        /// Replaced on every barcode lookup and handed to ProductTrackingPage when the lookup
        /// succeeds.
        /// </summary>
        private List<Product> productDetails = new List<Product>();
        public List<ProductMovement> ProductsMovements;
        public List<TreasuryMovement> TreasuriesMovements;
        public List<Supplier> Suppliers;

        /// <summary>
        /// One-shot guard shared by every Execute method. The first tunnel retry in any of them
        /// sets it, and nothing in this page clears it. Every later tunnel reply, in any method,
        /// therefore goes straight to the offline alert.
        /// </summary>
        private bool isChecked = false;
        /// <summary>
        /// True while only the constructor's background alarms fetch has run. While true,
        /// ExecuteGetPersonsAlarms stays silent, skips the tunnel recovery and is the only path
        /// that updates Badge. PrepareGetPersonsNotes sets it to false before its visible fetch.
        /// </summary>
        private bool isInitializing = true;
        /// <summary>
        /// Raw server text from GetStartDate. It is kept so GetDatesRange can parse it again after
        /// ExecuteDatesRange has accepted it.
        /// </summary>
        private string startDate;
        /// <summary>
        /// Account filter from the last SetMovementReport call, passed to the three movement-report
        /// requests.
        /// </summary>
        private string accounts = "";
        /// <summary>
        /// User number filter for the report requests. It starts at "0" and is replaced by
        /// SetMovementReport or GetTreasuriesMovements.
        /// </summary>
        private string personNo = "0";

        /// <summary>
        /// Position of this activity in App.activityList. The tunnel recovery rereads the IP from
        /// that entry after UpdateActivities.
        /// </summary>
        public int index;
        bool allUsers;
        /// <summary>
        /// Last popup pushed from this page. OnBackButtonPressed uses a non-null value to decide
        /// whether the back button closes a popup instead of the page.
        /// </summary>
        PopupPage popupView;

        /// <summary>
        /// A barcode waiting to be looked up when this page appears again. GetProductByBarcode
        /// resets it to "" after each attempt, so returning to the page does not repeat the lookup.
        /// </summary>
        public static string CameraBarcode = "";

        /// <summary>
        /// Date range of the last report request. The report Execute methods return false without
        /// any request while from is null.
        /// </summary>
        public string from;
        public string to;
        public Person User;
        public List<ExchangePlace> Places;
        /// <summary>
        /// Set only by the four-argument constructor, so it refers to the most recently built page
        /// of that kind.
        /// </summary>
        public static OperationsPage Instance;

        /// <summary>
        /// Builds the view only. It sets no Instance, server address or User, and index stays 0 for
        /// any tunnel recovery.
        /// </summary>
        public OperationsPage()
        {
            InitializeComponent();
        }

        public OperationsPage(ActivityPlace activity, int index, Person person)
		{
            InitializeComponent();

            // Both index and Instance are set before the background fetch starts, because that
            // fetch reads index during a recovery.
            this.index = index;
            Instance = this;
            Title = activity._Name;
            activityPlace = activity;
            // SERVER_ADDRESS is static, so this address applies to every user of WebApiServices
            // until something assigns it again.
            WebApiServices.SERVER_ADDRESS = activity._IP;
            User = person;
            
            // Level "1" loses the prof pair. Level "2" also loses the access, account and customer
            // pairs. Any other Level keeps every button enabled at this step.
            if (person.Level == "1")
            {
                profButton.IsEnabled = false;
                profIButton.IsEnabled = false;
            }
            else if (person.Level == "2")
            {
                profButton.IsEnabled = false;
                profIButton.IsEnabled = false;
                accessButton.IsEnabled = false;
                accessIButton.IsEnabled = false;
                accountButton.IsEnabled = false;
                accountIButton.IsEnabled = false;
                customerButton.IsEnabled = false;
                customerIButton.IsEnabled = false;
            }

            // With no Permissions object, the buttons stay as the Level rules left them. When
            // Showing_Income is false, the account and treasury pairs are disabled on top of the
            // Level rules; they are never re-enabled.
            if (person.Permissions != null)
            {
                if (!person.Permissions.Showing_Income)
                {
                    accountButton.IsEnabled = false;
                    accountIButton.IsEnabled = false;
                    treasuryButton.IsEnabled = false;
                    treasuryIButton.IsEnabled = false;
                }
            }

            // Not awaited, so the constructor returns at once and personsAlarms may still be null
            // when the user asks for notes. Because isInitializing is still true, any failure here
            // shows nothing and only a successful list updates Badge.
            Task.Run(async () =>
            {
                await ExecuteGetPersonsAlarms();
            });
        }

        /// <summary>
        /// Returns true only when TestTrackService replies exactly "OK". A null reply shows the
        /// network alert. The tunnel, licence and UPDATE markers each get their own handling. Any
        /// other text ends at the final return false with no message.
        /// </summary>
        private async Task<bool> ExecuteProductTrackGet()
        {
            string result = await services.TestTrackService();

            if (result == null)
            {
                await DisplayAlert("Network error", "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                return false;
            }

            if (result == "OK")
            {
                return true;
            }
            else if (result.Contains("Tunnel") && result.Contains("not found"))
            {
                // Recovery step: UpdateActivities refreshes App.activityList. If it fails, the
                // update error alert is shown. If it succeeds but the entry at index still has the
                // current address, retrying would reach the same endpoint, so the offline alert is
                // shown instead.
                bool isUpdate = await services.UpdateActivities();
                if (isUpdate)
                {
                    if (WebApiServices.SERVER_ADDRESS != App.activityList[index]._IP)
                    {
                        // The new IP is written to both activityPlace and the static address
                        // before the retry, so the recursive call already uses it.
                        activityPlace._IP = App.activityList[index]._IP;
                        WebApiServices.SERVER_ADDRESS = activityPlace._IP;

                        // Example: the first tunnel reply finds isChecked false, sets it and calls
                        // this method once more. If that retry meets another tunnel reply with yet
                        // another IP, isChecked is already true and the offline alert ends the
                        // chain. The recursion therefore never goes deeper than one retry.
                        if (!isChecked)
                        {
                            isChecked = true;
                            return await ExecuteProductTrackGet();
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
                    await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                    return false;
                }
            }
            else if (result.Contains("نسخة غير مرخصة"))
            {
                await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                return false;
            }
            else if (result.Contains("UPDATE"))
            {
                await DisplayAlert("تنبيه", "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة", "ok");
                return false;
            }

            // Reached by any reply that is neither "OK" nor one of the known markers.
            return false;
        }

        private async Task GetProductTrack()
        {
            // The using block disposes the loading dialog on every exit, including the early
            // return after a failed connectivity check.
            using (UserDialogs.Instance.Loading("يرجى الانتظار...", null, null, true, MaskType.Black))
            {
                await Task.Delay(100);

                bool isConnect = await App.IsConnected();

                if (!isConnect)
                {
                    await DisplayAlert("تنبيه", App.errorMessage, "ok");
                    return;
                }

                // ProductNameTrackPage is pushed only after the track service has answered "OK".
                bool isSuccess = await ExecuteProductTrackGet();
                if (isSuccess)
                {
                    await Navigation.PushAsync(new ProductNameTrackPage(index, activityPlace));
                }
            }
        }

        /// <summary>
        /// The checks run in a fixed order: null, EMPTY, licence marker, tunnel, then a date parse.
        /// A reply holding several markers takes the first branch that matches. There is no UPDATE
        /// branch here, so an UPDATE reply falls through to the parse and ends with the network
        /// alert.
        /// </summary>
        private async Task<bool> ExecuteDatesRange()
        {
            startDate = await services.GetStartDate();

            if (startDate == null)
            {
                await DisplayAlert("Network error", "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                return false;
            }

            // An empty data set is shown as a short toast, not as a modal alert, and counts as
            // failure so no page opens.
            if (startDate.Contains("EMPTY"))
            {
                var toast = new ToastConfig("لا يوجد بيانات حاليا");
                toast.SetDuration(1500);
                toast.SetBackgroundColor(Color.FromHex("#039be5"));
                UserDialogs.Instance.Toast(toast);

                return false;
            }

            if (startDate.Contains("نسخة غير مرخصة"))
            {
                await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                return false;
            }

            // Same recovery as in ExecuteProductTrackGet. The retry fetches startDate again into
            // the shared field.
            if (startDate.Contains("Tunnel") && startDate.Contains("not found"))
            {
                bool isUpdate = await services.UpdateActivities();
                if (isUpdate)
                {
                    if (WebApiServices.SERVER_ADDRESS != App.activityList[index]._IP)
                    {
                        activityPlace._IP = App.activityList[index]._IP;
                        WebApiServices.SERVER_ADDRESS = activityPlace._IP;

                        if (!isChecked)
                        {
                            isChecked = true;
                            return await ExecuteDatesRange();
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
                    await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                    return false;
                }
            }

            // Any other text that is not a date, such as a route-not-found reply, is a failure.
            if (DateTime.TryParse(startDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            {
                //success
                return true;
            }
            // Reached when the text passed every marker check but did not parse as a date in the
            // invariant culture.
            await DisplayAlert("Network error", "حدث خطا اثناء الاتصال بالمنظومة", "ok");
            return false;
        }

        /// <summary>
        /// Offers three search modes. Cancel, or any result that matches none of the three cases,
        /// falls out of the switch and does nothing.
        /// </summary>
        private async void ReadBarcode(object sender, EventArgs e)
        {
            string choice = await DisplayActionSheet("تتبع الصنف:",
               "الغاء", null, "بحث بالكاميرا", "بحث بالاسم", "بحث يدوي");

            switch (choice)
            {
                case "بحث بالكاميرا":

                    // On Android the scan goes through a platform camera service that receives
                    // this page. Other platforms push BarcodeScannerPage, which hands
                    // back its result through CameraBarcode, consumed in OnAppearing.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // The service receives this page, so the scan result can come back to its
                        // public members.
                        DependencyService.Get<ICameraScan>().Scan(this);
                    }
                    else
                    {
                        // After this page is pushed, nothing more runs here. The lookup happens
                        // later, in OnAppearing, once the scanner page has set CameraBarcode and
                        // been popped.
                        var scanner = new BarcodeScannerPage();
                        await Navigation.PushAsync(scanner);
                    }
                    break;

                case "بحث يدوي":
                    // Kept in popupView so the hardware back button can close it. The popup gets
                    // this page so it can call GetProductByBarcode.
                    popupView = new ManualBarcodePage(this);
                    await PopupNavigation.Instance.PushAsync(popupView);
                    break;

                case "بحث بالاسم":
                    // Search by name goes through GetProductTrack, which first tests the track
                    // service and only then opens the name search page.
                    await GetProductTrack();
                    break;
            }
        }

        /// <summary>
        /// Pushes a ZXing scanner page whose result handler stops scanning as soon as the first
        /// code is read. The handler then posts the pop and the lookup to the main thread. The pop
        /// runs before the lookup, so ProductTrackingPage lands on this page rather than on the
        /// scanner.
        /// </summary>
        public async Task StartZxing()
        {
            var scanPage = new ZXingScannerPage();
            scanPage.OnScanResult += (result) =>
            {
                // The beep plays and IsScanning is cleared inside the handler itself, before the
                // main-thread work. This keeps further frames from reporting more results while
                // the pop is pending.
                DependencyService.Get<IAudio>().PlayAudioFile("beep.mp3");
                scanPage.IsScanning = false;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync();
                    await GetProductByBarcode(result.Text);
                });
            };

            await Navigation.PushAsync(scanPage);
        }

        /// <summary>
        /// Shared entry point for every search mode that yields a barcode. It checks connectivity,
        /// runs ExecuteGetProductByBarcode and opens ProductTrackingPage with productDetails on
        /// success. CameraBarcode is reset on the offline path and after the lookup, so OnAppearing
        /// does not fire the same lookup again.
        /// </summary>
        public async Task GetProductByBarcode(string barcode)
        {
            using (UserDialogs.Instance.Loading("يرجى الانتظار...", null, null, true, MaskType.Black))
            {
                await Task.Delay(100);

                bool isConnect = await App.IsConnected();

                if (!isConnect)
                {
                    await DisplayAlert("تنبيه", App.errorMessage, "ok");
                    CameraBarcode = "";
                    return;
                }

                bool isSuccess = await ExecuteGetProductByBarcode(barcode);

                if (isSuccess)
                {
                    await Navigation.PushAsync(new ProductTrackingPage(productDetails));
                }

                CameraBarcode = "";
            }
        }

        /// <summary>
        /// Succeeds only for a non-empty list whose first item has a null Msg; no other item is
        /// inspected. A null list shows the network alert and an empty list shows a toast. A
        /// first-item Msg matching none of the four markers ends at the final return false without
        /// a message.
        /// </summary>
        private async Task<bool> ExecuteGetProductByBarcode(string barcode)
        {
            productDetails = await services.GetProductDetails(barcode);

            if (productDetails == null)
            {
                await DisplayAlert("Network error", "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                return false;
            }

            if (productDetails.Count == 0)
            {
                var toast = new ToastConfig("لا يوجد بيانات حاليا");
                toast.SetDuration(1500);
                toast.SetBackgroundColor(Color.FromHex("#039be5"));
                UserDialogs.Instance.Toast(toast);

                return false;
            }

            if (productDetails[0].Msg != null)
            {
                // Same one-shot tunnel recovery as the other Execute methods. The retry reuses the
                // same barcode argument.
                if (productDetails[0].Msg.Contains("Tunnel") && productDetails[0].Msg.Contains("not found"))
                {
                    bool isUpdate = await services.UpdateActivities();
                    if (isUpdate)
                    {
                        if (WebApiServices.SERVER_ADDRESS != App.activityList[index]._IP)
                        {
                            activityPlace._IP = App.activityList[index]._IP;
                            WebApiServices.SERVER_ADDRESS = activityPlace._IP;

                            if (!isChecked)
                            {
                                isChecked = true;
                                return await ExecuteGetProductByBarcode(barcode);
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
                        await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                        return false;
                    }
                }
                else if (productDetails[0].Msg.Contains("نسخة غير مرخصة"))
                {
                    await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                    return false;
                }
                else if (productDetails[0].Msg.Contains("UPDATE"))
                {
                    await DisplayAlert("تنبيه", "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة", "ok");
                    return false;
                }
                else if (productDetails[0].Msg.Contains("EMPTY"))
                {
                    // For this product lookup, an EMPTY marker shows a product-specific modal
                    // alert instead of the toast used for an empty list.
                    await DisplayAlert("تنبيه", "لايوجد بيانات لهذا المنتج", "ok");
                    return false;
                }
            }
            else
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens DatesRangePage starting at the server's start date. The date is parsed back from
        /// startDate with the invariant culture, which ExecuteDatesRange has already confirmed
        /// works for this text.
        /// </summary>
        private async void GetDatesRange(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("يرجى الانتظار...", null, null, true, MaskType.Black))
            {
                await Task.Delay(100);

                bool isConnect = await App.IsConnected();

                if (!isConnect)
                {
                    await DisplayAlert("تنبيه", App.errorMessage, "ok");
                    return;
                }

                bool isSuccess = await ExecuteDatesRange();

                if (isSuccess)
                {
                    // The "yyyy-M-d" pattern drops leading zeros. For example, the fifth day of
                    // the third month is written with month 3 and day 5, not 03 and 05.
                    DateTime sdate = DateTime.Parse(startDate, CultureInfo.InvariantCulture);
                    await Navigation.PushAsync(new DatesRangePage(sdate.ToString("yyyy-M-d", new CultureInfo("ar-AE")), activityPlace, index));
                }
            }
        }

        /// <summary>
        /// Opens the page with no loading dialog and no connectivity check; that page receives the
        /// activity and index.
        /// </summary>
        private async void GetAccessControl(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AccessControlDatePage(activityPlace, index));
        }

        /// <summary>
        /// Like GetAccessControl, this navigates at once; any fetching is left to
        /// ProductControlPage.
        /// </summary>
        private async void ShowProductManagement(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ProductControlPage(activityPlace, index));
        }

        /// <summary>
        /// Returns true only for a non-empty list whose first entry has an empty Msg. Every failure
        /// branch checks isInitializing first, so the background call from the constructor stays
        /// silent. A visible call from PrepareGetPersonsNotes shows the usual alerts and toasts.
        /// </summary>
        private async Task<bool> ExecuteGetPersonsAlarms()
        {
            personsAlarms = await services.GetPersonsAlarms();

            if (personsAlarms != null)
            {
                if (personsAlarms.Count > 0)
                {
                    if (personsAlarms[0].Msg != "")
                    {
                        // The !isInitializing term keeps the background call from running
                        // UpdateActivities. During initialization a tunnel reply fails this test,
                        // matches none of the later markers and reaches the silent else branch.
                        if (personsAlarms[0].Msg.Contains("Tunnel") && personsAlarms[0].Msg.Contains("not found") && !isInitializing)
                        {
                            bool isUpdate = await services.UpdateActivities();
                            if (isUpdate)
                            {
                                if (WebApiServices.SERVER_ADDRESS != App.activityList[index]._IP)
                                {
                                    activityPlace._IP = App.activityList[index]._IP;
                                    WebApiServices.SERVER_ADDRESS = activityPlace._IP;

                                    if (!isChecked)
                                    {
                                        isChecked = true;
                                        // The retry runs with isInitializing already false,
                                        // because this branch is only reached after
                                        // PrepareGetPersonsNotes has cleared it.
                                        return await ExecuteGetPersonsAlarms();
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
                                await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                                return false;
                            }
                        }
                        else if (personsAlarms[0].Msg.Contains("نسخة غير مرخصة"))
                        {
                            if (!isInitializing)
                            {
                                await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                            }
                            return false;
                        }
                        else if (personsAlarms[0].Msg.Contains("UPDATE"))
                        {
                            if (!isInitializing)
                            {
                                await DisplayAlert("تنبيه", "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة", "ok");
                            }
                            return false;
                        }
                        else if (personsAlarms[0].Msg.Contains("EMPTY"))
                        {
                            if (!isInitializing)
                            {
                                var toast = new ToastConfig("لا يوجد بيانات حاليا");
                                toast.SetDuration(1500);
                                toast.SetBackgroundColor(Color.FromHex("#039be5"));
                                UserDialogs.Instance.Toast(toast);
                            }
                            return false;
                        }
                        else
                        {
                            if (!isInitializing)
                            {
                                await DisplayAlert("Network error", "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                            }
                            return false;
                        }
                    }
                    else
                    {
                        // Badge is only set on the initial background load. Example: three data
                        // entries give a Badge reading 3 in white on red. The call is posted to
                        // the main thread because the constructor runs this method through
                        // Task.Run.
                        if (isInitializing)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Badge.Text = personsAlarms.Count.ToString();
                                Badge.TextColor = Color.White;
                                Badge.BackgroundColor = Color.Red;
                            });

                            return true;
                        }

                        return true;
                    }
                }
                else
                {
                    // An empty list is a failure; the toast appears only on a visible fetch.
                    if (!isInitializing)
                    {
                        var toast = new ToastConfig("لا يوجد بيانات حاليا");
                        toast.SetDuration(1500);
                        toast.SetBackgroundColor(Color.FromHex("#039be5"));
                        UserDialogs.Instance.Toast(toast);
                    }
                    return false;
                }
            }
            else
            {
                if (!isInitializing)
                {
                    await DisplayAlert("Network error", "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                }
                return false;
            }
        }

        /// <summary>
        /// Checks that the persons service answers "OK" before PersonsPage opens; no data is kept
        /// here. There is no UPDATE branch, so an UPDATE reply or any other unmatched text returns
        /// false with no message.
        /// </summary>
        private async Task<bool> ExecutePersonsGet()
        {
            string result = await services.TestService();

            if (result == null)
            {
                await DisplayAlert("Network error", "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                return false;
            }

            if (result == "OK")
            {
                return true;
            }
            else if (result.Contains("Tunnel") && result.Contains("not found"))
            {
                bool isUpdate = await services.UpdateActivities();
                if (isUpdate)
                {
                    if (WebApiServices.SERVER_ADDRESS != App.activityList[index]._IP)
                    {
                        activityPlace._IP = App.activityList[index]._IP;
                        WebApiServices.SERVER_ADDRESS = activityPlace._IP;

                        if (!isChecked)
                        {
                            isChecked = true;
                            return await ExecutePersonsGet();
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
                    await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                    return false;
                }
            }
            else if (result.Contains("نسخة غير مرخصة"))
            {
                await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                return false;
            }

            return false;
        }

        /// <summary>
        /// Reads the from, to, accounts and personNo fields that SetMovementReport stores just
        /// before calling. It returns false with no message while from is null. Success requires a
        /// non-empty list whose first item has a null Msg.
        /// </summary>
        private async Task<bool> ExecuteProductsMovement()
        {
            if (from == null) return false;

            ProductsMovements = await services.GetProductsMovement(from, to, accounts, personNo);

            if (ProductsMovements == null)
            {
                await DisplayAlert("Network error", "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                return false;
            }

            if (ProductsMovements.Count == 0)
            {
                var toast = new ToastConfig("لا يوجد بيانات حاليا");
                toast.SetDuration(1500);
                toast.SetBackgroundColor(Color.FromHex("#039be5"));
                UserDialogs.Instance.Toast(toast);

                return false;
            }

            if (ProductsMovements[0].Msg != null)
            {
                if (ProductsMovements[0].Msg.Contains("Tunnel") && ProductsMovements[0].Msg.Contains("not found"))
                {
                    bool isUpdate = await services.UpdateActivities();
                    if (isUpdate)
                    {
                        if (WebApiServices.SERVER_ADDRESS != App.activityList[index]._IP)
                        {
                            activityPlace._IP = App.activityList[index]._IP;
                            WebApiServices.SERVER_ADDRESS = activityPlace._IP;

                            if (!isChecked)
                            {
                                isChecked = true;
                                // The retry sends the same stored filters to the new address.
                                return await ExecuteProductsMovement();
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
                        await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                        return false;
                    }
                }
                else if (ProductsMovements[0].Msg.Contains("نسخة غير مرخصة"))
                {
                    await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                    return false;
                }
                else if (ProductsMovements[0].Msg.Contains("UPDATE"))
                {
                    await DisplayAlert("تنبيه", "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة", "ok");
                    return false;
                }
                else if (ProductsMovements[0].Msg.Contains("EMPTY"))
                {
                    // For this report, EMPTY is shown as a modal alert, while an empty list gets a
                    // toast.
                    await DisplayAlert("تنبيه", "لا يوجد بيانات حاليا", "ok");
                    return false;
                }
            }
            else
            {
                return true;
            }

            // Reached when the first item has a Msg that matches none of the four markers.
            return false;
        }

        /// <summary>
        /// Unlike the other list fetches, success is the default here. A first-item Msg that
        /// matches none of the tunnel, licence or UPDATE markers returns true, and there is no
        /// EMPTY branch.
        /// </summary>
        private async Task<bool> ExecuteGetReportUsers()
        {
            ReportUsers = await services.GetReportUsers();

            if (ReportUsers == null)
            {
                await DisplayAlert("Network error", "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                return false;
            }

            if (ReportUsers.Count == 0)
            {
                var toast = new ToastConfig("لا يوجد بيانات حاليا");
                toast.SetDuration(1500);
                toast.SetBackgroundColor(Color.FromHex("#039be5"));
                UserDialogs.Instance.Toast(toast);

                return false;
            }

            if (ReportUsers[0].Msg.Contains("Tunnel") && ReportUsers[0].Msg.Contains("not found"))
            {
                bool isUpdate = await services.UpdateActivities();
                if (isUpdate)
                {
                    if (WebApiServices.SERVER_ADDRESS != App.activityList[index]._IP)
                    {
                        activityPlace._IP = App.activityList[index]._IP;
                        WebApiServices.SERVER_ADDRESS = activityPlace._IP;

                        if (!isChecked)
                        {
                            isChecked = true;
                            // The retry refills ReportUsers from the new address before
                            // DatePopupPage can read it.
                            return await ExecuteGetReportUsers();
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
                    await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                    return false;
                }
            }
            else if (ReportUsers[0].Msg.Contains("نسخة غير مرخصة"))
            {
                await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                return false;
            }
            else if (ReportUsers[0].Msg.Contains("UPDATE"))
            {
                await DisplayAlert("تنبيه", "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة", "ok");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows the date and filter popup only after the report user list has loaded, because the
        /// popup reads ReportUsers from this page.
        /// </summary>
        private async void GetPersonList(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("يرجى الانتظار...", null, null, true, MaskType.Black))
            {
                await Task.Delay(100);

                bool isConnect = await App.IsConnected();

                if (!isConnect)
                {
                    await DisplayAlert("تنبيه", App.errorMessage, "ok");
                    return;
                }

                bool isSuccess = await ExecuteGetReportUsers();

                if (isSuccess)
                {
                    // The popup receives this page and is stored in popupView so the back button
                    // can close it.
                    popupView = new DatePopupPage(this);
                    await PopupNavigation.Instance.PushAsync(popupView);
                }
            }
        }

        /// <summary>
        /// Entry point for the three movement reports. The filters are copied into fields first
        /// because the Execute methods read the fields, not these parameters. The option values
        /// "PM", "TMD" and "GMT" each select one report; any other value only updates the fields.
        /// No connectivity check runs on this path.
        /// </summary>
        public async Task SetMovementReport(string from, string to, string option, string accounts, string user)
        {
            this.from = from;
            this.to = to;
            this.accounts = accounts;
            this.personNo = user;

            using (UserDialogs.Instance.Loading("يرجى الانتظار...", null, null, true, MaskType.Black))
            {
                await Task.Delay(100);

                if (option == "PM")
                {
                    bool isSuccess = await ExecuteProductsMovement();
                    if (isSuccess)
                    {
                        await Navigation.PushAsync(new ProductsMovementPage(ProductsMovements));
                    }
                }

                if (option == "TMD")
                {
                    bool isSuccess = await ExecuteTotalMovementDetails();
                    if (isSuccess)
                    {
                        // Regroups the server totals into one group per account. Example: a
                        // TotalMovement for one account with two Movements becomes one
                        // GroupedTotalMovementModel with the account's totals. It holds two
                        // TotalMovementModel rows, added through the group's own Add.
                        ObservableCollection<GroupedTotalMovementModel> models = new ObservableCollection<GroupedTotalMovementModel>();

                        foreach (var total in TotalMovements)
                        {
                            GroupedTotalMovementModel model = new GroupedTotalMovementModel();
                            model.Account = total.Account;
                            model.TotalPaid = total.TotalPaid;
                            model.TotalValues = total.TotalValues;
                            model.TotalDiscount = total.TotalDiscount;

                            foreach (var move in total.Movements)
                            {
                                TotalMovementModel row = new TotalMovementModel();
                                row.CustomerName = move.CustomerName;
                                row.Value = move.Value;
                                row.Paid = move.Paid;
                                row.Discount = move.Discount;

                                model.Add(row);
                            }

                            models.Add(model);
                        }
                        // The details page receives only the regrouped models, not TotalMovements.
                        await Navigation.PushAsync(new TotalMovementDetailsPage(models));
                    }
                }

                if (option == "GMT")
                {
                    bool isSuccess = await ExecuteGeneralMovementsTotal();
                    if (isSuccess)
                    {
                        // MovementsGeneralTotalPage is given no data; its view model reads
                        // GeneralMovements from this page through Instance.
                        await Navigation.PushAsync(new MovementsGeneralTotalPage());
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as ExecuteProductsMovement, but it fills the GeneralMovements collection
        /// that the general total page reads.
        /// </summary>
        private async Task<bool> ExecuteGeneralMovementsTotal()
        {
            if (from == null) return false;

            GeneralMovements = await services.GetGeneralMovementsTotal(from, to, accounts, personNo);

            if (GeneralMovements == null)
            {
                await DisplayAlert("Network error", "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                return false;
            }

            if (GeneralMovements.Count == 0)
            {
                var toast = new ToastConfig("لا يوجد بيانات حاليا");
                toast.SetDuration(1500);
                toast.SetBackgroundColor(Color.FromHex("#039be5"));
                UserDialogs.Instance.Toast(toast);

                return false;
            }

            if (GeneralMovements[0].Msg != null)
            {
                if (GeneralMovements[0].Msg.Contains("Tunnel") && GeneralMovements[0].Msg.Contains("not found"))
                {
                    bool isUpdate = await services.UpdateActivities();
                    if (isUpdate)
                    {
                        if (WebApiServices.SERVER_ADDRESS != App.activityList[index]._IP)
                        {
                            activityPlace._IP = App.activityList[index]._IP;
                            WebApiServices.SERVER_ADDRESS = activityPlace._IP;

                            if (!isChecked)
                            {
                                isChecked = true;
                                // The retry replaces GeneralMovements with the new server's reply.
                                return await ExecuteGeneralMovementsTotal();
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
                        await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                        return false;
                    }
                }
                else if (GeneralMovements[0].Msg.Contains("نسخة غير مرخصة"))
                {
                    await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                    return false;
                }
                else if (GeneralMovements[0].Msg.Contains("UPDATE"))
                {
                    await DisplayAlert("تنبيه", "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة", "ok");
                    return false;
                }
                else if (GeneralMovements[0].Msg.Contains("EMPTY"))
                {
                    await DisplayAlert("تنبيه", "لا يوجد بيانات حاليا", "ok");
                    return false;
                }
            }
            else
            {
                return true;
            }

            // Reached when the first item has a Msg that matches none of the known markers.
            return false;
        }

        /// <summary>
        /// Same pattern as ExecuteProductsMovement, filling TotalMovements for the grouping step in
        /// SetMovementReport.
        /// </summary>
        private async Task<bool> ExecuteTotalMovementDetails()
        {
            if (from == null) return false;

            TotalMovements = await services.GetTotalMovementDetails(from, to, accounts, personNo);

            if (TotalMovements == null)
            {
                await DisplayAlert("Network error", "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                return false;
            }

            if (TotalMovements.Count == 0)
            {
                var toast = new ToastConfig("لا يوجد بيانات حاليا");
                toast.SetDuration(1500);
                toast.SetBackgroundColor(Color.FromHex("#039be5"));
                UserDialogs.Instance.Toast(toast);

                return false;
            }

            if (TotalMovements[0].Msg != null)
            {
                if (TotalMovements[0].Msg.Contains("Tunnel") && TotalMovements[0].Msg.Contains("not found"))
                {
                    bool isUpdate = await services.UpdateActivities();
                    if (isUpdate)
                    {
                        if (WebApiServices.SERVER_ADDRESS != App.activityList[index]._IP)
                        {
                            activityPlace._IP = App.activityList[index]._IP;
                            WebApiServices.SERVER_ADDRESS = activityPlace._IP;

                            if (!isChecked)
                            {
                                isChecked = true;
                                // The retry replaces TotalMovements with the reply from the new
                                // address.
                                return await ExecuteTotalMovementDetails();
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
                        await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                        return false;
                    }
                }
                else if (TotalMovements[0].Msg.Contains("نسخة غير مرخصة"))
                {
                    await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                    return false;
                }
                else if (TotalMovements[0].Msg.Contains("UPDATE"))
                {
                    await DisplayAlert("تنبيه", "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة", "ok");
                    return false;
                }
                else if (TotalMovements[0].Msg.Contains("EMPTY"))
                {
                    await DisplayAlert("تنبيه", "لا يوجد بيانات حاليا", "ok");
                    return false;
                }
            }
            else
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// While a popup from this page is on the popup stack, back closes that popup and returns
        /// true so the page stays. popupView is then cleared, so the next back press reaches base
        /// navigation. If popupView is set but the stack is empty, base handling runs and popupView
        /// is left as it is.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (popupView != null)
            {
                if (PopupNavigation.Instance.PopupStack.Count != 0)
                {
                    // The pop is started without awaiting, because this override must return its
                    // bool synchronously.
                    PopupNavigation.Instance.PopAsync();
                    popupView = null;

                    return true;
                }
                else
                {
                    return base.OnBackButtonPressed();
                }
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }

        /// <summary>
        /// Opens the customer notes page. It fetches again only if the background load returned
        /// nothing, an empty list or a status Msg, otherwise it reuses the cached list. Clearing
        /// isInitializing first makes failures visible and turns on the tunnel recovery.
        /// </summary>
        public async Task PrepareGetPersonsNotes()
        {
            // First branch: the background load has not returned yet or returned null, so the
            // alarms are fetched visibly.
            if (personsAlarms == null)
            {
                // Cleared before the fetch so failures show messages and the tunnel recovery is
                // allowed. It is never set back to true.
                isInitializing = false;
                using (UserDialogs.Instance.Loading("يرجى الانتظار...", null, null, true, MaskType.Black))
                {
                    await Task.Delay(100);

                    bool isConnect = await App.IsConnected();

                    if (!isConnect)
                    {
                        await DisplayAlert("تنبيه", App.errorMessage, "ok");
                        return;
                    }

                    bool isSuccess = await ExecuteGetPersonsAlarms();

                    if (isSuccess)
                    {
                        await Navigation.PushAsync(new PersonsNotesPage(personsAlarms));
                    }
                }
            }
            else if (personsAlarms.Count == 0 || personsAlarms[0].Msg != "")
            {
                isInitializing = false;
                using (UserDialogs.Instance.Loading("يرجى الانتظار...", null, null, true, MaskType.Black))
                {
                    await Task.Delay(100);

                    bool isConnect = await App.IsConnected();

                    if (!isConnect)
                    {
                        await DisplayAlert("تنبيه", App.errorMessage, "ok");
                        return;
                    }

                    bool isSuccess = await ExecuteGetPersonsAlarms();

                    if (isSuccess)
                    {
                        await Navigation.PushAsync(new PersonsNotesPage(personsAlarms));
                    }
                }
            }
            else
            {
                // Third branch: the cached list is data, the same test IsAlarmsAvailable uses, so
                // it is reused with no loading dialog and no connectivity check.
                await Navigation.PushAsync(new PersonsNotesPage(personsAlarms));
            }
        }

        /// <summary>
        /// Opens the person options popup and passes this page so it can call back into
        /// GetPersonsAccounts or PrepareGetPersonsNotes.
        /// </summary>
        private async void GetPersons(object sender, EventArgs e)
        {
            popupView = new PersonOptionsPopupPage(this);
            await PopupNavigation.Instance.PushAsync(popupView);
        }

        /// <summary>
        /// Tests the persons service, then opens PersonsPage with only the activity.
        /// ExecutePersonsGet stores no list, so PersonsPage gets no data from this page.
        /// </summary>
        public async Task GetPersonsAccounts()
        {
            using (UserDialogs.Instance.Loading("يرجى الانتظار...", null, null, true, MaskType.Black))
            {
                await Task.Delay(100);

                bool isConnect = await App.IsConnected();

                if (!isConnect)
                {
                    await DisplayAlert("تنبيه", App.errorMessage, "ok");
                    return;
                }

                bool isSuccess = await ExecutePersonsGet();

                if (isSuccess)
                {
                    await Navigation.PushAsync(new PersonsPage(activityPlace));
                }
            }
        }

        /// <summary>
        /// After confirmation, deletes the file named after the activity if one exists, then pops
        /// this page. Declining leaves both the file and the navigation stack unchanged.
        /// </summary>
        private async void Logout(object sender, EventArgs e)
        {
            bool answer = await DisplayAlert("تنبيه", "تسجيل الخروج؟", "خروج", "إلغاء");

            if (answer)
            {
                if (DependencyService.Get<IFileService>().IsFileExist(activityPlace._Name))
                {
                    DependencyService.Get<IFileService>().DeleteUserFile(activityPlace._Name);
                }
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// base.OnAppearing runs first. A non-empty CameraBarcode, left by the scanner flow, starts
        /// the lookup each time the page becomes visible, until GetProductByBarcode clears it.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (CameraBarcode != "")
            {
                await GetProductByBarcode(CameraBarcode);
            }
        }

        /// <summary>
        /// True only for a non-null, non-empty alarms list whose first entry has an empty Msg. This
        /// matches the test PrepareGetPersonsNotes uses to reuse its cache.
        /// </summary>
        public bool IsAlarmsAvailable()
        {
            if (personsAlarms != null)
            {
                if (personsAlarms.Count > 0)
                {
                    if (personsAlarms[0].Msg == "")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Loads the treasury users into ReportUsers, then opens TreasuryPopupPage. That popup is
        /// given no reference to this page, so any data or callbacks it uses must come through
        /// Instance.
        /// </summary>
        private async void GetTreasuryUsers(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("يرجى الانتظار...", null, null, true, MaskType.Black))
            {
                await Task.Delay(100);

                bool isConnect = await App.IsConnected();

                if (!isConnect)
                {
                    await DisplayAlert("تنبيه", App.errorMessage, "ok");
                    return;
                }

                bool isSuccess = await ExecuteGetTreasuryUsers();

                if (isSuccess)
                {
                    popupView = new TreasuryPopupPage();
                    await PopupNavigation.Instance.PushAsync(popupView);
                }
            }
        }

        /// <summary>
        /// Stores the range and user in the shared fields for ExecuteGetTreasuriesMovements.
        /// accounts is left untouched because the treasury request does not take it.
        /// </summary>
        public async Task GetTreasuriesMovements(string dateFrom, string dateTo, string userNo)
        {
            this.from = dateFrom;
            this.to = dateTo;
            this.personNo = userNo;

            using (UserDialogs.Instance.Loading("يرجى الانتظار...", null, null, true, MaskType.Black))
            {
                await Task.Delay(100);

                bool isConnect = await App.IsConnected();

                if (!isConnect)
                {
                    await DisplayAlert("تنبيه", App.errorMessage, "ok");
                    return;
                }

                bool isSuccess = await ExecuteGetTreasuriesMovements();
                if (isSuccess)
                {
                    await Navigation.PushAsync(new TreasuryMovementsPage(TreasuriesMovements));
                }
            }
        }

        /// <summary>
        /// Same pattern as the other report fetches, using from, to and personNo. It returns false
        /// without any request while from is null.
        /// </summary>
        public async Task<bool> ExecuteGetTreasuriesMovements()
        {
            if (from == null) return false;

            TreasuriesMovements = await services.GetTreasuriesMovements(from, to, personNo);

            if (TreasuriesMovements == null)
            {
                await DisplayAlert("Network error", "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                return false;
            }

            if (TreasuriesMovements.Count == 0)
            {
                var toast = new ToastConfig("لا يوجد بيانات حاليا");
                toast.SetDuration(1500);
                toast.SetBackgroundColor(Color.FromHex("#039be5"));
                UserDialogs.Instance.Toast(toast);

                return false;
            }

            if (TreasuriesMovements[0].Msg != null)
            {
                if (TreasuriesMovements[0].Msg.Contains("Tunnel") && TreasuriesMovements[0].Msg.Contains("not found"))
                {
                    bool isUpdate = await services.UpdateActivities();
                    if (isUpdate)
                    {
                        if (WebApiServices.SERVER_ADDRESS != App.activityList[index]._IP)
                        {
                            activityPlace._IP = App.activityList[index]._IP;
                            WebApiServices.SERVER_ADDRESS = activityPlace._IP;

                            if (!isChecked)
                            {
                                isChecked = true;
                                // The retry fetches the treasury movements again with the same
                                // stored range.
                                return await ExecuteGetTreasuriesMovements();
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
                        await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                        return false;
                    }
                }
                else if (TreasuriesMovements[0].Msg.Contains("نسخة غير مرخصة"))
                {
                    await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                    return false;
                }
                else if (TreasuriesMovements[0].Msg.Contains("UPDATE"))
                {
                    await DisplayAlert("تنبيه", "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة", "ok");
                    return false;
                }
                else if (TreasuriesMovements[0].Msg.Contains("EMPTY"))
                {
                    await DisplayAlert("تنبيه", "لا يوجد بيانات حاليا", "ok");
                    return false;
                }
            }
            else
            {
                return true;
            }

            // Reached when the first item has a Msg that matches none of the four markers.
            return false;
        }

        /// <summary>
        /// Overwrites ReportUsers, which ExecuteGetReportUsers also fills. As there, any first-item
        /// Msg that matches none of the tunnel, licence or UPDATE markers counts as success.
        /// </summary>
        public async Task<bool> ExecuteGetTreasuryUsers()
        {
            ReportUsers = await services.GetTreasuryUsers();

            if (ReportUsers == null)
            {
                await DisplayAlert("Network error", "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                return false;
            }

            if (ReportUsers.Count == 0)
            {
                var toast = new ToastConfig("لا يوجد بيانات حاليا");
                toast.SetDuration(1500);
                toast.SetBackgroundColor(Color.FromHex("#039be5"));
                UserDialogs.Instance.Toast(toast);

                return false;
            }

            if (ReportUsers[0].Msg.Contains("Tunnel") && ReportUsers[0].Msg.Contains("not found"))
            {
                bool isUpdate = await services.UpdateActivities();
                if (isUpdate)
                {
                    if (WebApiServices.SERVER_ADDRESS != App.activityList[index]._IP)
                    {
                        activityPlace._IP = App.activityList[index]._IP;
                        WebApiServices.SERVER_ADDRESS = activityPlace._IP;

                        if (!isChecked)
                        {
                            isChecked = true;
                            // The retry refills ReportUsers with the treasury user list from the
                            // new address.
                            return await ExecuteGetTreasuryUsers();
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
                    await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                    return false;
                }
            }
            else if (ReportUsers[0].Msg.Contains("نسخة غير مرخصة"))
            {
                await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                return false;
            }
            else if (ReportUsers[0].Msg.Contains("UPDATE"))
            {
                await DisplayAlert("تنبيه", "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة", "ok");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads the supplier list before opening PurchasesPage, which receives no data directly.
        /// </summary>
        private async void OpenPurchases(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("يرجى الانتظار...", null, null, true, MaskType.Black))
            {
                await Task.Delay(100);

                bool isConnect = await App.IsConnected();

                if (!isConnect)
                {
                    await DisplayAlert("تنبيه", App.errorMessage, "ok");
                    return;
                }

                bool isSuccess = await ExecuteGetSuppliers();

                if (isSuccess)
                {
                    await Navigation.PushAsync(new PurchasesPage());
                }
            }
        }

        /// <summary>
        /// Fills Suppliers; success requires a non-empty list whose first item has a null Msg.
        /// EMPTY is tested before UPDATE here, so a Msg holding both shows the no-data alert.
        /// </summary>
        private async Task<bool> ExecuteGetSuppliers()
        {
            Suppliers = await services.GetSuppliers();

            if (Suppliers == null)
            {
                await DisplayAlert("Network error", "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                return false;
            }

            if (Suppliers.Count == 0)
            {
                var toast = new ToastConfig("لا يوجد بيانات حاليا");
                toast.SetDuration(1500);
                toast.SetBackgroundColor(Color.FromHex("#039be5"));
                UserDialogs.Instance.Toast(toast);

                return false;
            }

            if (Suppliers[0].Msg != null)
            {
                if (Suppliers[0].Msg.Contains("Tunnel") && Suppliers[0].Msg.Contains("not found"))
                {
                    bool isUpdate = await services.UpdateActivities();
                    if (isUpdate)
                    {
                        if (WebApiServices.SERVER_ADDRESS != App.activityList[index]._IP)
                        {
                            activityPlace._IP = App.activityList[index]._IP;
                            WebApiServices.SERVER_ADDRESS = activityPlace._IP;

                            if (!isChecked)
                            {
                                isChecked = true;
                                // The retry replaces Suppliers with the reply from the new
                                // address.
                                return await ExecuteGetSuppliers();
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
                        await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                        return false;
                    }
                }
                else if (Suppliers[0].Msg.Contains("نسخة غير مرخصة"))
                {
                    await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                    return false;
                }
                else if (Suppliers[0].Msg.Contains("EMPTY"))
                {
                    await DisplayAlert("تنبيه", "لا يوجد بيانات حاليا", "ok");
                    return false;
                }
                else if (Suppliers[0].Msg.Contains("UPDATE"))
                {
                    await DisplayAlert("تنبيه", "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة", "ok");
                    return false;
                }
            }
            else
            {
                return true;
            }

            // Reached when the first supplier has a Msg that matches none of the four markers.
            return false;
        }
    }
}
