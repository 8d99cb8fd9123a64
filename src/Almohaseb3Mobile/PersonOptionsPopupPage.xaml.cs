/*
 * Popup menu for an OperationsPage: it shows an alarm-count badge, and each button closes the
 * popup before calling the page to load accounts or notes.
 */
using System;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace Almohaseb3Mobile
{
    public partial class PersonOptionsPopupPage : PopupPage
    {
        /// <summary>
        /// Set only by the constructor that takes a page; the account and notes handlers call into
        /// it.
        /// </summary>
        OperationsPage page;

		public PersonOptionsPopupPage()
        {
            InitializeComponent();
        }
        
        public PersonOptionsPopupPage(OperationsPage page)
        {
            InitializeComponent();
            this.page = page;
            if (page.IsAlarmsAvailable())
            {
                NotesCount.Text = page.personsAlarms.Count.ToString();
            }
            else
            {
                // With no alarms, the badge shows no count and its background is cleared.
                NotesCount.BackgroundColor = Color.Transparent;    
            }
        }

        async void GetPersonsAccounts(object sender, EventArgs e)
        {
            // The popup is removed first, so the page's loading work runs with the popup already
            // gone.
            await PopupNavigation.Instance.PopAsync();
            await page.GetPersonsAccounts();
        }

        async void GetPersonsNotes(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
            await page.PrepareGetPersonsNotes();
        }

        async void Cancel(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
