/*
 * Password popup for a chosen person: the two-argument constructor stores the person and calling
 * login page, and Login compares the typed password with the person's. A match closes the popup
 * and hands control back to the page; a mismatch shows a toast.
 */
using Almohaseb3Mobile;
using RemoteBusinessManager;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DordeLin
{   

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordPopupPage : PopupPage
    {
        private Person person;
        private PersonLoginPage page;

        public PasswordPopupPage()
        {
            InitializeComponent();


        }

        public PasswordPopupPage(Person person, PersonLoginPage page)
        {
            InitializeComponent();
            this.person = person;
            this.page = page;
            // When the name is null, the label keeps its XAML text.
            if (person.name != null)
            {
                name.Text = person.name;
            }
           
        }



        public void Login(Object sender, EventArgs e)
        {

            // An empty entry does nothing; surrounding spaces are trimmed before an exact,
            // case-sensitive match.
            if (password.Text != null)
            {
                if (password.Text.Trim().Equals(person.Password))
                {

                    // PopAsync is not awaited, so page.Login starts while the popup is still
                    // closing.
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                    page.Login();
                }
                else
                {
                    Acr.UserDialogs.ToastConfig toast = new Acr.UserDialogs.ToastConfig("كلمة المرور غير صحيحة");
                    // Toast shows for 2500 ms.
                    toast.SetDuration(2500);
                    toast.SetBackgroundColor(Xamarin.Forms.Color.FromHex("#039be5"));
                    Acr.UserDialogs.UserDialogs.Instance.Toast(toast);

                }
            }
        }


    }
}
