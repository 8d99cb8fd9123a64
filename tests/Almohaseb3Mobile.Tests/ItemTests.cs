/*
 * Builds a shop fixture whose item catalogue comes from one static table, then drives the app's
 * item monitoring and tracking screens through a Handset session and checks the rows against
 * values recomputed from that same table. ItemShop turns Items into the JSON seed by numbering
 * each entry from 1 and deriving its barcode from that number, so a test can name an item by its
 * place in the table. Each test logs in afresh on the shared fixture, taps through the screens and
 * reads the screen text each step returns. Rows, Numbered, Lines and Day put expected values into
 * the text form the screens print, so the expectations follow the table if it changes.
 */
using Phone;
using Xunit;

namespace Almohaseb3Mobile.Tests
{
    // An item of the test shop: its number is its place in ItemShop.Items from 1, its barcode
    // comes from the number, and each batch has a quantity and an expiry in days from today.
    public sealed class Item
    {
        /// <summary>
        /// Batches are kept exactly as given, zero-quantity ones included; the ointment's empty
        /// expired batch is what lets the expiry test check that empty batches are left out.
        /// </summary>
        public Item(string name, string container, int limit, string price, string buyPrice, params (int Qty, int? Exp)[] batches)
        {
            Name = name;
            Container = container;
            Limit = limit;
            Price = price;
            BuyPrice = buyPrice;
            Batches = batches;
        }

        public string Name { get; }
        public string Container { get; }
        public int Limit { get; }
        public string Price { get; }
        public string BuyPrice { get; }
        /// <summary>
        /// Exp is in days from today, and a negative value is already past. Null writes the batch
        /// with no expiry at all, as for every plaster item.
        /// </summary>
        public (int Qty, int? Exp)[] Batches { get; }
        /// <summary>
        /// Total over all batches, for example 40 + 8 = 48 for the first item. The out-of-stock,
        /// order-limit and available lists all use this sum rather than single batches.
        /// </summary>
        public int Qty => Batches.Sum(b => b.Qty);
    }

    // Jobs 14-20: the items of ProductControlPage and item tracking.
    public class ItemShop : ShopFixture
    {
        /// <summary>
        /// Order matters: an entry's index plus one is its item number and barcode suffix. The
        /// seed's purchase and movement lines name items 1, 2 and 9 by number, so inserting an
        /// entry shifts them. The first twelve entries cover the filters: zero stock, limits and
        /// expiry windows. The 40 plasters, with quantity n and no expiry, bring the available list
        /// to 50 rows, so it needs three pages of 20.
        /// </summary>
        public static readonly Item[] Items = new[]
        {
            new Item("بنادول 500 ملغ", "علبة", 10, "4.5", "3", (40, 200), (8, 5)),
            new Item("قطرة عين", "زجاجة", 4, "9.5", "6", (12, 25)),
            new Item("مرهم جلدي", "أنبوب", 3, "7", "4.5", (0, -40)),
            new Item("محلول ملحي", "زجاجة", 0, "3", "1.8", (0, 100)),
            new Item("شراب الكحة للأطفال", "زجاجة", 6, "5.25", "3.5", (4, 60)),
            new Item("سيتريزين شراب", "زجاجة", 4, "6.5", "4", (2, 90)),
            new Item("أسبرين 100", "شريط", 0, "1.5", "0.9", (60, -1)),
            new Item("إيبوبروفين 400", "علبة", 0, "3.75", "2.4", (25, 0)),
            new Item("فيتامين د 5000", "علبة", 0, "14", "9", (11, 7)),
            new Item("زنك 50", "علبة", 0, "7.5", "4.6", (14, 8)),
            new Item("أوميغا 3", "علبة", 0, "16", "10", (13, 30)),
            new Item("كريم مرطب", "علبة", 0, "12", "7.5", (9, 31)),
        }.Concat(Enumerable.Range(1, 40).Select(n => new Item("لاصق " + n.ToString("00"), "علبة", 0, "2.5", "1.4", (n, null)))).ToArray();

        /// <summary>
        /// The ITEMS placeholder becomes one JSON object per Items entry. Prices go in as strings,
        /// limit and batch fields as numbers, and exp only when set. For the first item the batches
        /// become [ { "qty": 40, "exp": 200 }, { "qty": 8, "exp": 5 } ]. The purchases give item 1
        /// lines of 48 at 3 and then 10 at 3.1; the movements give it sales of 2 and 3 and one
        /// type-3 movement of 1. The tracking test reads all of these back.
        /// </summary>
        public ItemShop() : base("""
            {
              "domain": { "-T1": { "ID": 1, "Url": "{A1}" } },
              "users": [ { "no": "1", "name": "أحمد", "password": "1234", "level": "0" } ],
              "suppliers": [ { "no": "201", "name": "شركة الدواء الليبية" }, { "no": "202", "name": "مستودع النور للأدوية" } ],
              "items": [ ITEMS ],
              "purchases": [
                { "supplier": "201", "number": "F-1", "date": "2026-11-20", "lines": [ { "item": "1", "qty": 48, "price": 3 }, { "item": "9", "qty": 12, "price": 9 } ] },
                { "supplier": "202", "number": "N-5", "date": "2026-11-25", "lines": [ { "item": "2", "qty": 12, "price": 6 } ] },
                { "supplier": "201", "number": "F-2", "date": "2026-12-05", "lines": [ { "item": "1", "qty": 10, "price": 3.1 } ] }
              ],
              "movements": [
                { "no": "1", "date": "2026-12-01", "user": "1", "type": 1, "lines": [ { "item": "1", "qty": 2, "price": 4.5 } ] },
                { "no": "2", "date": "2026-12-02", "user": "1", "type": 1, "lines": [ { "item": "1", "qty": 3, "price": 4.5 } ] },
                { "no": "3", "date": "2026-12-03", "user": "1", "type": 3, "lines": [ { "item": "1", "qty": 1, "price": 4.5 } ] }
              ]
            }
            """.Replace("ITEMS", string.Join(",\n", Items.Select((it, i) =>
                $"{{ \"no\": \"{i + 1}\", \"name\": \"{it.Name}\", \"barcode\": \"{Barcode(i + 1)}\", \"container\": \"{it.Container}\", \"price\": \"{it.Price}\", \"buyPrice\": \"{it.BuyPrice}\", \"limit\": {it.Limit}, \"batches\": [ "
                + string.Join(", ", it.Batches.Select(b => $"{{ \"qty\": {b.Qty}" + (b.Exp == null ? "" : $", \"exp\": {b.Exp}") + " }")) + " ] }"))))
        {
        }

        /// <summary>
        /// Pads the number to three digits: item 1 gives 6221001 and item 52 gives 6221052. 6221999
        /// matches no item, which the unknown-barcode test relies on.
        /// </summary>
        public static string Barcode(int no) => "6221" + no.ToString("000");
    }

    /// <summary>
    /// xUnit builds one ItemShop for the whole class, so every test here talks to the same seeded
    /// server.
    /// </summary>
    public class ItemTests : IClassFixture<ItemShop>
    {
        readonly ItemShop shop;

        public ItemTests(ItemShop shop)
        {
            this.shop = shop;
        }

        static Item[] Items => ItemShop.Items;

        [Fact]
        public void Out_of_stock_lists_the_items_with_no_quantity_and_search_filters_them()
        {
            using var phone = shop.LogIn();
            phone.Tap("مراقبة الأصناف");

            var screen = phone.Tap("نفاذ الكمية");
            // Only the third and fourth entries sum to zero; the plasters start at quantity 1.
            var all = Numbered(Items.Where(i => i.Qty == 0).Select(i => i.Name));
            Assert.Contains("(DischargedProductsPage)", screen);
            Assert.Equal(new[] { "1. مرهم جلدي", "2. محلول ملحي" }, all);
            Assert.Equal(all, Rows(screen));
            Assert.Equal(new[] { "1. مرهم جلدي" }, Rows(phone.Type("searchBar", "مرهم")));
            // Clearing the search brings back the full list, not an empty one.
            Assert.Equal(all, Rows(phone.Type("searchBar", "")));
        }

        [Fact]
        public void Order_limit_lists_the_items_at_or_below_their_limit_and_search_filters_them()
        {
            using var phone = shop.LogIn();
            phone.Tap("مراقبة الأصناف");

            var screen = phone.Tap("حد الطلب");
            // A limit of 0 means the item never counts. Among the rest, quantities 0, 4 and 2 are
            // within limits 3, 6 and 4, while 48 and 12 are above limits 10 and 4.
            var all = Numbered(Items.Where(i => i.Limit > 0 && i.Qty <= i.Limit).Select(i => i.Name));
            Assert.Contains("== منتجات بلغت حد الطلب (OrderingLimitPage) ==", screen);
            Assert.Equal(3, all.Length);
            Assert.Equal(all, Rows(screen));
            // Both syrups contain the searched word, and numbering restarts from 1 for the
            // filtered rows.
            Assert.Equal(new[] { "1. شراب الكحة للأطفال", "2. سيتريزين شراب" }, Rows(phone.Type("searchBar", "شراب")));
            Assert.Equal(all, Rows(phone.Type("searchBar", "")));
        }

        [Fact]
        public void Typed_barcode_of_an_item_with_two_batches_asks_for_the_batch_then_shows_its_tracking()
        {
            using var phone = shop.LogIn();
            phone.Tap("تتبع الأصناف");
            phone.Answer("بحث يدوي");
            // The first item has two batches, so the search has to ask which one.
            phone.Type("Barcode", ItemShop.Barcode(1));

            var screen = phone.Tap("بحث");
            // The popup lists the batch expiry dates in table order: 200 days, then 5.
            Assert.Contains(Lines("-- popup ProductDatesPopupPage --", "1. " + Day(200), "2. " + Day(5)), screen);
            screen = phone.Row(2);
            Assert.Contains("== بيانات الصنف (ProductTrackingPage) ==", screen);
            Assert.DoesNotContain("-- popup", screen);
            // Choosing the second popup row selects the 5-day batch, and the picker shows its
            // date.
            Assert.Contains("[Picker PickerDate: " + Day(5) + " / 2 items]", screen);
            Assert.Contains(Lines("4.5", "بنادول 500 ملغ"), screen);
            // Each batch row reads buy price | container | batch quantity, and the chosen 8-unit
            // batch comes first. The date that follows is that of the later purchase.
            Assert.Contains(Lines("1. 3 | علبة | 8", "2. 3 | علبة | 40", "2026-12-05"), screen);
            // Purchase lines run newest first: 10 units at 3.1, then 48 at 3.
            Assert.Contains(Lines("1. 3.1 | 10 | شركة الدواء الليبية", "2. 3 | 48 | شركة الدواء الليبية"), screen);
            // Sold is 2 + 3 from the two type-1 movements, and returns is the single type-3
            // movement of 1.
            Assert.Contains(Lines("اجمالي الكمية المباعة:", "5", "المردودات:", "1"), screen);
            // Picking the first picker entry moves the 40-unit batch to the top instead.
            Assert.Contains(Lines("1. 3 | علبة | 40", "2. 3 | علبة | 8"), phone.Pick("PickerDate", "1"));

            // Closing the popup without a choice leaves the choice to the picker.
            phone.Back();
            phone.Tap("تتبع الأصناف");
            phone.Answer("بحث يدوي");
            phone.Type("Barcode", ItemShop.Barcode(1));
            phone.Tap("بحث");
            // This Back closes only the popup; the tracking page stays open even though no batch
            // was chosen.
            Assert.DoesNotContain("-- popup", phone.Back());
            // With no popup choice, picking entry 2 puts the 8-unit batch first, the same result
            // as the popup's second row.
            Assert.Contains(Lines("1. 3 | علبة | 8", "2. 3 | علبة | 40"), phone.Pick("PickerDate", "2"));
        }

        [Fact]
        public void Camera_scan_beeps_and_OperationsPage_opens_the_tracking_on_resume()
        {
            using var phone = shop.LogIn();
            phone.Tap("تتبع الأصناف");

            // The camera option opens a separate activity. Scan feeds it a code and returns the
            // screen after the app has handled it.
            Assert.Contains("== CameraActivity ==", phone.Answer("بحث بالكاميرا"));
            // Item 2 has a single batch, so no date popup appears.
            var screen = phone.Scan(ItemShop.Barcode(2));
            Assert.Contains("== بيانات الصنف (ProductTrackingPage) ==", screen);
            Assert.Contains("sound: beep.mp3 (played 1)", screen);
            Assert.DoesNotContain("not released", screen);
            Assert.DoesNotContain("-- popup", screen);
            // The rows show price 9.5, a batch of 12 at buy price 6, and its purchase of 12 at 6
            // from supplier 202.
            Assert.Contains(Lines("9.5", "قطرة عين"), screen);
            Assert.Contains(Lines("1. 6 | زجاجة | 12", "2026-11-25"), screen);
            Assert.Contains("1. 6 | 12 | مستودع النور للأدوية", screen);
            // Back lands on OperationsPage with no loading indicator, so resuming does not start
            // another lookup of the scanned code.
            screen = phone.Back();
            Assert.Contains("(OperationsPage)", screen);
            Assert.DoesNotContain("loading:", screen);
        }

        [Fact]
        public void Name_search_lists_the_matching_items_and_a_row_opens_its_tracking()
        {
            using var phone = shop.LogIn();
            phone.Tap("تتبع الأصناف");

            Assert.Contains("== ProductNameTrackPage ==", phone.Answer("بحث بالاسم"));
            phone.Type("searchBar", "فيت");
            // Three letters are enough to search. WaitFor holds until the row text appears before
            // the rows are read.
            Assert.Equal(new[] { "1. فيتامين د 5000" }, Rows(phone.WaitFor("1. فيتامين د 5000")));
            var screen = phone.Row(1);
            Assert.Contains("== بيانات الصنف (ProductTrackingPage) ==", screen);
            Assert.Contains(Lines("14", "فيتامين د 5000"), screen);
            // Item 9's batch of 11 at buy price 9 and its purchase of 12 at 9 come from the seed's
            // first invoice.
            Assert.Contains(Lines("1. 9 | علبة | 11", "2026-11-20"), screen);
            Assert.Contains("1. 9 | 12 | شركة الدواء الليبية", screen);
        }

        // Rule: an unknown barcode, typed or scanned, shows the alert and nothing opens; an empty
        // one shows a toast; the scanned code is dropped, so OperationsPage does not look it up again.
        [Fact]
        public void Unknown_barcode_shows_the_alert_whether_typed_or_scanned()
        {
            using var phone = shop.LogIn();
            phone.Tap("تتبع الأصناف");
            phone.Answer("بحث يدوي");

            // Searching with the field empty keeps the manual popup open and only raises a toast.
            var screen = phone.Tap("بحث");
            Assert.Contains("-- popup ManualBarcodePage --", screen);
            Assert.Contains("toast: يرجى ادخال رقم باركود", screen);
            phone.Type("Barcode", "6221999");
            Assert.Contains("alert: تنبيه: لايوجد بيانات لهذا المنتج [ok]", phone.Tap("بحث"));
            // Dismissing the alert closes the popup as well, so nothing is left open.
            Assert.DoesNotContain("-- popup", phone.Answer("ok"));

            phone.Tap("تتبع الأصناف");
            phone.Answer("بحث بالكاميرا");
            // An unknown scanned code still beeps before the alert.
            screen = phone.Scan("6221999");
            Assert.Contains("sound: beep.mp3 (played 1)", screen);
            Assert.Contains("alert: تنبيه: لايوجد بيانات لهذا المنتج [ok]", screen);
            Assert.Contains("== متجر (OperationsPage) ==", phone.Answer("ok"));
            phone.Tap("مراقبة الأصناف");
            screen = phone.Back();
            Assert.Contains("(OperationsPage)", screen);
            Assert.DoesNotContain("alert:", screen);
        }

        // Rule: typing searches once the trimmed text has three letters; the search key searches
        // with fewer.
        [Fact]
        public void Name_search_starts_at_three_letters_and_the_search_key_searches_with_fewer()
        {
            using var phone = shop.LogIn();
            phone.Tap("تتبع الأصناف");
            phone.Answer("بحث بالاسم");
            // Two names contain these letters, the two syrups, and the assertion below pins that
            // count.
            var matching = Numbered(Items.Where(i => i.Name.Contains("شر")).Select(i => i.Name));

            // With two letters there are no rows and no toast.
            var screen = phone.Type("searchBar", "شر");
            Assert.Empty(Rows(screen));
            Assert.DoesNotContain("toast:", screen);
            Assert.Equal(2, matching.Length);
            phone.Type("searchBar", "شرا");
            // The third letter starts the search. Waiting for the last expected row avoids reading
            // a list that is only partly filled.
            Assert.Equal(matching, Rows(phone.WaitFor(matching[^1])));
            // Clearing empties this list, unlike the monitoring pages, which go back to the full
            // list.
            Assert.Empty(Rows(phone.Type("searchBar", "")));
            Assert.Empty(Rows(phone.Type("searchBar", "شر")));
            // The search key searches even with only two letters.
            phone.Enter("searchBar");
            Assert.Equal(matching, Rows(phone.WaitFor(matching[^1])));
        }

        // Job 17, and its rule: each page asks from the count of rows shown, for the whole list and
        // for a search (whose later pages are added under the first); clearing the search restores
        // the whole list.
        [Fact]
        public void Available_quantities_page_from_the_rows_shown_search_by_name_and_clearing_restores()
        {
            using var phone = shop.LogIn();
            phone.Tap("مراقبة الأصناف");
            var all = Available(Items);
            // The plasters have quantities 1 to 40 and are all in stock, so this is 40 rows.
            var plasters = Available(Items.Where(i => i.Name.StartsWith("لاصق")));
            // 52 table entries less the two with zero stock.
            Assert.Equal(50, all.Length);

            // The list grows by one page of 20 at a time: 20, then 40, then all 50.
            Assert.Equal(all.Take(20), Rows(phone.Tap("الكمية المتاحة")));
            Assert.Equal(all.Take(40), Rows(phone.Wait()));
            Assert.Equal(all, Rows(phone.Wait()));
            // A search starts again at 20 rows and its second page brings 40. A further Wait adds
            // nothing because the search has no more rows.
            Assert.Equal(plasters.Take(20), Rows(phone.Type("searchBar", "لاصق")));
            Assert.Equal(plasters, Rows(phone.Wait()));
            Assert.Equal(plasters, Rows(phone.Wait()));
            // Clearing restores all 50 rows at once, not only the first page.
            Assert.Equal(all, Rows(phone.Type("searchBar", "")));
        }

        // Job 16, and its rule: expired is before today; the other tabs run from today to 7 and to
        // 30 days on, both ends included; batches with no stock are left out.
        [Fact]
        public void Expiry_shows_three_tabs_with_the_batches_of_their_windows_and_a_search()
        {
            // A server without the expiry routes: the tabs' loads fail and say so.
            using (var old = shop.LogInAt(shop.Address + "/old"))
            {
                old.Tap("مراقبة الأصناف");
                Assert.Contains("toast: حدث خطأ أثناء الاتصال بالمنظومة", old.Tap("مراقبة الصلاحية"));
            }

            using var phone = shop.LogIn();
            phone.Tap("مراقبة الأصناف");

            // The expired tab is the one selected on opening.
            Assert.Contains("tabs: [*منتهية الصلاحية*] [حوالي أسبوع] [حوالي شهر]", phone.Tap("مراقبة الصلاحية"));
            // Only the aspirin batch, at -1 days, counts as expired. The ointment's -40 batch has
            // no stock and is left out.
            Assert.Equal(new[] { "1. " + Day(-1) + " | أسبرين 100" }, Rows(phone.WaitFor("أسبرين 100")));
            phone.Tap("حوالي أسبوع");
            // Both ends are included, so the batches at 0 and at 7 days are in. Day 5 is the first
            // item's 8-unit batch; its 200-day batch appears in no tab.
            var week = new[] { Day(0) + " | إيبوبروفين 400", Day(5) + " | بنادول 500 ملغ", Day(7) + " | فيتامين د 5000" };
            Assert.Equal(Numbered(week), Rows(phone.WaitFor("فيتامين د 5000")));
            phone.Tap("حوالي شهر");
            // The month tab repeats the week's rows and adds days 8, 25 and 30. The moisturiser at
            // 31 days and the plasters, which have no expiry, never appear.
            var month = week.Concat(new[] { Day(8) + " | زنك 50", Day(25) + " | قطرة عين", Day(30) + " | أوميغا 3" });
            Assert.Equal(Numbered(month), Rows(phone.WaitFor("أوميغا 3")));
            // The search filters the current tab and numbers the rows again from 1.
            Assert.Equal(new[] { "1. " + Day(25) + " | قطرة عين" }, Rows(phone.Type("searchBar", "قطرة")));
        }

        // The available-quantity rows of the items in stock, in the server's name order.
        static string[] Available(IEnumerable<Item> items) =>
            Numbered(items.Where(i => i.Qty > 0).OrderBy(i => i.Name, StringComparer.Ordinal).Select(i => i.Name + " | الكمية | العبوة | " + i.Qty + " | " + i.Container));

        /// <summary>
        /// Adds 1-based positions the way the lists do, so {"a","b"} becomes "1. a" and "2. b".
        /// </summary>
        static string[] Numbered(IEnumerable<string> rows) => rows.Select((r, i) => (i + 1) + ". " + r).ToArray();

        /// <summary>
        /// Keeps only lines that start with digits, a dot and a space, which are the list rows:
        /// "12. x" is kept but a price line such as "4.5" is not. The \r is trimmed first so rows
        /// compare equal whatever the line ending.
        /// </summary>
        static string[] Rows(string screen) =>
            screen.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^\d+\. ")).ToArray();

        /// <summary>
        /// Joining with Environment.NewLine means a Contains check requires the lines to appear
        /// next to each other and in this order.
        /// </summary>
        static string Lines(params string[] lines) => string.Join(Environment.NewLine, lines);

        /// <summary>
        /// Invariant culture keeps the digits and dashes as written, whatever the machine's
        /// culture. Day(0) is today.
        /// </summary>
        static string Day(int days) => DateTime.Today.AddDays(days).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
    }
}
