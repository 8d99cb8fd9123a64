/*
 * Lets the user add or edit a reference to an activity by entering a display name, a Firebase
 * database source and a numeric ID, and hands the result back through returnTask. Add checks the
 * fields, builds the database URL, loads every record under "Domain", looks for one with the
 * entered ID, and completes returnTask with a new ActivityPlace if it finds one. Back navigation
 * and GoBack complete the same task with null. The caller awaits returnTask to learn the outcome.
 */
using System;
using Acr.UserDialogs;
using Firebase.Database;
using Firebase.Database.Query;
using Newtonsoft.Json;
using System.Net.Http;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RemoteBusinessManager;

namespace Almohaseb3Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddActivityPage : ContentPage
    {
        /// <summary>
        /// The caller awaits this task: it gets null when the user leaves, or the chosen
        /// ActivityPlace after a successful Add.
        /// </summary>
        public TaskCompletionSource<ActivityPlace> returnTask = new TaskCompletionSource<ActivityPlace>();
        public AddActivityPage()
        {
            InitializeComponent();
            InitializeFields();
        }
        /// <summary>
        /// Edit mode. The fields are prefilled from the place, and the button caption set here is
        /// what Add later checks to choose its toast text.
        /// </summary>
        public AddActivityPage(ActivityPlace place)
        {
            InitializeComponent();
            InitializeFields();
            name.Text = place._Name;
            source.Text = place.Url.ToLower().Replace("https://", "").Replace(".firebaseio.com", "");
            ID.Text = place.ID.ToString();
            addButton.Text = "حفظ";
        }
        void InitializeFields()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                name.BackgroundColor = Color.FromHex("#eeeeee");
                ID.BackgroundColor = Color.FromHex("#eeeeee");
                source.BackgroundColor = Color.FromHex("#eeeeee");
            }
        }
        /// <summary>
        /// Reads IsFocused instead of assuming a direction, so one handler can serve both gaining
        /// and losing focus.
        /// </summary>
        void FieldFocus(object sender, EventArgs e)
        {
            Entry field = (Entry)sender;
            if (field.IsFocused)
            {
                field.PlaceholderColor = Color.FromHex("039be5");
            }
            else
            {
                field.PlaceholderColor = Color.Gray;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press. The caller resumes with null
            // instead of a result.
            returnTask.SetResult(null);
            return true;
        }

        async void Add(System.Object sender, System.EventArgs e)
        {
            if (name.Text != null && source.Text != null && ID.Text != null)
            {
                if (!name.Text.Trim().Equals("") && !source.Text.Trim().Equals("") && !ID.Text.Trim().Equals(""))
                {
                    using (var loading = UserDialogs.Instance.Loading("يرجى الانتظار...", null, null, true, MaskType.Black))
                    {
                        try
                        {
                            await Task.Delay(100);
                            FirebaseClient firebaseClient;
                            if (source.Text.Trim().ToLower().Contains("https://") && source.Text.Trim().ToLower().Contains(".firebaseio.com"))
                                firebaseClient = new FirebaseClient(source.Text.Trim());
                            else
                                firebaseClient = new FirebaseClient("https://" + source.Text.Trim() + ".firebaseio.com");

                            //does the new business already exist
                            var activities = await firebaseClient.Child("Domain").OnceAsync<ActivityPlace>();
                            // The ID text is converted once per record. A non-numeric ID throws
                            // FormatException, which the catch below shows as an error. If
                            // "Domain" is empty, no conversion happens and the not-found alert
                            // appears instead.
                            var activity = activities.Where(a => a.Object.ID == Convert.ToInt32(ID.Text.Trim())).FirstOrDefault();
                            if (activity == null)
                            {
                                // returnTask stays incomplete, so the user can correct the ID.
                                await DisplayAlert("تنبيه", "لا يوجد نشاط بهذا الرقم", "ok");
                                return;
                            }

                            // The URL comes from the matched database record, and the source text
                            // the user typed is passed separately.
                            returnTask.SetResult(new ActivityPlace(name.Text.Trim(), activity.Object.Url, source.Text.Trim(), Convert.ToInt32(ID.Text.Trim())));
                        }
                        catch (Exception ex)
                        {
                            await DisplayAlert("error", ex.Message, "ok");
                            return;
                        }
                    }
                    // This toast is reached only after SetResult, because the not-found and error
                    // paths return early.
                    var toastConfig = new ToastConfig("تمت اضافة نشاط جديد.");
                    toastConfig.SetDuration(3000);
                    toastConfig.SetBackgroundColor(Color.FromHex("#039be5"));
                    // The caption set by the edit constructor tells edit mode apart from add mode,
                    // which picks the message.
                    if (!addButton.Text.Equals("حفظ"))
                        UserDialogs.Instance.Toast(toastConfig);
                    else
                    {
                        toastConfig.Message = "تم تعديل النشاط.";
                        UserDialogs.Instance.Toast(toastConfig);
                    }
                }
                else
                {
                    // Fields that hold only whitespace end up here, while fields that were never
                    // set (null) go to the outer else.
                    var emptyToastConfig = new ToastConfig("يرجى ملئ جميع الحقول");
                    emptyToastConfig.SetDuration(3000);
                    emptyToastConfig.SetBackgroundColor(Color.FromHex("#039be5"));
                    UserDialogs.Instance.Toast(emptyToastConfig);
                }
            }
            else
            {
                var toastConfig = new ToastConfig("يرجى ملئ جميع الحقول");
                toastConfig.SetDuration(3000);
                toastConfig.SetBackgroundColor(Color.FromHex("#039be5"));
                UserDialogs.Instance.Toast(toastConfig);
            }
        }

        void GoBack(System.Object sender, System.EventArgs e)
        {
            returnTask.SetResult(null);
        }
    }
}
