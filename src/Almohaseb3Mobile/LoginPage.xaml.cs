/*
 * Xamarin.Forms login screen: it fills a picker with the given people's names, checks the typed
 * password against the chosen person, and on a match can save that person as JSON through a
 * platform file service before moving to the operations page. The picker handler keeps personIndex
 * in step with the selection for Login to read. A wrong password shows a short toast.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RemoteBusinessManager;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Almohaseb3Mobile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage : ContentPage
	{
        private int index;
        private int personIndex;
        private List<Person> people = new List<Person>();
	    private ActivityPlace activityPlace;
		public LoginPage()
		{
			InitializeComponent();
        }

	    public LoginPage(List<Person> people, ActivityPlace activityPlace, int index)
        {
            InitializeComponent();
            
            this.index = index;
            Title = "تسجيل الدخول";
            this.activityPlace = activityPlace;
            this.people = people;

            var users = new List<string>();

            for (int i = 0; i < people.Count; i++)
            {
                users.Add(people[i].Name);
            }

            userPicker.ItemsSource = users;
            // This runs before the handler below is attached, so personIndex keeps its default 0,
            // which matches this first entry.
            userPicker.SelectedIndex = 0;

            userPicker.SelectedIndexChanged += (sender, e) =>
            {
                var picker = sender as Picker;

                personIndex = picker.SelectedIndex;
            };
        }

        void Login(object sender, EventArgs e)
        {
            foreach (var person in people)
            {
                var selected = people[personIndex];

                // The loop acts on the first person whose Name equals the selected one's. With
                // duplicate names, an earlier same-named person is used.
                if (passLabel.Text != null && passLabel.Text.Equals(selected.Password) && person.Name.Equals(selected.Name))
                {

                    if (switchLogin.IsToggled)
                    {
                        var json = JsonConvert.SerializeObject(person);
                        DependencyService.Get<IFileService>().WriteUserFile(json, activityPlace._Name);
                    }

                    Navigation.PushAsync(new OperationsPage(activityPlace, index, person));
                    // The login page is removed after the push, so going back skips it.
                    Navigation.RemovePage(this);
                    return;
                }
            }

            var config = new ToastConfig("كلمة المرور غير صحيحة");
            config.SetDuration(1500);
            config.SetBackgroundColor(Color.FromHex("#039be5"));
            UserDialogs.Instance.Toast(config);


        }


    }

}
