/*
 * Shows access-control entries in a list page titled with the first entry's date, with each
 * entry's date rewritten as a short time.
 */
using RemoteBusinessManager;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Almohaseb3Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccessControlPage : ContentPage
    {

        public AccessControlPage()
        {
            InitializeComponent();
            
        }
        public AccessControlPage(List<AccessControl> list)
        {
            InitializeComponent();
            // Expects at least one entry, and must run before the loop, which replaces each date
            // with a time only.
            this.Title = Convert.ToDateTime(list[0].Date).ToShortDateString();
            for (int i = 0; i < list.Count; i++)
            {
                DateTime time = Convert.ToDateTime(list[i].Date);
                // Overwrites Date on the caller's own objects.
                list[i].Date = time.ToShortTimeString();
            }
            AccessControlListView.ItemsSource = list;
            // Clearing the selection keeps no row highlighted after a tap.
            AccessControlListView.ItemSelected += (sender,args) =>
            {
                ((ListView)sender).SelectedItem = null;
            };
        }
    }
}
