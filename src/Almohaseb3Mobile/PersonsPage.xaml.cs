/*
 * Loads the persons of one activity place from a web service, shows them in a searchable list and
 * lets the user copy a balance or open a message popup for a person. Persons are streamed from the
 * service one at a time, and each one is added to a shared observable collection on the main
 * thread. The search box swaps the list's source between that collection and a name filter over
 * it. The back button closes an open message popup before it leaves the page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using RemoteBusinessManager;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Almohaseb3Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonsPage : ContentPage
    {
        /// <summary>
        /// Created from the place's address in the place constructor; the parameterless constructor
        /// leaves it null.
        /// </summary>
        private WebApiServices services;
        private ActivityPlace place;
        private ObservableCollection<Person> persons = new ObservableCollection<Person>();
        /// <summary>
        /// Holds the person just streamed, so that the argument-free AddPerson can add it on the
        /// main thread.
        /// </summary>
        private Person person;
        private PopupPage popupView;

        public PersonsPage()
        {
            InitializeComponent();
        }

        public PersonsPage(ActivityPlace place)
        {
            InitializeComponent();
            Title              = "رصيد المستخدمين";
            this.place         = place;
            services                = new WebApiServices(place._IP);
            personsListView.ItemsSource = persons;
            
            // Clearing the selection keeps the tapped row from staying highlighted, so the same
            // row can be tapped again.
            personsListView.ItemTapped += (sender, args) =>
            {
                ((ListView)sender).SelectedItem = null;
                var person = (Person) args.Item;
                Clipboard.SetTextAsync(person.balance);
                DisplayAlert(" تنبيه", "  تم نسخ القيمة " + person.balance + " إلى الحافظة ","ok");
            };
            // Loading is queued on the main thread so the constructor returns at once; rows appear
            // as each person arrives from the service.
            Device.BeginInvokeOnMainThread(async () => { await GetData(); });
        }

        /// <summary>
        /// Filtering is a case-insensitive substring match on name; an empty or whitespace keyword
        /// restores the full collection. The source swap runs inside Begin/EndRefresh only when no
        /// refresh is already running, so a search during loading does not end the loading
        /// indicator.
        /// </summary>
        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (personsListView.IsRefreshing)
            {
                
                string keyword = searchBar.Text;
                if (!string.IsNullOrWhiteSpace(keyword))
                    personsListView.ItemsSource = persons.Where((s)=>s.name.Contains(keyword,StringComparison.OrdinalIgnoreCase)==true);
                else personsListView.ItemsSource = persons;
            }
            else
            {
                personsListView.BeginRefresh();
                string keyword = searchBar.Text;
                if (!string.IsNullOrWhiteSpace(keyword))
                    personsListView.ItemsSource = persons.Where((s)=>s.name.Contains(keyword,StringComparison.OrdinalIgnoreCase)==true);
                else personsListView.ItemsSource = persons;
                personsListView.EndRefresh();
            }
        }

        private async Task GetData()
        {
            personsListView.BeginRefresh();
            try
            {
                // Each add is awaited before the next person is read, so the shared person field
                // is never overwritten before it has been added.
                await foreach (var p in services.GetPersons())
                {
                    person = p;
                    await Device.InvokeOnMainThreadAsync(AddPerson);
                }
            }
            catch (Exception)
            {
                var toast = new Acr.UserDialogs.ToastConfig("حدث خطأ أثناء الاتصال بالمنظومة");
                toast.SetDuration(800);
                toast.SetBackgroundColor(Color.FromHex("#800080"));
                Acr.UserDialogs.UserDialogs.Instance.Toast(toast);
            }

            // Refreshing stops once the whole stream has been read or has failed.
            Device.BeginInvokeOnMainThread(() => { personsListView.EndRefresh(); });
        }

        /// <summary>
        /// Returns null only to fit the Func-returning overload of InvokeOnMainThreadAsync.
        /// </summary>
        private object AddPerson()
        {
            persons.Add(person);
            return null;
        }

        
        private void GoBack(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        
        private void ScrollTop(object sender, EventArgs e)
        {
            // An empty list has no row to scroll to.
            if (persons.Count == 0) return;
            personsListView.ScrollTo(persons[0],ScrollToPosition.Start,false);
        } 
        
        private void ScrollBottom(object sender, EventArgs e)
        {
            if (persons.Count == 0) return;
            personsListView.ScrollTo(persons[^1],ScrollToPosition.End,true);
        }

        
        /// <summary>
        /// While a message popup is open, back closes it and the page stays; otherwise default back
        /// handling applies.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (popupView == null) return base.OnBackButtonPressed();
            if (PopupNavigation.Instance.PopupStack.Count == 0) return base.OnBackButtonPressed();
            PopupNavigation.Instance.PopAsync();
            popupView = null;
            return true;
        }

        private void SendMessage(object sender, EventArgs e)
        {
            // Each row's button is bound to that row's person.
            var person = (Person) ((Button) sender).BindingContext;
            popupView = new MessagePopupPage(person);
            PopupNavigation.Instance.PushAsync(popupView);
        }
    }
}
