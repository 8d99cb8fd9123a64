/*
 * Shows the saved activity places in a list and decides what happens when one is tapped. If a user
 * file named after the place exists, the Person stored in it opens the operations page directly.
 * Otherwise credentials are fetched from the place's server, and the first entry's message chooses
 * between refreshing the activities, showing a licence or update warning, or opening the login
 * page. Adding, editing and deleting change the bound observable collection and then rewrite the
 * whole list as JSON.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using RemoteBusinessManager;
using Acr.UserDialogs;

namespace Almohaseb3Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// File name that SerializeList overwrites with the JSON of the entire activity list.
        /// </summary>
        const string productPath = "products.txt";
        /// <summary>
        /// The list view is bound straight to this collection, so each Add, Remove or index
        /// assignment below redraws the list.
        /// </summary>
        public ObservableCollection<ActivityPlace> activityList;
        public MainPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Chaining to the parameterless constructor runs InitializeComponent first, so
        /// activityListView exists before it is used here.
        /// </summary>
        public MainPage(ObservableCollection<ActivityPlace> activityList) : this()
        {
            Title = "النشاطات";

            this.activityList = activityList;

            this.activityListView.ItemsSource = this.activityList;

            activityListView.ItemTapped += async (sender, args) =>
            {
                ((ListView)sender).SelectedItem = null; // de-select the row

                ActivityPlace place = (ActivityPlace)args.Item;

                // A file under the place's name holds a Person saved as JSON, so login is skipped
                // for that place.
                if (DependencyService.Get<IFileService>().IsFileExist(place._Name))
                {
                    var txt = DependencyService.Get<IFileService>().GetUserFile(place._Name);
                    Person person = JsonConvert.DeserializeObject<Person>(txt);

                    await Navigation.PushAsync(new OperationsPage(place, args.ItemIndex,person));
                }
                else
                {
                    var pers = await GetPersonsCredentials(place);
                    // A null result is treated as a failed request and ends the tap.
                    if(pers == null)
                    {
                        await DisplayAlert("Network error", "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                        return;
                    }
                    // An empty list shows a short toast and leaves the user on this page.
                    if (pers.Count == 0)
                    {
                        var toast = new ToastConfig("لا يوجد بيانات حاليا");
                        toast.SetDuration(1500);
                        toast.SetBackgroundColor(Xamarin.Forms.Color.FromHex("#039be5"));
                        UserDialogs.Instance.Toast(toast);
                        return;
                    }
                    // Only the first entry's Msg is inspected. A message containing both "Tunnel"
                    // and "not found" is taken to mean the stored address is stale, so the user is
                    // offered a refresh.
                    if (pers[0].Msg.Contains("Tunnel") && pers[0].Msg.Contains("not found"))
                    {
                        bool update = await DisplayAlert("تنبيه", "يجب تحديث البيانات قبل الاستمرار", "تحديث", "الغاء");

                        if(update)
                        {
                            WebApiServices ws = new WebApiServices();

                            bool result = await ws.UpdateActivities();

                            if(result)
                            {
                                // If the refreshed entry at the tapped index has an address
                                // different from the current server address, the new address is
                                // adopted. If it is the same, the refresh brought nothing new, so
                                // the system is reported as offline.
                                if(WebApiServices.SERVER_ADDRESS!=App.activityList[args.ItemIndex]._IP)
                                {
                                    // Both lists are the same collection; setting the item again
                                    // redraws its card with the new address.
                                    activityList[args.ItemIndex] = App.activityList[args.ItemIndex];
                                    // This static address is the one later server calls use. The
                                    // method returns after the toast, so the user must tap again
                                    // to continue.
                                    WebApiServices.SERVER_ADDRESS = activityList[args.ItemIndex]._IP;
                                    var toast = new ToastConfig("تم تحديث البيانات");
                                    toast.SetDuration(1500);
                                    toast.SetBackgroundColor(Xamarin.Forms.Color.FromHex("#039be5"));
                                    UserDialogs.Instance.Toast(toast);
                                    return;
                                }
                                else
                                {
                                    await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                                }
                                
                            }
                            else
                            {
                                await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                            }
                        }
                    }
                    else if (pers[0].Msg.Contains("نسخة غير مرخصة"))
                    {
                        await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                    }
                    else if (pers[0].Msg.Contains("UPDATE"))
                    {
                        await DisplayAlert("تنبيه", "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة", "ok");
                    }
                    else
                    {
                        // Any other message is treated as success, and the whole credential list
                        // goes to the login page.
                        await Navigation.PushAsync(new LoginPage(pers, place,args.ItemIndex));
                    }
                }
            };
        }

        async Task<List<Person>> GetPersonsCredentials(ActivityPlace place)
        {
            // Disposing the loading dialog at the end of the using block hides it on every exit,
            // including the early return.
            using (UserDialogs.Instance.Loading("يرجى الانتظار...", maskType: MaskType.Black))
            {
                // The short delay gives the loading dialog time to appear before the connectivity
                // check.
                await Task.Delay(100);

                bool isConnected = await App.IsConnected();

                if (!isConnected)
                {
                    await DisplayAlert("تنبيه", App.errorMessage, "ok");
                    return null;
                }

                // Each request goes to the address of the tapped place rather than to the static
                // server address.
                WebApiServices ws = new WebApiServices(place._IP);
                return await ws.GetPersonsCredentials();
            }
        }

        /// <summary>
        /// AddActivityPage completes returnTask with a new place, or with null when nothing was
        /// entered. This method pops the page itself after awaiting that result.
        /// </summary>
        async void AddActivity(object sender,System.EventArgs e)
        {
            AddActivityPage page = new AddActivityPage();
            await Navigation.PushAsync(page);
            var place =await page.returnTask.Task;
            await Navigation.PopAsync();

            if(place!=null)
            {
                // Names act as keys for the saved user files, so a name that is already in the
                // list is rejected before anything is added.
                foreach (var item in activityList)
                {
                    if(item._Name==place._Name)
                    {
                        await DisplayAlert("تنبيه", "يوجد بالفعل نشاط بهذا الاسم", "ok");
                        return;
                    }
                }
                activityList.Add(place);
                SerializeList(activityList);
                // Scrolls to the newly added last row.
                activityListView.ScrollTo(activityList[activityList.Count - 1], ScrollToPosition.End, true);
            }
            
        }

        async void DeleteActivity(object sender, System.EventArgs e)
        {
            bool confirm = await DisplayAlert("Delete", "حذف النشاط؟", "حذف", "إلغاء");
            if (confirm)
            {
                // The button's binding context is the place shown in its row.
                ActivityPlace place = (ActivityPlace)((Button)sender).BindingContext;
                this.activityList.Remove(place);

                // Removes the saved login as well, so a later place with the same name starts
                // without it.
                if(DependencyService.Get<IFileService>().IsFileExist(place._Name))
                {
                    DependencyService.Get<IFileService>().DeleteUserFile(place._Name);
                }

                SerializeList(activityList);
            }

        }

        async void EditActivity(object sender, System.EventArgs e)
        {
            ActivityPlace place = (ActivityPlace)((Button)sender).BindingContext;

            // The index is captured first, because place is reassigned to the edited result.
            int index = activityList.IndexOf(place);

            AddActivityPage page = new AddActivityPage(place);
            await Navigation.PushAsync(page);
            place = await page.returnTask.Task;
            await Navigation.PopAsync();

            if (place != null)
            {
                this.activityList[index] = place;
                SerializeList(activityList);

                // Deleting the saved login under the edited name means the next tap fetches
                // credentials again using the edited details.
                if (DependencyService.Get<IFileService>().IsFileExist(place._Name))
                {
                    DependencyService.Get<IFileService>().DeleteUserFile(place._Name);
                }
            }
        }

        void SerializeList(ObservableCollection<ActivityPlace> list)
        {
            var txt = JsonConvert.SerializeObject(list);
            DependencyService.Get<IFileService>().WriteUserFile(txt, productPath);
        }

    }
}
