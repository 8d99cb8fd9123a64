/*
 * Collects a movement report request in a popup: a single date or a from/to range, one or more of
 * 26 numbered movement types, and a user. It then passes these to the owning OperationsPage's
 * SetMovementReport. The checkbox handler keeps the accounts list in step with the boxes. The
 * isBusy flag stops the change events raised by the class's own IsChecked writes from running that
 * handler again. The report button closes the popup before building the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RemoteBusinessManager;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Almohaseb3Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class DatePopupPage : PopupPage
    {
        /// <summary>
        /// Loads the XAML only; this constructor sets up neither page nor the user picker.
        /// </summary>
        public DatePopupPage()
        {
            InitializeComponent();
        }


        OperationsPage page;
        /// <summary>
        /// Set while this class writes IsChecked itself, so the CheckedChanged events those writes
        /// raise return at once.
        /// </summary>
        bool isBusy;
        // username picker
        string personNo = "0";

        public DatePopupPage(OperationsPage page)
        {
            this.page = page;
            InitializeComponent();
          


            // Adds "all users" at index 0 of the caller's list, which keeps picker indexes aligned
            // with ReportUsers; the caller fetches that list anew before each popup.
            page.ReportUsers.Insert(0, new Person { Name = "كل المستخدمين", Person_No = "0" });
            foreach (Person person in page.ReportUsers)
            {
                usernames.Add(person.Name);
            }

            UserPicker.ItemsSource = usernames;
            // Index 0 is the all-users entry, which matches personNo's starting value of "0".
            UserPicker.SelectedIndex = 0;
            UserPicker.SelectedIndexChanged += (sender, args) =>
            {
                int index = ((Picker)sender).SelectedIndex;
                // The picker's items were built from ReportUsers in the same order, so the index
                // maps straight to the chosen person.
                personNo = page.ReportUsers[index].Person_No ;

            };
            


        }
        /// <summary>
        /// Selected movement type numbers 1 to 26, taken from each box's ClassId; ShowReport
        /// refuses to run while it is empty.
        /// </summary>
        List<int> accounts = new List<int>();
        List<string> usernames = new List<string>();

        private void Handle_Toggled(object sender, ToggledEventArgs e)
        {
            // Switch on shows the end date picker and relabels the first picker as the start date;
            // off hides it, leaving the first picker as the only search date.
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

        string option = "";
        public async void ShowReport(object sender, EventArgs e)
        {
          

            Button choice = sender as Button;
            if (accounts.Count == 0)
            {
                await DisplayAlert("تنبيه", "يرجى اختيار نوع الحركة", "ok");
                return;
            }
            // The popup is closed before the report is requested, so only the empty-selection
            // alert above runs while it is still open.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            string moves;
            if (movAll.IsChecked)
            {
                moves = "ALL";
            }
            else
            {
                 // For example, boxes 3 and 7 checked in that order give the string [3,7].
                 moves = JsonConvert.SerializeObject(accounts);
            }

            // Each test runs in turn, so a later match overrides an earlier one; if none matches,
            // option keeps its value from a previous click, which starts as an empty string.
            if (choice.Text.Contains("تقرير اجمالي عام الحركة")) { option = "GMT"; }
            if (choice.Text.Contains("تقرير اجمالي تفاصيل الحركة")) { option = "TMD"; }
            if (choice.Text.Contains("تقرير حركة الأصناف")) { option = "PM"; }

            if (dateSwitch.IsToggled)
            {
                await page.SetMovementReport(dateFromPicker.Date.ToShortDateString(), dateToPicker.Date.ToShortDateString(), option, moves,personNo);

            }
            else {
                // Without a range, the start date is sent as both ends, so the report covers one
                // day.
                await page.SetMovementReport(dateFromPicker.Date.ToShortDateString(), dateFromPicker.Date.ToShortDateString(), option, moves, personNo);

            }
           


        }

        private void MovementType_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (isBusy)
                return;
            CheckBox box = sender as CheckBox;

            string type = box.ClassId;

           
                
            if (type == "ALL")
            {
                
                isBusy = true;
                accounts.Clear();
                if (box.IsChecked)
                {
                    
                    ChangeAllBoxes(true);
                    // The boxes were set while isBusy was on, so their handlers added nothing; the
                    // list is filled here with every number in one pass.
                    for (int j = 1; j <= 26; j++)
                        accounts.Add(j);
                }
                else
                {
                    ChangeAllBoxes(false);
                }

                isBusy = false;
            }
            else
            {
                // Unchecking ALL with the flag set stops its handler from clearing the list and
                // unchecking every box.
                isBusy = true;
                movAll.IsChecked = false;
                isBusy = false;

                // Remove drops only the first matching number; a number that is not present leaves
                // the list unchanged.
                if (box.IsChecked)
                    accounts.Add(Int32.Parse(type));
                else
                    accounts.Remove(Int32.Parse(type));

                



            }
            
       


        }

        /// <summary>
        /// Sets all 26 boxes through one chained assignment; the caller sets isBusy first so the
        /// resulting events are ignored.
        /// </summary>
        private void ChangeAllBoxes(bool check)
        {


            if (check)
            {
                mov1.IsChecked = mov2.IsChecked = mov3.IsChecked = mov4.IsChecked = mov5.IsChecked = mov6.IsChecked = mov7.IsChecked = mov8.IsChecked
             = mov9.IsChecked = mov10.IsChecked = mov11.IsChecked = mov12.IsChecked = mov13.IsChecked = mov14.IsChecked = mov15.IsChecked
             = mov16.IsChecked = mov17.IsChecked = mov18.IsChecked = mov19.IsChecked = mov20.IsChecked = mov21.IsChecked = mov22.IsChecked
             = mov23.IsChecked = mov24.IsChecked = mov25.IsChecked = mov26.IsChecked
            = true;

            }
            else
            {
                mov1.IsChecked = mov2.IsChecked = mov3.IsChecked = mov4.IsChecked = mov5.IsChecked = mov6.IsChecked = mov7.IsChecked = mov8.IsChecked
              = mov9.IsChecked = mov10.IsChecked = mov11.IsChecked = mov12.IsChecked = mov13.IsChecked = mov14.IsChecked = mov15.IsChecked
              = mov16.IsChecked = mov17.IsChecked = mov18.IsChecked = mov19.IsChecked = mov20.IsChecked = mov21.IsChecked = mov22.IsChecked
              = mov23.IsChecked = mov24.IsChecked = mov25.IsChecked = mov26.IsChecked
              = false;


            }
        }
    }
}
