/*
 * Records a purchased item on a supplier's purchase invoice by posting it to a remote accounting
 * service. A product is found by name search or by a numeric barcode, and its units, places and
 * prices then fill the pickers and entries. The add button validates the form, converts quantity
 * and prices by the chosen units and posts an Invoice. The supplier comes from a tapped list entry
 * or typed text, and the invoice number from typed text or from the tapped supplier's invoice
 * list; tapping an invoice also shows its lines in a popup. Every fetch and the post read errors
 * from the reply's Msg, and when it contains both "Tunnel" and "not found" they refresh
 * activities, switch server address and retry once, guarded by the shared isChecked flag.
 */
using Acr.UserDialogs;
using Almohaseb3Mobile.Models;
using RemoteBusinessManager;
using DordeLin;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;

namespace Almohaseb3Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchasesPage : ContentPage
    {
        /// <summary>
        /// Static, so a token source stored here from anywhere is cancelled when a new product name
        /// search starts.
        /// </summary>
        public static CancellationTokenSource CtsProductName;
        /// <summary>
        /// Backs the product list view; created on first use by a name search or a product load and
        /// then reused, with its items replaced rather than the collection itself.
        /// </summary>
        private ObservableCollection<Product> productNames;
        private int currentIndex = 0;
        /// <summary>
        /// Reply of the last name search; its items are copied into productNames only when that
        /// search succeeds.
        /// </summary>
        private ObservableCollection<Product> rangeList;
        /// <summary>
        /// Used for supplier invoices, invoice details and some activity updates; the other calls
        /// build a fresh WebApiServices each time.
        /// </summary>
        private WebApiServices services = new WebApiServices();
        /// <summary>
        /// Suppliers currently listed, either the copy of the shared list made at start or the last
        /// filter result; the add button matches typed names against it, and suppliers returned by
        /// the server are appended to it.
        /// </summary>
        private ObservableCollection<Supplier> SuppliersTemp=new ObservableCollection<Supplier>();
        /// <summary>
        /// Set to true the first time any of the five remote methods retries after switching server
        /// address; nothing in this class sets it back, so later tunnel errors on this page show
        /// the offline alert instead of retrying.
        /// </summary>
        private bool isChecked;
        /// <summary>
        /// Set by ExecuteGetSupplierInvoices and bound to the invoice list only when that call
        /// returns true.
        /// </summary>
        private List<Invoice> SupplierInvoices;
        /// <summary>
        /// Invoice lines fetched for the tapped invoice and handed to the details popup.
        /// </summary>
        private ObservableCollection<Product> invoiceDetails;
        public ObservableCollection<string> SnList;
        /// <summary>
        /// Last popup pushed from this page; OnBackButtonPressed uses it to decide whether back
        /// closes a popup.
        /// </summary>
        PopupPage popupView;
        /// <summary>
        /// Product loaded by GetProductDetails; it can also hold an error reply, so code checks
        /// that Msg is null before treating it as a real product.
        /// </summary>
        private Product currentProduct;
        /// <summary>
        /// Set to the most recently constructed page.
        /// </summary>
        public static PurchasesPage Instance;
        public PurchasesPage()
        {
            InitializeComponent();
            Instance = this;
            // Makes sure the supplier list shared with OperationsPage exists, and shows the
            // supplier list view only when that list already holds entries.
            if (OperationsPage.Instance.Suppliers != null)
            {
                if (OperationsPage.Instance.Suppliers.Count > 0)
                {
                    SupplierListView.IsVisible = true;
                }
            }
            else
            {
                OperationsPage.Instance.Suppliers = new List<Supplier>();
            }
            // A separate collection built from the shared list's items, so adding to one does not
            // add to the other; ExecuteInsertPurchaseInvoice adds new suppliers to both.
            SuppliersTemp = new ObservableCollection<Supplier>(OperationsPage.Instance.Suppliers);
            SupplierListView.ItemsSource = SuppliersTemp;
            ExpireDate.Format = "yyyy-M-d";
        }

        /// <summary>
        /// Validates the form, asks for confirmation on suspicious prices, resolves supplier and
        /// invoice number, converts quantity and prices by the chosen units, collects serial
        /// numbers when needed and posts the line. Checks run in order and stop at the first
        /// failure with an alert.
        /// </summary>
        private async void AddInvoice_Clicked(object sender, EventArgs e)
        {
            // Disposing the loading overlay at the end of the using block hides it on every return
            // path, including the early validation returns.
            using (UserDialogs.Instance.Loading("يرجى الانتظار...", null, null, true, MaskType.Black))
            {


                bool isConnected = await App.IsConnected();
                if (!isConnected)
                {
                    await DisplayAlert("تنبيه", App.errorMessage, "ok");
                    return;
                }
                else
                {
                    // A non-null Msg means the last lookup returned an error reply rather than a
                    // product.
                    if (currentProduct == null || currentProduct.Msg != null)
                    {
                        await DisplayAlert("تنبيه", "يرجى اختيار الصنف", "ok");
                        return;
                    }
                    else if (BuyPrice.Text == null || BuyPrice.Text.Trim() == "" || !float.TryParse(BuyPrice.Text.Trim(), out float buyPrice) || buyPrice < 0)
                    {
                        await DisplayAlert("تنبيه", "يرجى ادخال سعر الشراء", "ok");
                        return;
                    }
                    else if (WholesalePrice.Text == null || WholesalePrice.Text.Trim() == "" || !float.TryParse(WholesalePrice.Text.Trim(), out float wholesalePrice) || wholesalePrice < 0)
                    {
                        await DisplayAlert("تنبيه", "يرجى ادخال سعر الجملة", "ok");
                        return;
                    }
                    else if (PeoplePrice.Text == null || PeoplePrice.Text.Trim() == "" || !float.TryParse(PeoplePrice.Text.Trim(), out float peoplePrice) || peoplePrice < 0)
                    {
                        await DisplayAlert("تنبيه", "يرجى ادخال سعر الجمهور", "ok");
                        return;
                    }
                    else if (AddedQuantity.Text == null || AddedQuantity.Text.Trim() == "" || !float.TryParse(AddedQuantity.Text.Trim(), out float addedQuantity) || addedQuantity <= 0)
                    {
                        await DisplayAlert("تنبيه", "يرجى ادخال الكمية المراد اضافتها ", "ok");
                        return;
                    }
                    else if (float.Parse(BuyPrice.Text) / currentProduct.Units[BuyPriceContainerPicker.SelectedIndex].Unit_OldQuantity > float.Parse(WholesalePrice.Text) / currentProduct.Units[WholesaleContainerPicker.SelectedIndex].Unit_OldQuantity)
                    {
                        bool answer = await DisplayAlert("تنبيه", "سعر الشراء أكبر من سعر الجملة هل ترغب في متابعة التسجيل؟", "نعم", "لا");
                        if (!answer)
                        {
                            return;
                        }
                    }
                    // A separate if rather than part of the chain above, so both warnings can
                    // appear in turn for one add.
                    if (float.Parse(BuyPrice.Text) / currentProduct.Units[BuyPriceContainerPicker.SelectedIndex].Unit_OldQuantity > float.Parse(PeoplePrice.Text) / currentProduct.Units[PeopleContainerPicker.SelectedIndex].Unit_OldQuantity)
                    {
                        bool answer = await DisplayAlert("تنبيه", "سعر الشراء أكبر من سعر الجمهور هل ترغب في متابعة التسجيل؟", "نعم", "لا");
                        if (!answer)
                        {
                            return;
                        }
                    }

                    Invoice invoice = new Invoice();

                    // A tapped supplier wins over typed text; Supplier_TextChanged clears the
                    // selection whenever non-blank text is typed, so only one of the two is in
                    // force.
                    if (SupplierListView.SelectedItem == null)
                    {
                        if (SupplierText.Text == null || SupplierText.Text.Trim() == "")
                        {
                            await DisplayAlert("تنبيه", "يرجى ادخال او اختيار جهة التوريد", "ok");
                            return;
                        }
                        else
                        {
                            bool check = false;
                            // SuppliersTemp holds the suppliers whose names contain the typed
                            // text, so an exact match is found here if the shared list has one.
                            foreach (Supplier item in SuppliersTemp)
                            {
                                if (SupplierText.Text.Trim() == item.Name)
                                {
                                    invoice.Person_No = item.PersonNo;
                                    check = true;

                                    break;
                                }
                            }
                            // With no exact match the typed name is sent with Person_No "0"; a
                            // supplier the server returns with another PersonNo is later added to
                            // the lists.
                            if (!check)
                            {
                                invoice.PersonName = SupplierText.Text.Trim();
                                invoice.Person_No = "0";
                            }
                        }
                    }
                    else
                    {
                        invoice.Person_No = ((Supplier)SupplierListView.SelectedItem).PersonNo;
                    }
                    // Typed text wins over a tapped invoice; tapping an invoice clears the text
                    // and typing clears the selection.
                    if (InvoiceNumber.Text == null || InvoiceNumber.Text.Trim() == "")
                    {
                        if (InvoiceNumberListView.SelectedItem == null)
                        {
                            await DisplayAlert("تنبيه", "يرجى ادخال او اختيار الفاتورة ", "ok");
                            return;
                        }
                        else
                        {
                            invoice.Purchase_invoice = ((Invoice)InvoiceNumberListView.SelectedItem).Purchase_invoice;
                        }


                    }
                    else
                    {
                        invoice.Purchase_invoice = InvoiceNumber.Text.Trim();
                    }

                    // Quantity goes in base units: 3 of a unit with Unit_OldQuantity 12 gives 36.
                    // The buy price is divided by Unit_OldQuantity, while both sale prices are
                    // multiplied by their chosen unit's Unit_Inverted.
                    float quantityAdded = float.Parse(AddedQuantity.Text) * currentProduct.Units[QuantityContainerPicker.SelectedIndex].Unit_OldQuantity;
                    float purchasePrice = float.Parse(BuyPrice.Text) / currentProduct.Units[BuyPriceContainerPicker.SelectedIndex].Unit_OldQuantity; ;
                    float chargeValue = float.Parse(WholesalePrice.Text) * currentProduct.Units[WholesaleContainerPicker.SelectedIndex].Unit_Inverted;
                    float chargeValue2 = float.Parse(PeoplePrice.Text) * currentProduct.Units[PeopleContainerPicker.SelectedIndex].Unit_Inverted;
                    // Serial-tracked items open a popup that receives the base-unit quantity as a
                    // string and cannot be closed by tapping outside; a null result from it
                    // cancels the add.
                    if (currentProduct.ItemSn)
                    {
                        if (SnList == null)
                        {
                            SnList = new ObservableCollection<string>();
                        }
                        popupView = new ProductSerialPopupPage(quantityAdded + "");
                        popupView.CloseWhenBackgroundIsClicked = false;
                        await PopupNavigation.Instance.PushAsync(popupView);
                        invoice.SnList = await ((ProductSerialPopupPage)popupView).ReturnPageResult();
                    

                        if(invoice.SnList==null)
                        {
                            await DisplayAlert("تنبيه", "تم الغاء العملية", "ok");
                            return;
                        }
                    }
                    invoice.Item_No = currentProduct.Item_No;
                    // PlacePicker's index selects the PurchaseDetails entry whose details,
                    // exchange and offer numbers go with the line.
                    invoice.ItemDetails_No = currentProduct.PurchaseDetails[PlacePicker.SelectedIndex].ItemDetailsNo + "";
                    invoice.PlaceExchangeNo = currentProduct.PurchaseDetails[PlacePicker.SelectedIndex].PlaceExchangeNo;
                    invoice.User_No = OperationsPage.Instance.User.Person_No;
                    invoice.Computer_Name = DeviceInfo.Name;
                    invoice.Quantity = quantityAdded + "";
                    invoice.PurchasePrice = purchasePrice + "";
                    invoice.Units = currentProduct.Units;
                    // Dates are sent as strings; the expiry date is set only for products with
                    // TypeValidity, the same products whose date picker GetProductDetails enables.
                    invoice.Date = InvoiceDate.Date.ToString();
                    if (currentProduct.TypeValidity)
                    {
                        invoice.ExpDate = ExpireDate.Date.ToShortDateString();
                    }
                    invoice.ChargeValue = chargeValue + "";
                    invoice.ChargeValue2 = chargeValue2;
                    invoice.DeviceID = DependencyService.Get<IDevice>().GetIdentifier();
                    invoice.PlaceOfferNo = currentProduct.PurchaseDetails[PlacePicker.SelectedIndex].PlaceOfferNo;
                    invoice.Barcode = currentProduct.Barcode;
                    // Failure alerts are shown inside ExecuteInsertPurchaseInvoice, so a false
                    // result needs nothing more here.
                    bool isInserted = await ExecuteInsertPurchaseInvoice(invoice);
                    if (isInserted)
                    {
                        await DisplayAlert("تنبيه", "تم ادخال الفاتورة بنجاح", "ok");
                        // Clears the product and its fields for the next line, while supplier and
                        // invoice number stay, so further items go under the same ones.
                        // productNames exists here because a product without Msg is only kept
                        // after GetProductDetails has created it.
                        currentProduct = null;
                        QuantityContainerPicker.ItemsSource = null;
                        BuyPriceContainerPicker.ItemsSource = null;
                        WholesaleContainerPicker.ItemsSource = null;
                        PeopleContainerPicker.ItemsSource = null;
                        PlacePicker.ItemsSource = null;
                        BuyPrice.Text = "";
                        WholesalePrice.Text = "";
                        PeoplePrice.Text = "";
                        AddedQuantity.Text = "";
                        productNames.Clear();
                        CommercialNameListView.IsVisible = false;
                        CommercialName.Text = "";

                    }




                }
            }

        }

        /// <summary>
        /// Posts the invoice line and turns the Supplier reply into success or failure with the
        /// matching alert. A reply whose Msg matches none of the known markers falls through to the
        /// closing network error alert.
        /// </summary>
        private async Task<bool> ExecuteInsertPurchaseInvoice(Invoice invoice)
        {
            Supplier result = await new WebApiServices().InsertPurchaseInvoice(invoice);
            if (result == null)
            {
                await DisplayAlert("Network error", "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                return false;
            }
            else
            {
                if (result.Msg != null)
                {
                    // Both words in Msg trigger a refresh of the activity list; if the selected
                    // activity's address changed, the page's activity place and the static server
                    // address are updated and the post is tried once more.
                    if (result.Msg.Contains("Tunnel") && result.Msg.Contains("not found"))
                    {
                        bool isUpdated = await services.UpdateActivities();
                        if (isUpdated)
                        {


                            // An unchanged address means a retry would reach the same server, so
                            // the offline alert is shown instead.
                            if (WebApiServices.SERVER_ADDRESS != App.activityList[OperationsPage.Instance.index]._IP)
                            {
                                OperationsPage.Instance.activityPlace._IP = App.activityList[OperationsPage.Instance.index]._IP;
                                WebApiServices.SERVER_ADDRESS = OperationsPage.Instance.activityPlace._IP;
                                if (!isChecked)
                                {
                                    isChecked = true;
                                    return await ExecuteInsertPurchaseInvoice(invoice);
                                }
                                else
                                {
                                    await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                                    return false;
                                }
                            }
                            else
                            {
                                await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                                return false;
                            }
                        }
                        else
                        {
                            await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                            return false;

                        }
                    }
                    else if (result.Msg.Contains("نسخة غير مرخصة"))
                    {
                        await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                        return false;
                    }
                    else if (result.Msg.Contains("UPDATE"))
                    {
                        await DisplayAlert("تنبيه", "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة", "ok");
                        return false;
                    }
                    else if (result.Msg.Contains("EMPTY"))
                    {
                        await DisplayAlert("تنبيه", "لايوجد بيانات لهذا المنتج", "ok");
                        return false;
                    }
                
                }
                else
                {
                    // A reply with a PersonNo other than "0" is appended to both supplier lists,
                    // with no check for an entry already there.
                    if (result != null && result.PersonNo != "0")
                    {
                        SuppliersTemp.Add(result);
                        OperationsPage.Instance.Suppliers.Add(result);

                    }

                    return true;
                }
            }
            await DisplayAlert("Network error", "حدث خطا اثناء الاتصال بالمنظومة", "ok");
            return false;
        }

        /// <summary>
        /// Selection is cleared so the same row can be tapped again; the product is fetched only
        /// when it differs from the one already loaded.
        /// </summary>
        private async void CommercialNameListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            Product item = (Product)e.Item;
            Indicator.IsVisible = true;
            Indicator.IsRunning = true;
            if (currentProduct != null)
            {
                if (item.Item_No != currentProduct.Item_No)
                {
                    await GetProductDetails("0", item.Item_No);
                }
            }
            else
            {
                await GetProductDetails("0", item.Item_No);
            }
            Indicator.IsVisible = false;
            Indicator.IsRunning = false;
        }

        private async void CommercialName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Searching starts at two characters; shorter text leaves the list as it was.
            if (e.NewTextValue.Length >= 2)
            {
                if (!CommercialNameListView.IsVisible)
                {
                    CommercialNameListView.IsVisible = true;
                }
                CommercialNameListView.BeginRefresh();
                await GetProductsNames(e.NewTextValue);
                CommercialNameListView.EndRefresh();
            }
        }

        /// <summary>
        /// Cancels any pending token source, checks connectivity, then on a successful fetch
        /// replaces the list's items with rangeList. A failed fetch leaves the list unchanged,
        /// except an empty reply, which clears it.
        /// </summary>
        public async Task GetProductsNames(string keyword)
        {
            if (CtsProductName != null)
            {
                if (!CtsProductName.IsCancellationRequested)
                {
                    CtsProductName.Cancel();
                }
            }
            bool isConnected = await App.IsConnected();
            if (!isConnected)
            {
                await DisplayAlert("تنبيه", App.errorMessage, "ok");
                return;
            }
            else
            {
                bool result = await ExecuteGetProductsNames(keyword);
                if (result)
                {
                    if (productNames == null)
                    {
                        productNames = new ObservableCollection<Product>();
                        CommercialNameListView.ItemsSource = productNames;
                    }
                    productNames.Clear();
                    foreach (var item in rangeList)
                    {
                        productNames.Add(item);
                    }
                }



            }
        }

        private async Task<bool> ExecuteGetProductsNames(string keyword)
        {
            // The fetch always starts from index 0.
            currentIndex = 0;
            rangeList = await new WebApiServices().GetProductsName(keyword, currentIndex);

            if (rangeList == null)
            {
                ToastConfig toast = new ToastConfig("حدث خطأ أثناء الاتصال بالمنظومة");
                toast.SetDuration(800);
                toast.SetBackgroundColor(Xamarin.Forms.Color.FromHex("#2196F3"));
                UserDialogs.Instance.Toast(toast);
                return false;
            }
            else if (rangeList.Count == 0)
            {
                // No match: the last keyword's products go.
                productNames?.Clear();
                return false;
            }
            else if (rangeList[0].Msg != null)
            {
                // Tunnel errors refresh activities and retry once on a changed address as the
                // other calls do, but here only SERVER_ADDRESS is updated, not the activity place.
                if (rangeList[0].Msg.Contains("Tunnel") && rangeList[0].Msg.Contains("not found"))
                {

                    bool isUpdated = await new WebApiServices().UpdateActivities();
                    if (isUpdated)
                    {
                        if (WebApiServices.SERVER_ADDRESS != App.activityList[OperationsPage.Instance.index]._IP)
                        {
                            WebApiServices.SERVER_ADDRESS = App.activityList[OperationsPage.Instance.index]._IP;
                            if (!isChecked)
                            {
                                isChecked = true;
                                return await ExecuteGetProductsNames(keyword);
                            }
                            else
                            {
                                await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                                return false;
                            }
                        }
                        else
                        {
                            await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                            return false;
                        }
                    }
                    else
                    {

                        ToastConfig toast = new ToastConfig("حدث خطأ أثناء التحديث");
                        toast.SetDuration(800);
                        toast.SetBackgroundColor(Xamarin.Forms.Color.FromHex("#2196F3"));
                        UserDialogs.Instance.Toast(toast);
                        return false;

                    }
                }
                else if (rangeList[0].Msg.Contains("نسخة غير مرخصة"))
                {
                    await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                    return false;
                }
                else if (rangeList[0].Msg.Contains("UPDATE"))
                {
                    // An UPDATE reply and any unrecognised Msg return false with no message.
                    return false;

                }
                return false;

            }

            return true;
        }

        /// <summary>
        /// Null or blank text does nothing.
        /// </summary>
        private async void CommercialName_SearchButtonPressed(object sender, EventArgs e)
        {
            if (CommercialName.Text == null)
            {
                return;
            }
            else
            {
                if (!CommercialName.Text.Trim().Equals(""))
                {
                    Indicator.IsVisible = true;
                    Indicator.IsRunning = true;
                    // Ends any refresh state left over from a text-change search.
                    CommercialNameListView.EndRefresh();
                    // Text that parses as an int is looked up as a barcode; anything else, and any
                    // exception from that lookup, falls back to a name search. "00123" is sent as
                    // "123", and a 13-digit code such as 1234567890123 exceeds int.MaxValue and
                    // goes to the name search.
                    try
                    {
                        int barcode = int.Parse(CommercialName.Text.Trim());
                        await GetProductDetails(barcode + "", "0");
                    }
                    catch
                    {
                        await GetProductsNames(CommercialName.Text.Trim());
                    }

                    Indicator.IsVisible = false;
                    Indicator.IsRunning = false;

                }
            }

        }

        /// <summary>
        /// Loads the product by barcode or by item number, passing "0" for the one not used. On any
        /// failure currentProduct is left holding the error reply, whose Msg the add and details
        /// buttons check.
        /// </summary>
        private async Task GetProductDetails(string barcode, string itemNo)
        {
            // Only a non-null reply with no Msg gets past the checks below to fill the form.
            currentProduct = await new WebApiServices().GetProductDetails(barcode, itemNo);
            if (currentProduct == null)
            {
                ToastConfig toast = new ToastConfig("حدث خطأ أثناء الاتصال بالمنظومة");
                toast.SetDuration(800);
                toast.SetBackgroundColor(Xamarin.Forms.Color.FromHex("#2196F3"));
                UserDialogs.Instance.Toast(toast);
                return;
            }
            else if (currentProduct.Msg != null)
            {
                if (currentProduct.Msg.Contains("Tunnel") && currentProduct.Msg.Contains("not found"))
                {

                    bool isUpdated = await new WebApiServices().UpdateActivities();
                    if (isUpdated)
                    {
                        // On a changed address only SERVER_ADDRESS is updated, and the lookup
                        // repeats once with the same arguments.
                        if (WebApiServices.SERVER_ADDRESS != App.activityList[OperationsPage.Instance.index]._IP)
                        {
                            WebApiServices.SERVER_ADDRESS = App.activityList[OperationsPage.Instance.index]._IP;
                            if (!isChecked)
                            {
                                isChecked = true;
                                await GetProductDetails(barcode, itemNo);
                                return;
                            }
                            else
                            {
                                await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                                return;
                            }
                        }
                        else
                        {
                            await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                            return;
                        }
                    }
                    else
                    {

                        ToastConfig toast = new ToastConfig("حدث خطأ أثناء التحديث");
                        toast.SetDuration(800);
                        toast.SetBackgroundColor(Xamarin.Forms.Color.FromHex("#2196F3"));
                        UserDialogs.Instance.Toast(toast);
                        return;

                    }
                }
                else if (currentProduct.Msg.Contains("نسخة غير مرخصة"))
                {
                    await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                    return;
                }
                else if (currentProduct.Msg.Contains("UPDATE"))
                {
                    // UPDATE and unrecognised messages return silently, leaving the error reply in
                    // currentProduct.
                    return;

                }
                return;
            }

            // The same unit names fill all four unit pickers, each starting at the first unit; the
            // add button indexes Units with each picker's SelectedIndex, so names and units stay
            // aligned by position.
            List<string> units = new List<string>();
            foreach (var item in currentProduct.Units)
            {
                units.Add(item.Unit_Type);
            }
            QuantityContainerPicker.ItemsSource = units;
            BuyPriceContainerPicker.ItemsSource = units;
            WholesaleContainerPicker.ItemsSource = units;
            PeopleContainerPicker.ItemsSource = units;

            QuantityContainerPicker.SelectedIndex = 0;
            BuyPriceContainerPicker.SelectedIndex = 0;
            WholesaleContainerPicker.SelectedIndex = 0;
            PeopleContainerPicker.SelectedIndex = 0;
            // SnList is replaced by the product's own list.
            SnList = currentProduct.SnList;

            // Place names follow PurchaseDetails order, so PlacePicker's index maps straight to an
            // entry.
            List<string> places = new List<string>();
            foreach (var place in currentProduct.PurchaseDetails)
            {
                places.Add(place.PlaceExchangeName);

            }
            PlacePicker.ItemsSource = places;
            PlacePicker.SelectedIndex = 0;
            BuyPrice.Text = currentProduct.BuyPrice;
            // Sale prices are shown with two decimals, so "12.5" becomes "12.50"; the buy price is
            // shown as received.
            PeoplePrice.Text = float.Parse(currentProduct.Charge_Value2).ToString("f2");
            WholesalePrice.Text = float.Parse(currentProduct.Charge_Value).ToString("f2");
            // Name is copied into Scientific_Name on the loaded product before it goes into the
            // list.
            currentProduct.Scientific_Name = currentProduct.Name;
            // Only products with TypeValidity get an editable expiry date, preset to the first
            // entry of ExpDates.
            if (currentProduct.TypeValidity)
            {
                ExpireDate.IsEnabled = true;
                ExpireDate.Date = Convert.ToDateTime(currentProduct.ExpDates[0]);
            }
            else
            {
                ExpireDate.IsEnabled = false;
            }
            if (productNames == null)
            {
                productNames = new ObservableCollection<Product>();
                CommercialNameListView.ItemsSource = productNames;
            }
            // The list is reduced to the loaded product alone.
            productNames.Clear();
            productNames.Add(currentProduct);

            ToastConfig toast2 = new ToastConfig("تم جلب بيانات الصنف");
            toast2.SetDuration(800);
            toast2.SetBackgroundColor(Xamarin.Forms.Color.FromHex("#2196F3"));
            UserDialogs.Instance.Toast(toast2);
        }

        /// <summary>
        /// Typing clears the picked supplier and the invoice list. The filter is a case-sensitive
        /// Contains on the trimmed text, as the add button compares trimmed names. Blank text shows
        /// the full shared list, not SuppliersTemp.
        /// </summary>
        private void Supplier_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (SupplierText.Text != null && SupplierText.Text.Trim() != "")
            {
                SupplierListView.SelectedItem = null;
                SuppliersTemp = new ObservableCollection<Supplier>(OperationsPage.Instance.Suppliers.Where(x => x.Name.Contains(e.NewTextValue.Trim())).ToList());
                SupplierListView.ItemsSource = SuppliersTemp;
                InvoiceNumberListView.SelectedItem = null;
                InvoiceNumberListView.ItemsSource = null;
            }
            else
            {
                SupplierListView.ItemsSource = OperationsPage.Instance.Suppliers;
            }
        }

        /// <summary>
        /// Fetches the tapped supplier's invoices under a loading overlay and, on success, shows
        /// the invoice list and scrolls to it.
        /// </summary>
        private async void SupplierListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            using (UserDialogs.Instance.Loading("يرجى الانتظار...", null, null, true, MaskType.Black))
            {
                await Task.Delay(100);
                bool isConnected = await App.IsConnected();
                if (!isConnected)
                {
                    await DisplayAlert("تنبيه", App.errorMessage, "ok");
                    return;
                }
                else
                {
                    Supplier supplier = (Supplier)e.Item;
                    // The last supplier's invoices go first, so none of them is sent under this one.
                    InvoiceNumberListView.SelectedItem = null;
                    InvoiceNumberListView.ItemsSource = null;
                    bool result = await ExecuteGetSupplierInvoices(supplier.PersonNo);
                    if (result)
                    {
                        InvoiceNumberListView.IsVisible = true;
                        InvoiceNumberListView.ItemsSource = SupplierInvoices;
                        // Android scrolls by position to the stack's height; other platforms wait
                        // 10 ms and scroll to the end of the stack element.
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            await MyScrollView.ScrollToAsync(0, stkMain.Height, true);
                        }
                        else
                        {
                            await Task.Delay(10);
                            await MyScrollView.ScrollToAsync(stkMain, ScrollToPosition.End, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false without a message when no supplier is selected in the list; personNo
        /// itself comes from the caller.
        /// </summary>
        private async Task<bool> ExecuteGetSupplierInvoices(string personNo)
        {
            if (SupplierListView.SelectedItem == null)
            {
                return false;
            }
            SupplierInvoices = await services.GetSupplierInvoices(personNo);
            if (SupplierInvoices == null)
            {
                await DisplayAlert("Network error", "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                return false;
            }
            else if (SupplierInvoices.Count == 0)
            {
                ToastConfig toast2 = new ToastConfig("لا يوجد بيانات حاليا");
                toast2.SetDuration(1500);
                toast2.SetBackgroundColor(Xamarin.Forms.Color.FromHex("#2196F3"));
                UserDialogs.Instance.Toast(toast2);
                return false;
            }
            else if (SupplierInvoices[0].Msg != null)
            {
                if (SupplierInvoices[0].Msg.Contains("Tunnel") && SupplierInvoices[0].Msg.Contains("not found"))
                {

                    bool isUpdated = await services.UpdateActivities();
                    if (isUpdated)
                    {
                        // On a changed address the page's activity place and the static server
                        // address are both updated before the single retry.
                        if (WebApiServices.SERVER_ADDRESS != App.activityList[OperationsPage.Instance.index]._IP)
                        {
                            OperationsPage.Instance.activityPlace._IP = App.activityList[OperationsPage.Instance.index]._IP;
                            WebApiServices.SERVER_ADDRESS = OperationsPage.Instance.activityPlace._IP;
                            if (!isChecked)
                            {
                                isChecked = true;
                                return await ExecuteGetSupplierInvoices(personNo);
                            }
                            else
                            {
                                await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                                return false;
                            }
                        }
                        else
                        {
                            await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                            return false;
                        }
                    }
                    else
                    {
                        await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                        return false;

                    }
                }
                else if (SupplierInvoices[0].Msg.Contains("نسخة غير مرخصة"))
                {
                    await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                    return false;
                }
                else if (SupplierInvoices[0].Msg.Contains("UPDATE"))
                {
                    await DisplayAlert("تنبيه", "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة", "ok");
                    return false;

                }

                else if (SupplierInvoices[0].Msg.Contains("EMPTY"))
                {
                    await DisplayAlert("تنبيه", "لايوجد بيانات لهذا المنتج", "ok");
                    return false;
                }
            }
            else
            {
                return true;
            }
            // A Msg matching none of the markers ends here, returning false with no alert.
            return false;
        }
        /// <summary>
        /// Clears the typed invoice number first so the add button uses the tapped invoice, then
        /// fetches its lines and shows them in a popup.
        /// </summary>
        private async void InvoiceNumberListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            InvoiceNumber.Text = "";
            using (UserDialogs.Instance.Loading("يرجى الانتظار...", null, null, true, MaskType.Black))
            {
                await Task.Delay(100);
                bool isConnected = await App.IsConnected();
                if (!isConnected)
                {
                    await DisplayAlert("تنبيه", App.errorMessage, "ok");
                    return;
                }
                else
                {
                    Invoice invoice = (Invoice)e.Item;
                    bool result = await ExecuteGetInvoiceDetails(invoice.Purchase_invoice);
                    if (result)
                    {
                        popupView = new InvoiceDetailsPopupPage(invoiceDetails);
                        await PopupNavigation.Instance.PushAsync(popupView);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the PersonNo of the supplier selected in the list, not one carried by the invoice,
        /// and returns false silently when none is selected.
        /// </summary>
        private async Task<bool> ExecuteGetInvoiceDetails(string purchaseInvoice)
        {
            if (SupplierListView.SelectedItem == null)
            {
                return false;
            }
            string personNo = ((Supplier)SupplierListView.SelectedItem).PersonNo;
            invoiceDetails = await services.GetInvoiceDetails(personNo, purchaseInvoice);
            if (invoiceDetails == null)
            {
                await DisplayAlert("Network error", "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                return false;
            }
            else if (invoiceDetails.Count == 0)
            {
                ToastConfig toast2 = new ToastConfig("لا يوجد بيانات حاليا");
                toast2.SetDuration(1500);
                toast2.SetBackgroundColor(Xamarin.Forms.Color.FromHex("#2196F3"));
                UserDialogs.Instance.Toast(toast2);
                return false;
            }
            else if (invoiceDetails[0].Msg != null)
            {
                if (invoiceDetails[0].Msg.Contains("Tunnel") && invoiceDetails[0].Msg.Contains("not found"))
                {

                    bool isUpdated = await services.UpdateActivities();
                    if (isUpdated)
                    {
                        if (WebApiServices.SERVER_ADDRESS != App.activityList[OperationsPage.Instance.index]._IP)
                        {
                            OperationsPage.Instance.activityPlace._IP = App.activityList[OperationsPage.Instance.index]._IP;
                            WebApiServices.SERVER_ADDRESS = OperationsPage.Instance.activityPlace._IP;
                            if (!isChecked)
                            {
                                isChecked = true;
                                return await ExecuteGetInvoiceDetails(purchaseInvoice);
                            }
                            else
                            {
                                await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                                return false;
                            }
                        }
                        else
                        {
                            await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                            return false;
                        }
                    }
                    else
                    {
                        await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                        return false;

                    }
                }
                else if (invoiceDetails[0].Msg.Contains("نسخة غير مرخصة"))
                {
                    await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                    return false;
                }
                else if (invoiceDetails[0].Msg.Contains("UPDATE"))
                {
                    await DisplayAlert("تنبيه", "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة", "ok");
                    return false;

                }
                else if (invoiceDetails[0].Msg.Contains("EMPTY"))
                {
                    await DisplayAlert("تنبيه", "لايوجد بيانات لهذا المنتج", "ok");
                    return false;
                }
            }
            else
            {
                return true;
            }
            // A Msg matching none of the markers ends here, returning false with no alert.
            return false;
        }

        /// <summary>
        /// Opens the details popup only for a product loaded without error.
        /// </summary>
        private async void ShowProductDetails(object sender, EventArgs e)
        {
            if (currentProduct != null && currentProduct.Msg == null)
            {
                popupView = new ProductDetailsPopupPage(currentProduct);
                await PopupNavigation.Instance.PushAsync(popupView);
            }
        }

        /// <summary>
        /// While a popup from this page is open, back closes the top popup and is consumed;
        /// otherwise the page's default back handling runs. PopAsync is not awaited, and popupView
        /// is cleared so the next back press reaches the page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (popupView != null)
            {
                // popupView can still be set after its popup was closed some other way, so the
                // stack count is checked as well.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    PopupNavigation.Instance.PopAsync();
                    popupView = null;
                    return true;
                }
                else
                {
                    return base.OnBackButtonPressed();
                }
            }
            else
            {
                return base.OnBackButtonPressed();
            }

        }

        /// <summary>
        /// Typing a number clears the tapped invoice so the typed one is used; blanking the text
        /// keeps the selection.
        /// </summary>
        private void InvoiceNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (InvoiceNumber.Text != null && InvoiceNumber.Text.Trim() != "")
            {
                InvoiceNumberListView.SelectedItem = null;
            }
        }
    }
}
