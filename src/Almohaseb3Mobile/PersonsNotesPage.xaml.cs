/*
 * Lists the persons passed in by the caller, filters them by name from the search bar, scrolls to
 * either end, and sends a person's note to their phone by WhatsApp or SMS. The persons field holds
 * the full list. Search swaps the ListView's ItemsSource between that list and a filtered view of
 * it. The send handlers take the Person from the tapped button's binding context. WhatsApp sending
 * rewrites the stored phone number into +218 form first, so the change stays on that Person for
 * later sends.
 */
using Almohaseb3Mobile.Models;
using RemoteBusinessManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.OpenWhatsApp;
using Xamarin.Forms.Xaml;

namespace Almohaseb3Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonsNotesPage : ContentPage
    {
        /// <summary>
        /// Full, unfiltered list; it stays null when the parameterless constructor is used, which
        /// the scroll handlers check for.
        /// </summary>
        private List<Person> persons;
        public PersonsNotesPage()
        {
            InitializeComponent();
        }
        public PersonsNotesPage(List<Person> persons)
        {
            InitializeComponent();
            this.persons = persons;
            personsListView.ItemsSource = this.persons;
            // Clearing the selection right after each tap keeps rows from staying selected, so the
            // same row can be tapped again.
            personsListView.ItemTapped += (sender, args) =>
            {
                ((ListView)sender).SelectedItem = null;
            };
        }
        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // When the list is already refreshing, the source is swapped directly; otherwise the
            // swap is wrapped in BeginRefresh and EndRefresh.
            if (personsListView.IsRefreshing)
            {
                string keyword = searchBar.Text;
                if (!string.IsNullOrWhiteSpace(keyword))
                {
                    // DO SEARCH
                    personsListView.ItemsSource = persons.Where(s => {
                        // Case-insensitive substring match on the name, so the keyword "mo" keeps
                        // "Mona"; Where is lazy, so the ListView runs this filter when it
                        // enumerates the source.
                        return s.name.Contains(keyword, StringComparison.OrdinalIgnoreCase);
                    });
                }
                else
                {
                    // DISPLAY ORIGINAL LIST
                    personsListView.ItemsSource = persons;
                }
            }
            else
            {
                personsListView.BeginRefresh();
                string keyword = searchBar.Text;
                if (!string.IsNullOrWhiteSpace(keyword))
                {
                    // DO SEARCH
                    personsListView.ItemsSource = persons.Where(s => {
                        return s.name.Contains(keyword, StringComparison.OrdinalIgnoreCase);
                    });
                }
                else
                {
                    // DISPLAY ORIGINAL LIST
                    personsListView.ItemsSource = persons;
                }
                personsListView.EndRefresh();
            }
        }

        private void GoBack(Object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        private void ScrollTop(Object sender, EventArgs e)
        {
            if (persons == null || persons.Count == 0)
                return;
            // Jumps to the first person of the full list without animation, while ScrollBottom
            // animates.
            personsListView.ScrollTo(persons[0], ScrollToPosition.Start, false);
        }
        private void ScrollBottom(Object sender, EventArgs e)
        {
            if (persons == null || persons.Count == 0)
                return;
            personsListView.ScrollTo(persons[persons.Count-1], ScrollToPosition.End, true);
        }

        /// <summary>
        /// Opens the device's SMS compose screen with the text and recipient filled in, and shows
        /// any failure in an alert instead of throwing.
        /// </summary>
        public async Task SendSMS(string messageText, string recipient)
        {
            try
            {
                var message = new SmsMessage(messageText, recipient);
                await Sms.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
                await DisplayAlert("خطأ", "هذه الميزة غير مدعومة على هذا الجهاز", "OK");
                // Sms is not supported on this device.
            }
            catch (Exception ex)
            {
                await DisplayAlert("خطأ", ex.Message, "OK");
                // Other error has occurred.
            }
         
        }

        private void SendByWhatsApp(Object sender, EventArgs e)
        {
            // Each row's button is bound to its Person, so the binding context gives the person to
            // message.
            Person person = (Person)((Button)sender).BindingContext;
            // A customer with no number has nothing to rewrite or open.
            if (string.IsNullOrEmpty(person.Phone))
            {
                return;
            }
            // Numbers with the 00218 prefix, or starting with 0, go to App.ReplaceFirst. Numbers
            // without +218 get +218 prepended, so "912345678" becomes "+218912345678". Numbers
            // already holding +218 are opened as they are.
            if (person.Phone.Contains("00218"))
            {
                person.Phone = App.ReplaceFirst(person.Phone, "00218", "+218");
                Chat.Open(person.Phone, person.Note);
            }
            else
            {
                if (!person.Phone.Contains("+218"))
                {
                    // The earlier empty check makes index 0 present here.
                    if(person.Phone.ElementAt(0) == '0')
                    {
                        person.Phone = App.ReplaceFirst(person.Phone, "0", "+218");
                        Chat.Open(person.Phone, person.Note);
                    }
                    else
                    {
                        person.Phone = person.Phone.Insert(0,"+218");
                        Chat.Open(person.Phone, person.Note);
                    }
                    
                }else
                Chat.Open(person.Phone, person.Note);
            }
        }
        private async void SendBySMS(Object sender, EventArgs e)
        {
            Person person = (Person)((Button)sender).BindingContext;
            // The note becomes the message body and the phone is used as stored, including any
            // +218 rewrite from an earlier WhatsApp send.
            await SendSMS(person.Note, person.Phone); //OPEN SMS Page
        }
    }
}
