/*
 * Shows one product's name over a list of its quantity details in a popup, filling both from
 * constructor arguments once the XAML layout is built.
 */
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Almohaseb3Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuantityPopupPage : PopupPage
    {
        public QuantityPopupPage()
        {
            InitializeComponent();
        }

        public QuantityPopupPage(List<ProductQuantityDetails> details,string name)
        {
            InitializeComponent();
            // ProductName and productListView exist only after InitializeComponent creates them,
            // so they are set after that call.
            ProductName.Text = name;
                productListView.ItemsSource = details;
                // Clearing the selection on each tap stops a tapped row from staying highlighted.
                productListView.ItemTapped += (sender, args) =>
                {
                    ((ListView)sender).SelectedItem = null;
                };
           
               

        }
    }
}
