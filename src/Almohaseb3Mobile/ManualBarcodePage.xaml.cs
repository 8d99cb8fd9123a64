/*
 * Popup where a barcode is typed by hand: Search closes the popup and passes the entered text to
 * the OperationsPage given at construction for lookup. If the field is null or whitespace-only, it
 * shows a 2.5-second toast instead.
 */
using System;
using Acr.UserDialogs;
using Almohaseb3Mobile.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Almohaseb3Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualBarcodePage
    {
        /// <summary>
        /// Search calls into this page, so it relies on the one-argument constructor having been
        /// used.
        /// </summary>
        private OperationsPage page;
        public ManualBarcodePage()
        {
            InitializeComponent();
        }
        public ManualBarcodePage(OperationsPage page)
        {
            InitializeComponent();
            this.page = page;
        }

        public async void Search(object sender, EventArgs e)
        {

            if (Barcode.Text != null)
            {
                // Trimming only decides emptiness; the untrimmed text is what gets passed on.
                if (!Barcode.Text.Trim().Equals(""))
                {
                    // The popup is awaited closed before the lookup starts.
                    await PopupNavigation.Instance.PopAsync(true);
                    await page.GetProductByBarcode(Barcode.Text);
                    
                }
                else
                {
                    var toast = new ToastConfig("يرجى ادخال رقم باركود");
                    toast.SetDuration(2500);
                    toast.SetBackgroundColor(Color.FromHex("#039be5"));
                    UserDialogs.Instance.Toast(toast);
                }

            }
            else
            {
                // Null text gets the same toast as whitespace-only text.
                var toast = new ToastConfig("يرجى ادخال رقم باركود");
                toast.SetDuration(2500);
                toast.SetBackgroundColor(Color.FromHex("#039be5"));
                UserDialogs.Instance.Toast(toast);


            }
        }
            
        
    }
}
