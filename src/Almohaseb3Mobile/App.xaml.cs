/*
 * Bootstraps the app with a navigation page rooted at WelcomePage and forces en-US culture on the
 * startup thread. It also holds static state and helpers shared across pages: a connectivity check
 * that leaves a message in errorMessage, a probe of a remote test service, and a first-match
 * string replace. On resume, it broadcasts a message and notifies the main page or its binding
 * context through IAppStateAware.
 */
using Acr.UserDialogs;
using Almohaseb3Mobile.Views;
using Plugin.Connectivity;
using RemoteBusinessManager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net.Http;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using ZXing.Common;

namespace Almohaseb3Mobile
{
    public partial class App : Application
    {
        public static string errorMessage = "";
        public static string DeviceLang = "";
        public static List<Person> personList = new List<Person>();
        public static ObservableCollection<ActivityPlace> activityList = new ObservableCollection<ActivityPlace>();
        public App()
        {
            InitializeComponent();

            MainPage = new NavigationPage(new WelcomePage())
            {
                BarBackgroundColor = Color.FromHex("#039be5"),
                BarTextColor = Color.White
            }; ;
            // Read before the culture override so it keeps the device's language; reversing the
            // order would always yield "eng".
            DeviceLang = CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        }


        /// <summary>
        /// Returns false after setting errorMessage for the caller to show. Nothing is awaited, so
        /// the task completes synchronously.
        /// </summary>
        public static async Task<bool> IsConnected()
        {
            if (CrossConnectivity.Current.IsConnected)
                return true;
            else
                errorMessage = "يرجى الاتصال بالوايفاي أو بيانات الهاتف";

            return false;
        
        }
        public static async Task<string> CheckTunnel(string address)
        {
            HttpClient httpClient = new HttpClient();
            // A timeout or network failure throws from GetAsync, while a non-success status still
            // returns its body text.
            httpClient.Timeout = TimeSpan.FromSeconds(7);

            Uri uri = new Uri(address + "/RemoteBusiness/api/test/TestService");
            var response = await httpClient.GetAsync(uri);
            return await response.Content.ReadAsStringAsync();

        }

        protected override void OnStart()
        {

        }

        protected override void OnSleep()
        {

        }
        protected async override void OnResume()
        {
            MessagingCenter.Send(this, "SpecialOnResumeKeyValue");
            if (App.Current.MainPage is IAppStateAware appStateAware)
            {
                await appStateAware.OnResumeApplicationAsync();
            }

            // Both checks run, so a page and its binding context that both implement the interface
            // are each notified.
            if (Application.Current.MainPage.BindingContext is IAppStateAware appStateAware2)
            {
                await appStateAware2.OnResumeApplicationAsync();
            }

        }
        public static string ReplaceFirst(string text, string search, string replace)
        {
            int pos = text.IndexOf(search);
            if (pos < 0)
            {
                return text;
            }
            // For example, ReplaceFirst("a-b-c", "-", "+") finds pos 1 and returns "a+b-c".
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }
        public interface IAppStateAware
        {
            Task OnResumeApplicationAsync();

        }
    }
}
