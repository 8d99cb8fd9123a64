/*
 * Checks the app's start against a stub server with two Domain records and one user: saved
 * activities show the addresses of the records with the same ID, and MainPage's plus opens
 * AddActivityPage.
 */
using Xunit;

namespace Almohaseb3Mobile.Tests
{
    // Job 1 (Start) and the phone's first steps.
    public class StartShop : ShopFixture
    {
        /// <summary>
        /// Both tests share this one fixture and so one server; {A1} and {A2} become its two
        /// addresses.
        /// </summary>
        public StartShop() : base("""
            {
              "domain": { "-T1": { "ID": 1, "Url": "{A1}" }, "-T2": { "ID": 2, "Url": "{A2}" } },
              "users": [ { "no": "1", "name": "أحمد", "password": "1234", "level": "0" } ]
            }
            """)
        {
        }
    }

    public class StartTests : IClassFixture<StartShop>
    {
        readonly StartShop shop;

        public StartTests(StartShop shop)
        {
            this.shop = shop;
        }

        [Fact]
        public void Start_shows_the_saved_activities_with_addresses_refreshed_from_Firebase()
        {
            // Neither stale address matches a Domain record, so seeing the fixture's addresses on
            // screen shows they were refreshed.
            using var phone = shop.Launch("""
                [{"_Name":"متجر","_IP":"http://stale-1","Url":"shop","ID":1},
                 {"_Name":"فرع","_IP":"http://stale-2","Url":"https://shop.firebaseio.com","ID":2}]
                """);

            Assert.Contains("== WelcomePage ==", phone.FirstFrame);
            var screen = phone.WaitFor("(MainPage)");
            Assert.Contains("1. متجر | عنوان النشاط | " + shop.Address + " |", screen);
            Assert.Contains("2. فرع | عنوان النشاط | " + shop.Address2 + " |", screen);
            Assert.DoesNotContain("stale", screen);
            // The refreshed addresses are also written back to products.txt.
            Assert.Contains(shop.Address2, File.ReadAllText(Path.Combine(phone.Storage, "products.txt")));
        }

        [Fact]
        public void Plus_opens_AddActivityPage_and_back_returns()
        {
            using var phone = shop.Launch();

            Assert.Contains("(AddActivityPage)", phone.Tap("add32"));
            Assert.Contains("(MainPage)", phone.Back());
        }
    }
}
