/*
 * Seeds a reporting shop whose movements, cash-box entries and access log are dated relative to
 * today. It then drives the app's report screens and checks rows and totals worked out by hand
 * from that seed. Profits, Movements and Treasury fill the three kinds of date screen and tap the
 * report, returning the screen text. Each takes a single date or, with the switch on, a range;
 * Movements and Treasury also take a user, and Movements the movement-type boxes. Us, Dashed and
 * Time render dates and times in the forms the pages print, so expected strings follow the day the
 * tests run.
 */
using Phone;
using Xunit;

namespace Almohaseb3Mobile.Tests
{
    // Jobs 8-13 (the reports): a small shop whose movements, cash box and access log fall on the
    // four days before today (the date pickers stop at today).
    public class ReportShop : ShopFixture
    {
        /// <summary>
        /// With $$, {{...}} is interpolation and the JSON's single braces stay literal; each At
        /// call places an entry at a day offset and hour. The reports label movement type 1 as cash
        /// sales, 2 as credit sales, 3 as cash returns and 11 as general expenses. Entries with a
        /// value and no lines carry only an amount. The customers' notes and their differently
        /// written phone numbers feed the notes, badge and WhatsApp tests.
        /// </summary>
        public ReportShop() : base($$"""
            {
              "domain": { "-R1": { "ID": 1, "Url": "{A1}" } },
              "users": [ { "no": "1", "name": "أحمد", "password": "1234", "level": "0" },
                         { "no": "2", "name": "سالم", "password": "1111", "level": "0" } ],
              "customers": [
                { "no": "101", "name": "محمد علي", "balance": 150.5, "status": "مدين", "phone": "0912345678", "note": "يسدد نهاية الشهر" },
                { "no": "102", "name": "مصحة الأمل", "balance": 320, "status": "مدين", "phone": "00218925551234", "note": "يرجى تذكيره بالفاتورة" },
                { "no": "103", "name": "علي حسن", "balance": -40, "status": "دائن", "phone": "945556677", "note": "له رصيد دائن" },
                { "no": "104", "name": "سعاد مفتاح", "balance": 0, "status": "خالص", "phone": "+218917778899" },
                { "no": "105", "name": "عمر فرج", "balance": 12, "status": "مدين", "note": "بدون رقم هاتف" } ],
              "items": [ { "no": "1", "name": "بنادول", "container": "علبة", "price": 5, "buyPrice": 3 },
                         { "no": "2", "name": "شراب الكحة", "container": "زجاجة", "price": 4, "buyPrice": 2 } ],
              "movements": [
                { "no": "7", "date": "{{At(-5, 9)}}", "user": "1", "type": 1, "customer": "زبون نقدي", "lines": [ { "item": "1", "qty": 1, "price": 1250.75 }, { "item": "2", "qty": 1, "price": 980.4 } ] },
                { "no": "8", "date": "{{At(-5, 10)}}", "user": "1", "type": 3, "customer": "زبون نقدي", "lines": [ { "item": "1", "qty": 1, "price": 310.15 } ] },
                { "no": "1", "date": "{{At(-4, 9)}}", "user": "2", "type": 1, "customer": "خدمة توصيل", "value": 8 },
                { "no": "2", "date": "{{At(-3, 9)}}", "user": "1", "type": 1, "customer": "زبون نقدي", "lines": [ { "item": "1", "qty": 2, "price": 5 } ] },
                { "no": "3", "date": "{{At(-3, 11)}}", "user": "2", "type": 2, "customer": "101", "paid": 0, "lines": [ { "item": "2", "qty": 3, "price": 4 } ] },
                { "no": "4", "date": "{{At(-2, 10)}}", "user": "2", "type": 3, "customer": "104", "lines": [ { "item": "1", "qty": 1, "price": 5 } ] },
                { "no": "5", "date": "{{At(-2, 12)}}", "user": "1", "type": 11, "customer": "فاتورة كهرباء", "value": 35 },
                { "no": "6", "date": "{{At(-1, 9)}}", "user": "1", "type": 1, "customer": "زبون نقدي", "discount": 1, "paid": 19, "lines": [ { "item": "2", "qty": 5, "price": 4 } ] } ],
              "cashbox": [
                { "user": "1", "date": "{{At(-5, 9)}}", "account": "مبيعات نقدية", "paymentType": "نقدي", "comment": "فاتورة 7", "paid": 1250.75 },
                { "user": "2", "date": "{{At(-5, 10)}}", "account": "مبيعات نقدية", "paymentType": "نقدي", "comment": "فاتورة 9", "paid": 980.4 },
                { "user": "1", "date": "{{At(-5, 11)}}", "account": "مردودات نقدية", "paymentType": "نقدي", "comment": "مردود 8", "paid": -310.15 },
                { "user": "1", "date": "{{At(-3, 9)}}", "account": "مبيعات نقدية", "paymentType": "نقدي", "comment": "فاتورة 2", "paid": 10 },
                { "user": "2", "date": "{{At(-2, 10)}}", "account": "مردودات نقدية", "paymentType": "نقدي", "comment": "مردود سعاد", "paid": -5 },
                { "user": "1", "date": "{{At(-2, 12)}}", "account": "مصروفات عامة", "paymentType": "نقدي", "comment": "فاتورة كهرباء", "paid": -35 },
                { "user": "1", "date": "{{At(-1, 9)}}", "account": "مبيعات نقدية", "paymentType": "بطاقة مصرفية", "comment": "فاتورة 6", "paid": 19 } ],
              "access": [
                { "date": "{{At(-3, 8)}}", "description": "تسجيل دخول", "user": "1" },
                { "date": "{{At(-3, 15)}}", "description": "حذف فاتورة", "user": "2" },
                { "date": "{{At(-2, 9)}}", "description": "تسجيل دخول", "user": "2" } ]
            }
            """)
        {
        }

        /// <summary>
        /// Today's midnight plus the offset. The seed and the tests share it, so both sides refer
        /// to the same calendar days.
        /// </summary>
        public static DateTime Day(int days) => DateTime.Today.AddDays(days);

        /// <summary>
        /// For example, At(-3, 9) is three days ago at 09:00, written as yyyy-MM-ddTHH:mm:ss.
        /// </summary>
        static string At(int days, int hour) => Day(days).AddHours(hour).ToString("yyyy-MM-ddTHH:mm:ss");
    }

    public class ReportTests : IClassFixture<ReportShop>
    {
        readonly ReportShop shop;

        public ReportTests(ReportShop shop)
        {
            this.shop = shop;
        }

        static DateTime Day(int days) => ReportShop.Day(days);

        // The en-US forms the app shows: short date (M/d/yyyy) and its dashed form.
        static string Us(int days) => Day(days).ToString("M/d/yyyy");

        /// <summary>
        /// Turns an M/d/yyyy day into M-d-yyyy, the form the profit rows print.
        /// </summary>
        static string Dashed(int days) => Us(days).Replace("/", "-");

        /// <summary>
        /// en-US short time: hour 8 gives 8:00 AM and hour 15 gives 3:00 PM, as in the access log
        /// rows.
        /// </summary>
        static string Time(int hour) => DateTime.Today.AddHours(hour).ToString("t", new System.Globalization.CultureInfo("en-US"));

        // DatesRangePage (أرباح / إيرادات) with one date, or a range when to is given.
        static string Profits(Handset phone, int from, int? to = null)
        {
            // For a range the switch is turned on before the to date is set; for a single date
            // only the from date is set.
            phone.WaitFor("(DatesRangePage)");
            if (to != null)
            {
                phone.Toggle("dateSwitch");
                phone.Date("dateFromPicker", Day(from));
                phone.Date("dateToPicker", Day(to.Value));
            }
            else
            {
                phone.Date("dateFromPicker", Day(from));
            }
            return phone.Tap("بدء");
        }

        // The movement reports' popup (DatePopupPage): dates, a user, the type boxes, a report.
        static string Movements(Handset phone, string report, int from, int? to, string user, params string[] boxes)
        {
            // The report argument names the button to tap, PM, TMD or GMT in these tests. A null
            // user leaves the picker as it opened. Each box is toggled once, so passing a box that
            // is already on turns it off.
            phone.Tap("accountButton");
            phone.WaitFor("-- popup DatePopupPage --");
            if (to != null)
            {
                phone.Toggle("dateSwitch");
                phone.Date("dateToPicker", Day(to.Value));
            }
            phone.Date("dateFromPicker", Day(from));
            if (user != null)
            {
                phone.Pick("UserPicker", user);
            }
            foreach (var box in boxes)
            {
                phone.Toggle(box);
            }
            return phone.Tap(report);
        }

        // The seller treasuries' popup (TreasuryPopupPage).
        static string Treasury(Handset phone, int from, int? to, string user)
        {
            // Uses the same date and user steps as Movements but has no type boxes, and ends on
            // the show-treasuries button.
            phone.Tap("treasuryButton");
            phone.WaitFor("-- popup TreasuryPopupPage --");
            if (to != null)
            {
                phone.Toggle("dateSwitch");
                phone.Date("dateToPicker", Day(to.Value));
            }
            phone.Date("dateFromPicker", Day(from));
            if (user != null)
            {
                phone.Pick("UserPicker", user);
            }
            return phone.Tap("عرض الخزائن");
        }

        // Job 8: one day's profit and income, with the totals.
        [Fact]
        public void Profits_of_one_day_list_the_day_with_its_totals()
        {
            using var phone = shop.LogIn();
            phone.Tap("profButton");

            // Day -3 has a cash sale of 2 × 5 and a credit sale of 3 × 4, so income is 10 + 12 =
            // 22. Profit is (5 − 3) × 2 + (4 − 2) × 3 = 4 + 6 = 10.
            var screen = Profits(phone, -3);

            Assert.Contains("== ProfitIncomePage ==", screen);
            Assert.Contains("1. " + Dashed(-3) + " | 10.000 | 22.000", screen);
            // There is only one day row because one date was asked for.
            Assert.DoesNotContain("2. ", screen);
            Assert.Contains("10.000 دينار", screen);
            Assert.Contains("22.000 دينار", screen);
        }

        // Job 9: a day row opens each item's sales and cost on that day.
        [Fact]
        public void A_day_row_opens_the_product_profit_of_that_day()
        {
            using var phone = shop.LogIn();
            phone.Tap("profButton");
            Profits(phone, -3);

            var screen = phone.Row(1);

            Assert.Contains("== " + Dashed(-3) + " (ProductProfitPage) ==", screen);
            // Each row reads sales | cost | name, where cost is buy price × quantity: 3 × 2 = 6
            // and 2 × 3 = 6.
            Assert.Contains(". 10.000 | 6.000 | بنادول", screen);
            Assert.Contains(". 12.000 | 6.000 | شراب الكحة", screen);
        }

        // Job 10: the access log of a date, with time, operation and user.
        [Fact]
        public void Access_control_lists_the_log_of_the_date()
        {
            using var phone = shop.LogIn();
            phone.Tap("accessButton");
            phone.Date("datePicker", Day(-3));

            var screen = phone.Tap("بدء");

            Assert.Contains("== " + Us(-3) + " (AccessControlPage) ==", screen);
            // Two log entries fall on day -3, at hours 8 and 15; the day -2 entry is left out.
            Assert.Contains("1. " + Time(8) + " | تسجيل دخول | أحمد", screen);
            Assert.Contains("2. " + Time(15) + " | حذف فاتورة | سالم", screen);
            Assert.DoesNotContain("3. ", screen);
        }

        // Job 11: item movements of a day, every type, every user, with the sum.
        [Fact]
        public void Item_movements_list_the_lines_and_their_sum()
        {
            using var phone = shop.LogIn();

            // Day -3 only, with every type: the two sale lines give 2 × 5 + 3 × 4 = 22.
            var screen = Movements(phone, "PM", -3, null, null, "movAll");

            Assert.Contains("== " + Us(-3) + " (ProductsMovementPage) ==", screen);
            Assert.Contains("| بنادول | علبة | 2 | 5 | مبيعات نقدية", screen);
            Assert.Contains("| شراب الكحة | زجاجة | 3 | 4 | مبيعات بالآجل", screen);
            Assert.Contains("اجمالي القيم:\n22", screen);
        }

        // Job 11: totals per account, grouped by type, with the grand totals.
        [Fact]
        public void Totals_per_account_group_the_customers_under_their_type()
        {
            using var phone = shop.LogIn();

            var screen = Movements(phone, "TMD", -3, null, null, "movAll");

            Assert.Contains("== " + Us(-3) + " (TotalMovementDetailsPage) ==", screen);
            // Rows are grouped by account as value | paid | discount | customer, and numbering
            // runs on across groups. The credit sale paid 0 and shows customer 101's name.
            Assert.Contains("-- مبيعات نقدية | القيمة | المدفوع | الخصم | الزبون --\n1. 10 | 10 | 0 | زبون نقدي", screen);
            Assert.Contains("-- مبيعات بالآجل | القيمة | المدفوع | الخصم | الزبون --\n2. 12 | 0 | 0 | محمد علي", screen);
            // The paid total is 10 because only the cash sale was paid.
            Assert.Contains("اجمالي القيم:\n22\nاجمالي المدفوع:\n10\nاجمالي الخصومات:\n0", screen);
        }

        // Job 11: general totals per date and user, summed on the page.
        [Fact]
        public void General_totals_list_each_date_and_user_with_their_sums()
        {
            using var phone = shop.LogIn();

            // Day -1 holds one cash sale of 5 × 4 = 20, with discount 1 and 19 paid.
            var screen = Movements(phone, "GMT", -1, null, null, "movAll");

            Assert.Contains("(MovementsGeneralTotalPage)", screen);
            Assert.Contains("1. " + Day(-1).ToString("yyyy-MM-dd") + " | أحمد |", screen);
            Assert.Contains("1. مبيعات نقدية | 20 | 19 | 1", screen);
            Assert.Contains("اجمالي القيم:\n20\nاجمالي المدفوع:\n19\nاجمالي الخصومات:\n1", screen);
        }

        // Job 12: a day of every seller's cash box, with the sum.
        [Fact]
        public void Seller_treasuries_list_the_movements_and_their_sum()
        {
            using var phone = shop.LogIn();

            // Day -2's cash box has a return of -5 and an expense of -35, in one block per user,
            // summing to -40.
            var screen = Treasury(phone, -2, null, null);

            Assert.Contains("== " + Us(-2) + " (TreasuryMovementsPage) ==", screen);
            // The rows use zero-padded MM-dd-yyyy, unlike the page title.
            var date = Day(-2).ToString("MM-dd-yyyy");
            Assert.Contains("| سالم | التاريخ | نوع الحركة | نوع السداد | وصف الحركة | القيمة | " + date + " | مردودات نقدية | نقدي | مردود سعاد | -5", screen);
            Assert.Contains("| أحمد | التاريخ | نوع الحركة | نوع السداد | وصف الحركة | القيمة | " + date + " | مصروفات عامة | نقدي | فاتورة كهرباء | -35", screen);
            Assert.Contains("اجمالي القيم:\n-40", screen);
        }

        // Job 13: the balances, a search, and a tapped balance copied.
        [Fact]
        public void Customer_balances_search_and_copy()
        {
            using var phone = shop.LogIn();
            phone.Tap("customerButton");
            phone.Tap("حسابات الزبائن");

            // Waiting for the fourth row makes sure the list has loaded before the asserts run.
            var screen = phone.WaitFor("4. خالص | سعاد مفتاح | 0 |");
            Assert.Contains("1. مدين | محمد علي | 150.5 |", screen);
            Assert.Contains("3. دائن | علي حسن | -40 |", screen);

            // The search matches two names, numbered again as 1 and 2.
            screen = phone.Type("searchBar", "علي");
            Assert.Contains("1. مدين | محمد علي | 150.5 |", screen);
            Assert.Contains("2. دائن | علي حسن | -40 |", screen);
            Assert.DoesNotContain("مصحة الأمل", screen);

            // Tapping a row copies its balance and confirms with a message naming the value.
            screen = phone.Row(2);
            Assert.Contains("clipboard: -40", screen);
            Assert.Contains("تم نسخ القيمة -40 إلى الحافظة", screen);
        }

        // Job 13: the customers that have a note, with the note; the badge counts them.
        [Fact]
        public void Customer_notes_list_name_and_note()
        {
            using var phone = shop.LogIn();
            // Four customers have a note (101, 102, 103 and 105), and the badge shows 4 before the
            // page opens.
            phone.WaitFor("(badge: 4)");
            phone.Tap("customerButton");

            var screen = phone.Tap("ملاحظات الزبائن:");

            Assert.Contains("== PersonsNotesPage ==", screen);
            Assert.Contains("1. محمد علي | الاسم: | الملاحظة: | يسدد نهاية الشهر |", screen);
            Assert.Contains("2. مصحة الأمل | الاسم: | الملاحظة: | يرجى تذكيره بالفاتورة |", screen);
            Assert.Contains("3. علي حسن | الاسم: | الملاحظة: | له رصيد دائن |", screen);
            // Customer 104 has no note and is absent.
            Assert.DoesNotContain("سعاد", screen);
        }

        // Job 13: a message to a customer, by WhatsApp and by SMS, with the app's footer.
        [Fact]
        public void A_message_goes_to_the_customer_by_WhatsApp_and_SMS()
        {
            using var phone = shop.LogIn();
            phone.Tap("customerButton");
            phone.Tap("حسابات الزبائن");
            phone.WaitFor("4. خالص | سعاد مفتاح");
            // Sending from row 1 fills the phone entry with customer 101's stored number,
            // unchanged.
            phone.Tap("ارسال رسالة 1");
            Assert.Contains("[Entry PhoneEntry: 0912345678]", phone.Screen);
            phone.Type("MessageEntry", "يرجى السداد");

            var screen = phone.Tap("WhatsApp");
            // The leading 0 becomes +218, and the text gets a space and a fixed footer line
            // appended.
            Assert.Contains("whatsapp to +218912345678: يرجى السداد \n  هذه الرسالة الية بواسطة منظومة المحاسب 3", screen);

            screen = phone.Tap("رسالة نصية");
            Assert.Contains("sms to +218912345678: يرجى السداد \n  هذه الرسالة الية بواسطة منظومة المحاسب 3", screen);
        }

        // The switch: off sends the one date as both ends, on sends the range.
        [Fact]
        public void The_range_switch_chooses_one_date_or_a_range()
        {
            using var phone = shop.LogIn();
            phone.Tap("profButton");

            // Over -3..-1, day -2's return gives income -5 and profit -(5 − 3) = -2, and day -1
            // adds 20 and 10. Totals are 10 − 2 + 10 = 18 and 22 − 5 + 20 = 37. Neither day -2's
            // expense nor day -1's discount changes these figures.
            var screen = Profits(phone, -3, -1);
            Assert.Contains("1. " + Dashed(-3) + " | 10.000 | 22.000", screen);
            Assert.Contains("2. " + Dashed(-2) + " | -2.000 | -5.000", screen);
            Assert.Contains("3. " + Dashed(-1) + " | 10.000 | 20.000", screen);
            Assert.Contains("18.000 دينار", screen);
            Assert.Contains("37.000 دينار", screen);

            phone.Back();
            // Turning the switch off again sends only the from date, -3.
            phone.Toggle("dateSwitch");
            screen = phone.Tap("بدء");
            Assert.Contains("1. " + Dashed(-3) + " | 10.000 | 22.000", screen);
            Assert.DoesNotContain("2. ", screen);
            phone.Back();
            phone.Back();

            screen = Treasury(phone, -3, -1, null);
            Assert.Contains("== من " + Us(-3) + "الى " + Us(-1) + " (TreasuryMovementsPage) ==", screen);
            // The cash box has four entries in the range: 10 − 5 − 35 + 19 = -11.
            Assert.Contains("4. ", screen);
            Assert.Contains("اجمالي القيم:\n-11", screen);
        }

        // The user picker: "كل المستخدمين" (Person_No 0) means every user, a user only theirs.
        [Fact]
        public void The_user_filter_takes_every_user_or_the_one_picked()
        {
            using var phone = shop.LogIn();

            // For days -3 and -2 and all users, sales 10 + 12, the return 5 and the expense 35
            // make 62. Returns and expenses count as positive values here.
            var screen = Movements(phone, "GMT", -3, -2, null, "movAll");
            Assert.Contains(Day(-3).ToString("yyyy-MM-dd") + " | أحمد", screen);
            Assert.Contains(Day(-2).ToString("yyyy-MM-dd") + " | سالم", screen);
            Assert.Contains("اجمالي القيم:\n62\n", screen);
            phone.Back();

            // User 2 only: the credit sale of 12 plus the return of 5 make 17.
            screen = Movements(phone, "GMT", -3, -2, "سالم", "movAll");
            Assert.DoesNotContain("أحمد", screen);
            Assert.Contains("1. مبيعات بالآجل | 12 | 0 | 0", screen);
            Assert.Contains("1. مردودات نقدية | 5 | 5 | 0", screen);
            Assert.Contains("اجمالي القيم:\n17\n", screen);
            phone.Back();

            // User 2's only cash-box entry in -3..-1 is the -5 return.
            screen = Treasury(phone, -3, -1, "سالم");
            Assert.Contains("1. الخزينة: | سالم |", screen);
            Assert.DoesNotContain("2. ", screen);
            Assert.Contains("اجمالي القيم:\n-5", screen);
        }

        // The type boxes: none is refused; "اختيار الكل" sends ALL; chosen boxes send their codes,
        // and unticking one after "all" sends the others.
        [Fact]
        public void The_movement_types_are_all_or_the_chosen_codes()
        {
            using var phone = shop.LogIn();

            // No boxes are passed, so the report is refused.
            var screen = Movements(phone, "TMD", -4, -1, null);
            Assert.Contains("alert: تنبيه: يرجى اختيار نوع الحركة", screen);
            phone.Answer("ok");

            // The all box also ticks the individual type boxes, as mov26 shows.
            screen = phone.Toggle("movAll");
            Assert.Contains("[CheckBox mov26: on]", screen);
            screen = phone.Tap("TMD");
            Assert.Contains("== من " + Us(-4) + " الى " + Us(-1) + " (TotalMovementDetailsPage) ==", screen);
            Assert.Contains("-- مصروفات عامة |", screen);
            Assert.Contains("-- مردودات نقدية |", screen);
            // All types over -4..-1: 8 + 22 + (5 + 35) + 20 = 90.
            Assert.Contains("اجمالي القيم:\n90\n", screen);
            phone.Back();

            screen = Movements(phone, "TMD", -4, -1, null, "mov1", "mov3");
            // With types 1 and 3, cash sales are grouped per customer: 8 for one customer, and 10
            // + 20 = 30 for the other (paid 10 + 19 = 29, discount 1). Adding the return of 5
            // gives 43.
            Assert.Contains("-- مبيعات نقدية | القيمة | المدفوع | الخصم | الزبون --\n1. 8 | 8 | 0 | خدمة توصيل\n2. 30 | 29 | 1 | زبون نقدي", screen);
            Assert.Contains("-- مردودات نقدية |", screen);
            Assert.DoesNotContain("مبيعات بالآجل", screen);
            Assert.DoesNotContain("مصروفات عامة", screen);
            Assert.Contains("اجمالي القيم:\n43\n", screen);
            phone.Back();

            // Unticking mov11 after all drops the expense: 90 − 35 = 55.
            screen = Movements(phone, "TMD", -4, -1, null, "movAll", "mov11");
            Assert.DoesNotContain("مصروفات عامة", screen);
            Assert.Contains("-- مبيعات بالآجل |", screen);
            Assert.Contains("اجمالي القيم:\n55\n", screen);
        }

        // Money sums: amounts with cents add up exactly in the item movements, the general totals
        // and the treasuries.
        [Fact]
        public void Sums_of_amounts_with_cents_are_exact()
        {
            using var phone = shop.LogIn();

            // Day -5 gives 1250.75 + 980.4 + 310.15 = 2541.30, with the return counted as
            // positive.
            Assert.Contains("اجمالي القيم:\n2541.30", Movements(phone, "PM", -5, null, null, "movAll"));
            phone.Back();
            var screen = Movements(phone, "GMT", -5, null, null, "movAll");
            // The two cash sales add to 1250.75 + 980.4 = 2231.15.
            Assert.Contains("1. مبيعات نقدية | 2231.15 | 2231.15 | 0", screen);
            Assert.Contains("اجمالي القيم:\n2541.30\nاجمالي المدفوع:\n2541.30\nاجمالي الخصومات:\n0", screen);
            phone.Back();
            // The cash box nets the return: 1250.75 + 980.4 − 310.15 = 1921.00.
            Assert.Contains("اجمالي القيم:\n1921.00", Treasury(phone, -5, null, null));
        }

        // WhatsApp numbers: 00218 and a leading 0 become +218, +218 stays, and any other number
        // gets +218 in front; the notes page keeps the rewritten number for its SMS too.
        [Fact]
        public void WhatsApp_numbers_are_rewritten_to_plus_218()
        {
            using var phone = shop.LogIn();
            phone.Tap("customerButton");
            phone.Tap("ملاحظات الزبائن:");

            // The leading 00218 is replaced by +218.
            Assert.Contains("whatsapp to +218925551234: يرجى تذكيره بالفاتورة", phone.Tap("WhatsApp 2"));
            // A bare number gets +218 in front, and the SMS on this page goes to the same
            // rewritten number.
            Assert.Contains("whatsapp to +218945556677: له رصيد دائن", phone.Tap("WhatsApp 3"));
            Assert.Contains("sms to +218945556677: له رصيد دائن", phone.Tap("رسالة نصية 3"));
            // A customer with no number: nothing to send, and no crash.
            var none = phone.Tap("WhatsApp 4");
            Assert.DoesNotContain("crash:", none);
            // The screen still shows the previous message, so no new one was sent.
            Assert.Contains("whatsapp to +218945556677: له رصيد دائن", none);
            phone.Tap("back.png");

            phone.Tap("customerButton");
            phone.Tap("حسابات الزبائن");
            phone.WaitFor("4. خالص | سعاد مفتاح");
            phone.Tap("ارسال رسالة 4");
            phone.Type("MessageEntry", "مرحبا");
            // A number that already starts with +218 is sent as it is.
            Assert.Contains("whatsapp to +218917778899: مرحبا", phone.Tap("WhatsApp"));
            phone.Type("PhoneEntry", "925550000");
            var screen = phone.Tap("WhatsApp");
            Assert.Contains("whatsapp to +218925550000: مرحبا", screen);
            // A typed bare number is prefixed only when sending; the entry keeps what was typed.
            Assert.Contains("[Entry PhoneEntry: 925550000]", screen);
            phone.Type("PhoneEntry", "00218911112222");
            screen = phone.Tap("WhatsApp");
            Assert.Contains("whatsapp to +218911112222: مرحبا", screen);
            // A typed 00218 number, by contrast, is also rewritten in the entry itself.
            Assert.Contains("[Entry PhoneEntry: +218911112222]", screen);
        }

        // The replies without data: each report shows its toast and stays where it was; a server
        // without the start-date route gives an error, not a date.
        [Fact]
        public void Empty_replies_show_their_toast()
        {
            using (var old = shop.LogInAt(shop.Address + "/old"))
            {
                // Against the old routes, opening profits ends in a network alert instead of a
                // crash.
                var error = old.Tap("profButton");
                Assert.Contains("alert: Network error: حدث خطا اثناء الاتصال بالمنظومة", error);
                Assert.DoesNotContain("crash:", error);
            }

            using var phone = shop.LogIn();
            phone.Tap("profButton");
            // Today has no movements, so a toast appears and the date page stays open.
            var screen = Profits(phone, 0);
            Assert.Contains("toast:  لا يوجد بيانات لهذا التاريخ", screen);
            Assert.Contains("(DatesRangePage)", screen);

            // Day -4's only movement is a bare amount of 8, so profit and income are both 8. It
            // has no lines, so its product page finds nothing.
            screen = Profits(phone, -4);
            Assert.Contains("1. " + Dashed(-4) + " | 8.000 | 8.000", screen);
            screen = phone.Row(1);
            Assert.Contains("toast: لا يوجد بيانات\n", screen);
            Assert.Contains("== ProfitIncomePage ==", screen);
            phone.Back();
            phone.Back();

            // Each toast differs from the one before, as the phone keeps the last one shown.
            screen = Treasury(phone, 0, null, null);
            Assert.Contains("toast: لا يوجد بيانات حاليا", screen);
            Assert.Contains("(OperationsPage)", screen);

            phone.Tap("accessButton");
            phone.Date("datePicker", Day(-1));
            // Day -1 has no access log entries.
            screen = phone.Tap("بدء");
            Assert.Contains("toast: لا يوجد بيانات\n", screen);
            Assert.Contains("(AccessControlDatePage)", screen);
            phone.Back();

            // mov7 ticks only a type the seed has no movement of.
            screen = Movements(phone, "PM", -3, null, null, "mov7");
            Assert.Contains("toast: لا يوجد بيانات حاليا", screen);
            Assert.Contains("(OperationsPage)", screen);
        }
    }
}
