/*
 * Lets the user send a typed message, with a fixed note added after a line break, to a phone
 * number through WhatsApp or the device SMS composer. The number field can be prefilled from a
 * Person. The WhatsApp path rewrites local numbers into the +218 form before opening the chat.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;
using System;
using System.Drawing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using RemoteBusinessManager;
using Almohaseb3Mobile;
using OpenWhatsApp = Xamarin.Forms.OpenWhatsApp;

namespace Almohaseb3Mobile
{
    public partial class MessagePopupPage : PopupPage
    {
        /// <summary>
        /// Added to the end of every outgoing message in both send paths.
        /// </summary>
        private string note = " هذه الرسالة الية بواسطة منظومة المحاسب 3 من شركة branodor ";
        public MessagePopupPage()
        {
            InitializeComponent();
        }
        public MessagePopupPage(Person person)
        {
            InitializeComponent();
            // Leaves the entry empty when the person has no phone.
            if (person.Phone != null)
            {
                PhoneEntry.Text = person.Phone;
            }
        }
        private void SendByWhatsApp(System.Object sender, System.EventArgs e)
        {
            // An empty number sends nothing and shows no feedback.
            if (string.IsNullOrEmpty(PhoneEntry.Text))
            {
                return;
            }
            // Matches anywhere in the text, not only at the start, and the rewritten number is
            // written back into the entry.
            if (PhoneEntry.Text.Contains("00218"))
            {
                PhoneEntry.Text = App.ReplaceFirst(PhoneEntry.Text, "00218", "+218");
                OpenWhatsApp.Chat.Open(PhoneEntry.Text, MessageEntry.Text + " \n " + note);
            }
            else if (!PhoneEntry.Text.Contains("+218"))
            {
                // Example: "0912345678" has its leading 0 swapped for +218, giving
                // "+218912345678", which also stays in the entry.
                if(PhoneEntry.Text[0] == '0')
                {
                    PhoneEntry.Text = App.ReplaceFirst(PhoneEntry.Text, "0", "+218");
                    OpenWhatsApp.Chat.Open(PhoneEntry.Text, MessageEntry.Text + " \n " + note);
                    return;
                }
                // A number without a leading zero, such as "912345678", is sent as
                // "+218912345678", but the entry keeps the typed text.
                OpenWhatsApp.Chat.Open(PhoneEntry.Text.Insert(0, "+218"), MessageEntry.Text + " \n " + note);
            }
            else if(PhoneEntry.Text.Contains("+218"))
            {
                OpenWhatsApp.Chat.Open(PhoneEntry.Text, MessageEntry.Text + " \n " + note);
            }
        }

        private async void SendBySMS(System.Object sender, System.EventArgs e)
        {
            try
            {
                // The toast below appears only when a field is null. The composer opens only when
                // both fields are set.
                if (PhoneEntry.Text != null && MessageEntry.Text != null)
                {

                    var message = new SmsMessage(MessageEntry.Text + " \n " + note, PhoneEntry.Text);
                    await Sms.ComposeAsync(message);
                    return;
                }
                var toastConfig = new ToastConfig("يرجى ملئ جميع الحقول");
                // The duration is in milliseconds, so the toast shows for three seconds.
                toastConfig.SetDuration(3000);
                toastConfig.SetBackgroundColor(Xamarin.Forms.Color.FromHex("#039be5"));
                UserDialogs.Instance.Toast(toastConfig);
            }
            catch (FeatureNotSupportedException)
            {
                // Sms is not supported on this device.
                await DisplayAlert("خطأ", "هذه الميزة غير مدعومة على هذا الجهاز", "OK");
            }
            catch (Exception ex)
            {
                // Other error has occurred.
                await DisplayAlert("خطأ", ex.Message, "OK");
            }
        }
    }
}
