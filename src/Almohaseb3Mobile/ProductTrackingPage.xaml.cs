/*
 * Shows one product's details: name, selling price, first invoice date, out and returned
 * quantities, and its detail and invoice lists. With several entries, the page fills a picker with
 * their expiry dates and opens a dates popup. A change of picker index runs ShowData for the
 * matching entry, and SetPickerIndex drives that same path from outside. The back button closes
 * the popup before leaving the page.
 */
using RemoteBusinessManager;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Almohaseb3Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductTrackingPage : ContentPage
    {
        /// <summary>
        /// Holds the entries passed to the list constructor, and the picker's positions match these
        /// indexes. The other constructors leave it null.
        /// </summary>
        List<Product> products;
        Rg.Plugins.Popup.Pages.PopupPage popupView;
        public ProductTrackingPage()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Fills the labels straight from one product without storing it. The date label needs the
        /// product's InvoiceList to have at least one entry.
        /// </summary>
        public ProductTrackingPage(Product product)
        {
            InitializeComponent();
            Title = "بيانات الصنف";
            productName.Text = product.Name;
            chargeLabel.Text = product.SellingPrice;
            DateLabel.Text = product.InvoiceList[0].Date;
            quantityOrigin.Text = product.OutQuantity;
            quantityReturn.Text = product.ReturnedQuantity;
            DetailsListView.ItemsSource = product.DetailsList;
            InvoiceListView.ItemsSource = product.InvoiceList;
            // Clearing each selection keeps the lists display-only, so no row stays highlighted.
            DetailsListView.ItemSelected += (sender, args) => { ((ListView)sender).SelectedItem = null; };
            InvoiceListView.ItemSelected += (sender, args) => { ((ListView)sender).SelectedItem = null; };
        }
        public ProductTrackingPage(List<Product> products)
        {
            InitializeComponent();
            this.products = products;
            Title = "بيانات الصنف";
            // A single entry skips the picker and popup and is shown at once.
            if (products.Count > 1)
            {
                PickerDate.IsVisible = true;
                List<string> datesList = new List<string>();
                foreach (Product product in products)
                {
                    // Adding in list order makes picker index i name products[i], which ShowData
                    // relies on.
                    datesList.Add(product.ExpiryDate);
                }
                PickerDate.ItemsSource = datesList;
                // Picking a date shows its batch even when the popup is closed without a choice.
                PickerDate.SelectedIndexChanged += PickerDate_SelectedIndexChanged;
                // The popup receives this page so it can call back into it. PushAsync is not
                // awaited, so the constructor returns without waiting for it.
                popupView = new ProductDatesPopupPage(this, products);
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupView);
            }
            else
            {
                ShowData(0);
            }
             DetailsListView.ItemSelected += (sender, args) => { ((ListView)sender).SelectedItem = null; };
            InvoiceListView.ItemSelected += (sender, args) => { ((ListView)sender).SelectedItem = null; };
        }

        /// <summary>
        /// Setting SelectedIndex raises SelectedIndexChanged, which runs ShowData for that index.
        /// </summary>
        public void SetPickerIndex(int index)
        {
            PickerDate.SelectedIndex = index;
        }

        public void ShowData(int index)
        {

            productName.Text = products[index].Name;
            chargeLabel.Text = products[index].SellingPrice;
            DateLabel.Text = products[index].InvoiceList[0].Date;
            quantityOrigin.Text = products[index].OutQuantity;
            quantityReturn.Text = products[index].ReturnedQuantity;
            DetailsListView.ItemsSource = products[index].DetailsList;
            InvoiceListView.ItemsSource = products[index].InvoiceList;
            // Removing before adding keeps exactly one handler however often ShowData runs.
            PickerDate.SelectedIndexChanged -= PickerDate_SelectedIndexChanged;
            PickerDate.SelectedIndexChanged += PickerDate_SelectedIndexChanged;
        }

        void PickerDate_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowData(PickerDate.SelectedIndex);
        }

        protected override bool OnBackButtonPressed()
        {
            // While the dates popup is open, back closes it with animation and the press is
            // consumed. Clearing popupView lets the next press leave the page.
            if (popupView != null && PopupNavigation.Instance.PopupStack.Count > 0)
            {
                PopupNavigation.Instance.PopAsync(true);
                popupView = null;
                return true;
            }
            else
                return base.OnBackButtonPressed();
        }
    }

}
