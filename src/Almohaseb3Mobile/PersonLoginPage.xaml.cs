/*
 * Shows a list of people; tapping one opens a password popup that receives the chosen person and
 * this page. Login then opens the movement date page with that person, plus the place and index
 * given to the constructor. A search box narrows the list by name.
 */
using DordeLin;
using RemoteBusinessManager;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Almohaseb3Mobile {
    public partial class PersonLoginPage : ContentPage {
        private List<Person> persons;
        private Person person;
        private ActivityPlace place;
        private int index;
        private PasswordPopupPage popupView;

        public PersonLoginPage() {
            InitializeComponent();
        }

        [Obsolete]
        protected override bool OnBackButtonPressed() {
            // When a popup was opened from this page and is still on the popup stack, back closes
            // it and returns true so the page stays; otherwise back works as normal.
            if (popupView != null) {
                if (PopupNavigation.PopupStack.Count != 0) {
                    PopupNavigation.PopAsync();
                    popupView = null;
                    return true;
                }
                else {
                    return base.OnBackButtonPressed();
                }
            }
            return base.OnBackButtonPressed();
        }

        [Obsolete]
        public PersonLoginPage(List<Person> people, ActivityPlace place, int index) {
            InitializeComponent();
            this.place = place;
            this.index = index;
            persons = people;
            personListView.ItemsSource = persons;
            // Saves the tapped person in a field, since Login reads it later.
            personListView.ItemTapped += (sender, args) => {
                person = (Person) args.Item;
                popupView = new PasswordPopupPage(person, this);
                PopupNavigation.PushAsync(popupView);
            };
        }

        public void Login() {
            // Needs person to have been set by a tap first.
            Navigation.PushAsync(new MovementDatePage(person, person.name, place, index));
        }

        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e) {
            string keyword = searchBar.Text;
            personListView.BeginRefresh();
            // Any non-blank text keeps only names that contain it, ignoring case; blank text shows
            // the whole list again.
            if (!string.IsNullOrWhiteSpace(keyword))
                personListView.ItemsSource =
                    persons.FindAll(s => { return s.name.Contains(keyword, StringComparison.OrdinalIgnoreCase); });
            else
                personListView.ItemsSource = persons;
            personListView.EndRefresh();
        }

        private void GoBack(object sender, EventArgs e) {
            Navigation.PopAsync();
        }
    }
}
