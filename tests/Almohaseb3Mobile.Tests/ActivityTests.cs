/*
 * Tests run the app on a simulated Handset against an ActivityShop whose seeded records supply the
 * activity addresses, users and customers. Each test launches a phone with a starting activity
 * list, taps, types and answers dialogs, then checks two things: the rendered screen text, and the
 * files in phone.Storage. The activity list is stored in products.txt, and a saved login is stored
 * in a file named after the activity.
 */
using System.Text.RegularExpressions;
using Phone;
using Xunit;

namespace Almohaseb3Mobile.Tests
{
    // Jobs 2-7: add, edit and delete an activity; log in; saved login; log out.
    public class ActivityShop : ShopFixture
    {
        /// <summary>
        /// Domain records map ID 1 and ID 2 to the addresses the tests read back as shop.Address
        /// and shop.Address2. The four users differ in level and in Showing_Income, which decides
        /// which tiles the login tests expect disabled. Four users is also why the picker reports
        /// "4 items".
        /// </summary>
        public ActivityShop() : base("""
            {
              "domain": { "-A1": { "ID": 1, "Url": "{A1}" }, "-A2": { "ID": 2, "Url": "{A2}" } },
              "users": [
                { "no": "1", "name": "أحمد", "password": "1234", "level": "0", "permissions": { "Showing_Income": true } },
                { "no": "2", "name": "سالم", "password": "1111", "level": "1", "permissions": { "Showing_Income": true } },
                { "no": "3", "name": "مريم", "password": "2222", "level": "2", "permissions": { "Showing_Income": true } },
                { "no": "4", "name": "خالد", "password": "3333", "level": "0", "permissions": { "Showing_Income": false } }
              ],
              "customers": [
                { "no": "101", "name": "محمد", "note": "يسدد نهاية الشهر" },
                { "no": "102", "name": "فاطمة", "note": "" },
                { "no": "103", "name": "علي", "note": "له رصيد" }
              ]
            }
            """)
        {
        }
    }

    /// <summary>
    /// IClassFixture makes xUnit share one ActivityShop across these tests. Each test still starts
    /// its own phone through shop.Launch with its own activity list.
    /// </summary>
    public class ActivityTests : IClassFixture<ActivityShop>
    {
        readonly ActivityShop shop;

        public ActivityTests(ActivityShop shop)
        {
            this.shop = shop;
        }

        /// <summary>
        /// Tests compare products.txt as whole text, so this must match the app's JSON exactly: key
        /// order _Name, _IP, Url, ID, no spaces, and Url always "shop". For example, Saved("فرع",
        /// 2, "a") gives {"_Name":"فرع","_IP":"a","Url":"shop","ID":2}.
        /// </summary>
        static string Saved(string name, int id, string ip) =>
            "{\"_Name\":\"" + name + "\",\"_IP\":\"" + ip + "\",\"Url\":\"shop\",\"ID\":" + id + "}";

        /// <summary>
        /// Callers Trim the result before comparing, so trailing whitespace in the file does not
        /// matter.
        /// </summary>
        static string Products(Handset phone) => File.ReadAllText(Path.Combine(phone.Storage, "products.txt"));

        // The names of the tiles (and other buttons) that the screen marks disabled.
        static string[] Disabled(string screen) =>
            Regex.Matches(screen, @"\[(?:Image)?Button (.+) \(disabled\)\]").Select(m => m.Groups[1].Value).ToArray();

        // Taps the card in row `row`, picks the user, types the password and taps دخول.
        static string LogIn(Handset phone, string user, string password, bool stay, int row = 1)
        {
            phone.Row(row);
            // The login page is waited for before Pick, so userPicker exists on the screen when it
            // is used.
            phone.WaitFor("(LoginPage)");
            phone.Pick("userPicker", user);
            phone.Type("passLabel", password);
            if (stay)
            {
                // Toggling only when stay is set decides whether a login file named after the
                // activity gets written.
                phone.Toggle("switchLogin");
            }
            // The result is the screen after the tap: OperationsPage on success, or LoginPage with
            // a toast on a wrong password.
            return phone.Tap("دخول");
        }

        [Fact]
        public void Add_looks_up_the_address_by_ID_and_saves_the_card()
        {
            using var phone = shop.Launch();

            // The form takes only name, ID and source. The address comes from the Domain record
            // for the ID, so ID 2 must show and save shop.Address2.
            phone.Tap("add32");
            phone.Type("name", "فرع");
            phone.Type("ID", "2");
            phone.Type("source", "shop");
            var screen = phone.Tap("إضافة");

            Assert.Contains("(MainPage)", screen);
            Assert.Contains("toast: تمت اضافة نشاط جديد.", screen);
            Assert.Contains("1. فرع | عنوان النشاط | " + shop.Address2 + " |", screen);
            Assert.Equal("[" + Saved("فرع", 2, shop.Address2) + "]", Products(phone).Trim());
        }

        [Fact]
        public void Edit_changes_the_card_and_the_saved_list()
        {
            // Both cards start with ID 1. Changing card 2 to ID 2 must move only that card to
            // shop.Address2, and card 1 must stay unchanged. Button names carry the 1-based row,
            // as in "تعديل 2".
            using var phone = shop.Launch("[" + Saved("متجر", 1, shop.Address) + "," + Saved("فرع", 1, shop.Address) + "]");

            var form = phone.Tap("تعديل 2");
            Assert.Contains("[Entry name: فرع]", form);
            Assert.Contains("[Entry ID: 1]", form);
            Assert.Contains("[Entry source: shop]", form);
            phone.Type("name", "فرع الشاطئ");
            phone.Type("ID", "2");
            var screen = phone.Tap("حفظ");

            Assert.Contains("toast: تم تعديل النشاط.", screen);
            Assert.Contains("1. متجر | عنوان النشاط | " + shop.Address + " |", screen);
            Assert.Contains("2. فرع الشاطئ | عنوان النشاط | " + shop.Address2 + " |", screen);
            Assert.Equal("[" + Saved("متجر", 1, shop.Address) + "," + Saved("فرع الشاطئ", 2, shop.Address2) + "]", Products(phone).Trim());
        }

        [Fact]
        public void Delete_removes_the_card_and_its_saved_login()
        {
            using var phone = shop.Launch("[" + Saved("متجر", 1, shop.Address) + "," + Saved("فرع", 2, shop.Address2) + "]");
            // Logging in with stay set writes the login file "متجر", and Back returns to the list,
            // so the delete below can be checked for removing that file.
            LogIn(phone, "أحمد", "1234", true);
            phone.Back();
            Assert.True(File.Exists(Path.Combine(phone.Storage, "متجر")));

            phone.Tap("حذف 1");
            // Cancelling the first delete must leave both the screen and products.txt unchanged.
            // Only the second, confirmed delete removes the card.
            Assert.Contains("(MainPage)", phone.Answer("إلغاء"));
            Assert.Contains("متجر", Products(phone));
            phone.Tap("حذف 1");
            var screen = phone.Answer("حذف");

            Assert.DoesNotContain("متجر", screen);
            Assert.Contains("1. فرع | عنوان النشاط | " + shop.Address2 + " |", screen);
            Assert.Equal("[" + Saved("فرع", 2, shop.Address2) + "]", Products(phone).Trim());
            Assert.False(File.Exists(Path.Combine(phone.Storage, "متجر")));
        }

        [Fact]
        public void Log_in_opens_the_operations_with_the_badge_and_saves_the_login()
        {
            using var phone = shop.Launch("[" + Saved("متجر", 1, shop.Address) + "]");

            // Row(1) on an activity with no saved login opens LoginPage, with the first seeded
            // user preselected in the picker.
            Assert.Contains("[Picker userPicker: أحمد / 4 items]", phone.Row(1));
            phone.Type("passLabel", "1234");
            phone.Toggle("switchLogin");
            var screen = phone.Tap("دخول");

            Assert.Contains("== متجر (OperationsPage) ==", screen);
            // Level 0 with Showing_Income gives no disabled tile.
            Assert.Empty(Disabled(screen));
            // The badge count appears after the page, so the test waits for it rather than reading
            // the screen returned by the tap.
            Assert.Contains("(badge: 2)", phone.WaitFor("(badge: 2)"));
            var login = File.ReadAllText(Path.Combine(phone.Storage, "متجر"));
            Assert.Contains("\"Person_No\":\"1\"", login);
            Assert.Contains("\"Level\":\"0\"", login);
            Assert.Contains("\"Name\":\"أحمد\"", login);
        }

        [Fact]
        public void A_saved_login_opens_the_operations_without_asking_after_a_restart()
        {
            string storage;
            // Disposing the first phone and starting a new one on the same storage stands for an
            // app restart. Only the files in storage carry the login across.
            using (var first = shop.Launch("[" + Saved("متجر", 1, shop.Address) + "]"))
            {
                LogIn(first, "سالم", "1111", true);
                storage = first.Storage;
            }
            using var phone = Handset.Start(storage);

            phone.WaitFor("(MainPage)");
            var screen = phone.Row(1);

            Assert.Contains("== متجر (OperationsPage) ==", screen);
            // Level 1 disables the same tiles here as at a fresh login, so the saved Level is
            // applied.
            Assert.Equal(new[] { "profIButton", "أرباح / إيرادات" }, Disabled(screen));
        }

        [Fact]
        public void Log_out_deletes_the_saved_login_and_returns_to_the_activities()
        {
            using var phone = shop.Launch("[" + Saved("متجر", 1, shop.Address) + "]");
            LogIn(phone, "أحمد", "1234", true);

            // Logging out asks first. Cancelling must keep OperationsPage and the login file.
            Assert.Contains("(OperationsPage)", phone.Tap("تسجيل الخروج"));
            Assert.Contains("(OperationsPage)", phone.Answer("إلغاء"));
            Assert.True(File.Exists(Path.Combine(phone.Storage, "متجر")));
            phone.Tap("تسجيل الخروج");
            var screen = phone.Answer("خروج");

            Assert.Contains("(MainPage)", screen);
            Assert.False(File.Exists(Path.Combine(phone.Storage, "متجر")));
            Assert.Contains("(LoginPage)", phone.Row(1));
        }

        [Fact]
        public void Add_refuses_an_empty_field_and_a_duplicate_name()
        {
            using var phone = shop.Launch("[" + Saved("متجر", 1, shop.Address) + "]");

            phone.Tap("add32");
            phone.Type("name", "فرع");
            phone.Type("ID", "2");
            // A field holding only a space counts as empty, so the add is refused with a toast and
            // the form stays open.
            phone.Type("source", " ");
            var screen = phone.Tap("إضافة");
            Assert.Contains("(AddActivityPage)", screen);
            Assert.Contains("toast: يرجى ملئ جميع الحقول", screen);

            // ID still holds 2 from the first attempt. Only the name clashes with the saved
            // "متجر", which raises an alert, and products.txt stays as it started.
            phone.Type("name", "متجر");
            phone.Type("source", "shop");
            screen = phone.Tap("إضافة");
            Assert.Contains("alert: تنبيه: يوجد بالفعل نشاط بهذا الاسم", screen);
            phone.Answer("ok");
            Assert.Equal("[" + Saved("متجر", 1, shop.Address) + "]", Products(phone).Trim());
        }

        [Fact]
        public void Wrong_password_shows_a_toast_and_levels_and_permissions_disable_their_tiles()
        {
            using var phone = shop.Launch("[" + Saved("متجر", 1, shop.Address) + "]");

            // A wrong password keeps LoginPage. The right one logs in without reloading the page.
            var screen = LogIn(phone, "سالم", "1234", false);
            Assert.Contains("(LoginPage)", screen);
            Assert.Contains("toast: كلمة المرور غير صحيحة", screen);
            phone.Type("passLabel", "1111");
            screen = phone.Tap("دخول");
            // Each disabled tile appears as a pair: the ImageButton name, then the Button label.
            // Level 1 disables profit.
            Assert.Equal(new[] { "profIButton", "أرباح / إيرادات" }, Disabled(screen));

            phone.Back();
            screen = LogIn(phone, "مريم", "2222", false);
            // Level 2 also disables customers, access control and movement reports.
            Assert.Equal(new[] { "profIButton", "أرباح / إيرادات", "customerIButton", "حسابات الزبائن", "accessIButton", "مراقبة الدخول", "accountIButton", "تقارير الحركة" }, Disabled(screen));

            phone.Back();
            screen = LogIn(phone, "خالد", "3333", false);
            // Level 0 without Showing_Income disables movement reports and treasuries instead of
            // profit. Because stay was never set, no login file exists.
            Assert.Equal(new[] { "accountIButton", "تقارير الحركة", "treasuryIButton", "ادارة خزائن البائعين" }, Disabled(screen));
            Assert.False(File.Exists(Path.Combine(phone.Storage, "متجر")));
        }

        [Fact]
        public void A_gone_tunnel_refreshes_the_address_from_Firebase()
        {
            // The start's refresh stops at the first activity, whose ID has no Domain record, so
            // the second keeps its address through a tunnel that is gone.
            string tunnel = shop.Address + "/tunnel/xyz";
            // ID 9 has no Domain record, so "مغلق" keeps shop.Address. "متجر" keeps the tunnel
            // address, which the next line confirms.
            using var phone = shop.Launch("[" + Saved("مغلق", 9, shop.Address) + "," + Saved("متجر", 1, tunnel) + "]");
            Assert.Contains("2. متجر | عنوان النشاط | " + tunnel + " |", phone.WaitFor("(MainPage)"));
            phone.Tap("حذف 1");
            phone.Answer("حذف");

            // Opening the card behind the tunnel asks for a refresh instead of showing the login
            // page.
            Assert.Contains("alert: تنبيه: يجب تحديث البيانات قبل الاستمرار [تحديث] [الغاء]", phone.Row(1));
            phone.Answer("تحديث");
            var screen = phone.WaitFor("toast: تم تحديث البيانات");

            // The refresh replaces the tunnel address with the Domain address for ID 1, both on
            // screen and in products.txt, and the login page then opens normally.
            Assert.Contains("1. متجر | عنوان النشاط | " + shop.Address + " |", screen);
            Assert.Equal("[" + Saved("متجر", 1, shop.Address) + "]", Products(phone).Trim());
            Assert.Contains("[Picker userPicker: أحمد / 4 items]", phone.Row(1));
        }
    }
}
