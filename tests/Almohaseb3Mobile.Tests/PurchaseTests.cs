/*
 * Seeds a small shop with three suppliers, one stock place and three items, then drives the app's
 * purchase invoice page. After each save it reads back what was stored through the server's
 * purchase API. Each test opens the page with OpenPurchases and picks an item by name or barcode.
 * It then fills quantity, prices, supplier and invoice number and taps add. Refused checks each
 * blocking alert and dismisses it, while Get fetches raw server JSON to confirm the stored fields.
 */
using Phone;
using Xunit;

namespace Almohaseb3Mobile.Tests
{
    // Job 21 (purchase invoices). Each test posts to its own item and supplier, so the order of
    // the tests does not matter: item 1 and supplier 201 for the job, item 2 (two units) and
    // supplier 202 for the conversion, item 3 and a new supplier for the new supplier; supplier
    // 200 has no invoices.
    public class PurchaseShop : ShopFixture
    {
        /// <summary>
        /// Item 2 defines a carton of 12 boxes, which the conversion test multiplies by. Supplier
        /// 201's only invoice, F-1, holds 10 of item 1 at 3, and it is the one row the first test
        /// opens.
        /// </summary>
        public PurchaseShop() : base("""
            {
              "domain": { "-P1": { "ID": 1, "Url": "{A1}" } },
              "users": [ { "no": "1", "name": "أحمد", "password": "1234", "level": "0", "permissions": { "Showing_Income": true } } ],
              "suppliers": [ { "no": "201", "name": "شركة الدواء" }, { "no": "202", "name": "مستودع النور" }, { "no": "200", "name": "مخزن الأمانة" } ],
              "places": [ { "no": 1, "name": "المخزن الرئيسي", "default": true } ],
              "items": [
                { "no": "1", "name": "بنادول 500", "barcode": "1001", "container": "علبة", "price": 4.5, "price2": 5, "buyPrice": 3,
                  "batches": [ { "qty": 10, "exp": 100 } ] },
                { "no": "2", "name": "كمامات", "barcode": "1002", "container": "علبة", "price": 10, "price2": 11, "buyPrice": 6, "validity": false,
                  "units": [ { "type": "علبة", "qty": 1 }, { "type": "كرتونة", "qty": 12 } ], "batches": [ { "qty": 5 } ] },
                { "no": "3", "name": "شاش طبي", "barcode": "1003", "container": "لفة", "price": 2, "price2": 2.5, "buyPrice": 1, "validity": false,
                  "batches": [ { "qty": 4 } ] }
              ],
              "purchases": [ { "supplier": "201", "number": "F-1", "date": "2026-11-20", "lines": [ { "item": "1", "qty": 10, "price": 3 } ] } ]
            }
            """)
        {
        }
    }

    /// <summary>
    /// All four tests share the fixture's server. Each one saves under its own invoice number (501,
    /// 700 or 900) or saves nothing.
    /// </summary>
    public class PurchaseTests : IClassFixture<PurchaseShop>
    {
        readonly PurchaseShop shop;

        public PurchaseTests(PurchaseShop shop)
        {
            this.shop = shop;
        }

        [Fact]
        public void An_invoice_entered_on_PurchasesPage_is_recorded_and_shows_in_item_tracking()
        {
            using var phone = OpenPurchases();
            Assert.Contains("1. شركة الدواء", phone.Screen);
            Assert.Contains("2. مستودع النور", phone.Screen);

            // A supplier's invoices, then an invoice's lines.
            Assert.Contains("1. F-1", phone.Row(1, "SupplierListView"));
            // Opening the invoice shows its lines as name | quantity | price | total, where 10 × 3
            // = 30.
            var lines = phone.Row(1, "InvoiceNumberListView");
            Assert.Contains("-- popup InvoiceDetailsPopupPage --", lines);
            Assert.Contains("1. بنادول 500 | 10 | 3 | 30", lines);
            // Back closes only the popup, and supplier 201 stays selected for the save below.
            Assert.DoesNotContain("-- popup", phone.Back());

            // The item by name, then the invoice.
            Assert.Contains("1. بنادول 500 |", phone.Type("CommercialName", "بناد"));
            // Choosing the item fills the buy price from the item's own value, 3.
            Assert.Contains("[Entry BuyPrice: 3]", phone.Row(1, "CommercialNameListView"));
            phone.Type("AddedQuantity", "3");
            phone.Type("InvoiceNumber", "501");
            Assert.Contains("alert: تنبيه: تم ادخال الفاتورة بنجاح", phone.Tap("اضافة"));
            // After the success alert the quantity entry is cleared for the next line.
            Assert.Contains("[Entry AddedQuantity: ()]", phone.Answer("ok"));
            // The saved line holds quantity 3 and price 3 under supplier 201 and invoice 501.
            Assert.Contains("\"Quantity\":\"3\",\"Charge_Value\":\"3\"", Get("/api/purchases/GetInvoiceDetails/201/501"));

            // Item tracking shows the new quantity and the new purchase line first.
            phone.Back();
            phone.Tap("تتبع الأصناف");
            phone.Answer("بحث يدوي");
            phone.Type("Barcode", "1001");
            phone.Tap("بحث");
            // The batch's 10 units plus the 3 added make 13, and the new purchase line, 3 units at
            // 3, is listed first.
            var track = phone.WaitFor("(ProductTrackingPage)");
            Assert.Contains("1. 3 | علبة | 13", track);
            Assert.Contains("1. 3 | 3 | شركة الدواء", track);
        }

        [Fact]
        public void Missing_fields_stop_the_invoice_with_their_alert()
        {
            using var phone = OpenPurchases();
            // This check fires before anything has been filled in.
            Refused(phone, "يرجى اختيار الصنف");
            Assert.Contains("toast: تم جلب بيانات الصنف", Search(phone, "1001"));
            // The barcode search fills the prices, so the quantity is reported as missing.
            Refused(phone, "يرجى ادخال الكمية المراد اضافتها");
            // The quantity is still empty inside this loop, yet each price alert appears, so a bad
            // price is reported ahead of the quantity. 1.2.3 is refused just as an empty entry is.
            // Each price is restored before the next one is tested.
            foreach (var (entry, text, alert) in new[] { ("BuyPrice", "3", "يرجى ادخال سعر الشراء"), ("WholesalePrice", "4.5", "يرجى ادخال سعر الجملة"), ("PeoplePrice", "5", "يرجى ادخال سعر الجمهور") })
            {
                phone.Type(entry, "");
                Refused(phone, alert);
                phone.Type(entry, "1.2.3");
                Refused(phone, alert);
                phone.Type(entry, text);
            }
            phone.Type("AddedQuantity", "1");
            Refused(phone, "يرجى ادخال او اختيار جهة التوريد");
            // A typed supplier name satisfies the supplier check, leaving only the invoice
            // missing.
            phone.Type("SupplierText", "شركة الدواء");
            Refused(phone, "يرجى ادخال او اختيار الفاتورة");

            // An invoice picked under one supplier goes when a supplier without invoices is picked.
            phone.Type("SupplierText", "");
            // Clearing the text shows the full supplier list. Row 1 is supplier 201, and picking
            // its invoice F-1 below fills the invoice.
            Assert.Contains("1. F-1", phone.Row(1, "SupplierListView"));
            phone.Row(1, "InvoiceNumberListView");
            phone.Back();
            // Row 3 is supplier 200, which has no invoices: a toast appears and F-1 is dropped.
            var screen = phone.Row(3, "SupplierListView");
            Assert.Contains("toast: لا يوجد بيانات حاليا", screen);
            Assert.DoesNotContain("1. F-1", screen);
            Refused(phone, "يرجى ادخال او اختيار الفاتورة");

            // An unknown barcode leaves no product: no row to open and the add asks again.
            var unknown = Search(phone, "999999");
            Assert.DoesNotContain("crash:", unknown);
            Assert.DoesNotContain("1. بنادول 500", unknown);
            // A fresh invoice number means only the missing item can block the add.
            phone.Type("InvoiceNumber", "502");
            Refused(phone, "يرجى اختيار الصنف");
            // Nothing was saved: supplier 200 still has no invoice 502.
            Assert.DoesNotContain("502", Get("/api/purchases/GetSupplierInvoices/200"));
        }

        [Fact]
        public void Quantity_and_prices_are_converted_from_their_units()
        {
            using var phone = OpenPurchases();
            // Item 2 has two units, so the quantity unit picker offers both, starting with the
            // box.
            Assert.Contains("[Picker QuantityContainerPicker: علبة / 2 items]", Search(phone, "1002"));
            phone.Type("AddedQuantity", "2");
            // Two cartons of 12 are stored as 24 boxes.
            phone.Pick("QuantityContainerPicker", "كرتونة");
            phone.Type("BuyPrice", "100");
            phone.Pick("BuyPriceContainerPicker", "كرتونة");
            phone.Type("WholesalePrice", "84");
            phone.Pick("WholesaleContainerPicker", "كرتونة");
            // No unit is picked for the people price, so 9 stays per box.
            phone.Type("PeoplePrice", "9");
            // Row 2 is supplier 202.
            phone.Row(2, "SupplierListView");
            phone.Type("InvoiceNumber", "700");

            // Prices are compared per piece: 100 a carton of 12 is above 84 a carton and warns;
            // 60 a carton (5 a piece) is not above 9 a piece, so it saves at once.
            Assert.Contains("alert: تنبيه: سعر الشراء أكبر من سعر الجملة", phone.Tap("اضافة"));
            // Declining the warning leaves the form unsaved so the price can be corrected.
            phone.Answer("لا");
            phone.Type("BuyPrice", "60");
            Assert.Contains("alert: تنبيه: تم ادخال الفاتورة بنجاح", phone.Tap("اضافة"));
            phone.Answer("ok");

            // Stored per box: 2 × 12 = 24 units at 60 / 12 = 5.
            Assert.Contains("\"Quantity\":\"24\",\"Charge_Value\":\"5\"", Get("/api/purchases/GetInvoiceDetails/202/700"));
            var item = Get("/api/purchases/GetProductDetails/2/0");
            // The item's prices are also stored per box: 84 / 12 = 7 wholesale and 9 people.
            Assert.Contains("\"Charge_Value\":\"7\",\"Charge_Value2\":\"9\"", item);
            // Stock is the batch's 5 plus the 24 bought, making 29.
            Assert.Contains("\"OverallUnits\":\"29\"", item);
        }

        [Fact]
        public void A_new_supplier_is_recorded_and_added_to_the_supplier_list()
        {
            using var phone = OpenPurchases();
            Search(phone, "1003");
            phone.Type("AddedQuantity", "5");
            // The screen text after the supplier search bar has no list row, so the typed name
            // matches no existing supplier.
            Assert.DoesNotContain("1. ", phone.Type("SupplierText", "مورد الاختبار").Split("[SearchBar SupplierText")[1]);
            phone.Type("InvoiceNumber", "900");
            phone.Tap("اضافة");
            // The list is still filtered by the typed name and now shows the new supplier.
            Assert.Contains("1. مورد الاختبار", phone.Answer("ok"));
            // The server stored the name under number 203.
            Assert.Contains("{\"Name\":\"مورد الاختبار\",\"PersonNo\":\"203\"}", Get("/api/purchases/GetSuppliers"));

            // The whole list has it last, with the number the server gave: its invoices load.
            Assert.Contains("4. مورد الاختبار", phone.Type("SupplierText", ""));
            // Row 4 opens the new supplier's invoices, which include invoice 900 just saved.
            Assert.Contains("1. 900", phone.Row(4, "SupplierListView"));
        }

        // Launches the app with the shop's activity, logs in and taps the purchases tile.
        Handset OpenPurchases()
        {
            // The phone is returned undisposed; each test's using declaration disposes it.
            var phone = shop.LogIn();
            phone.Tap("المشتريات");
            phone.WaitFor("(PurchasesPage)");
            return phone;
        }

        /// <summary>
        /// Types the barcode into the name field and presses the search key, returning the screen
        /// after the search.
        /// </summary>
        static string Search(Handset phone, string barcode)
        {
            phone.Type("CommercialName", barcode);
            return phone.Enter("CommercialName");
        }

        /// <summary>
        /// Taps add, requires the given alert, then dismisses it with ok so the form can be changed
        /// and tried again.
        /// </summary>
        static void Refused(Handset phone, string alert)
        {
            Assert.Contains("alert: تنبيه: " + alert, phone.Tap("اضافة"));
            phone.Answer("ok");
        }

        /// <summary>
        /// Blocks on a GET to the fixture's server and returns the body. The tests search this raw
        /// JSON text for exact fields, so key order and quoted numbers must match.
        /// </summary>
        string Get(string path)
        {
            using var http = new HttpClient();
            return http.GetStringAsync(shop.Address + path).Result;
        }
    }
}
