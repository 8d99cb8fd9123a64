/*
 * Wraps the HTTP calls a mobile client makes to one remote accounting server, plus a Firebase
 * lookup that refreshes each saved activity's server address. Every request URL starts with the
 * static SERVER_ADDRESS, with each '*' in it replaced by 'eu.ngrok', so that address has to be set
 * before any call is made. Most Task methods read the body as text and turn known server texts
 * into a one-item marker result: 'UPDATE', 'EMPTY', the unlicensed-copy text or the raw body. On a
 * success status they deserialize the JSON instead, and on any exception they return null. The
 * IAsyncEnumerable methods stream a JSON array one item at a time and let exceptions reach the
 * caller.
 */
using Almohaseb3Mobile;
using Almohaseb3Mobile.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RemoteBusinessManager
{
    /// <summary>
    /// Instances carry no per-request state apart from errormsg. The server address is static, so
    /// every instance sends its requests to whichever address was set last, whether by the
    /// one-argument constructor or by a direct assignment.
    /// </summary>
    public class WebApiServices
    {
        /// <summary>
        /// Shared by every instance and every method. Each URL is built by prefixing this value,
        /// after '*' is replaced, to a path such as '/api/person/...'. It starts empty, so requests
        /// only work once a caller has stored a base address here.
        /// </summary>
        public static string SERVER_ADDRESS = "";

        /// <summary>
        /// Holds the text of the last UpdateActivities failure. It is either App.errorMessage when
        /// there is no connection, or the failing activity index followed by a newline and the
        /// exception message.
        /// </summary>
        private string errormsg = "";
        /// <summary>
        /// Looks up each activity's current server address in its Firebase database and stores it
        /// in _IP. It returns true only when every activity in App.activityList was refreshed, and
        /// false for an empty list, no connection or the first failure.
        /// </summary>
        public async Task<bool> UpdateActivities()
        {
            // With an empty list the method returns false at once, without showing the loading
            // dialog and without saving anything.
            if (App.activityList.Count > 0)
            {
                // The dialog is disposed when the using block ends, so it closes on every return
                // path inside, including the early returns for no connection and for a failed
                // activity.
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("جار تحديث الأنشطة...",null,null,true, Acr.UserDialogs.MaskType.Clear))
                {
                    // Waits 100 ms before the connectivity check. The dialog is already open
                    // during this wait.
                    await Task.Delay(100);
                    // The connectivity result comes from App.IsConnected, and its message is taken
                    // from App.errorMessage, so that shared state decides what errormsg reports.
                    bool isconnected = await App.IsConnected();
                    if (!isconnected)
                    {
                        // Nothing is saved on this path, so whatever list was stored before stays
                        // as it was.
                        errormsg = App.errorMessage;
                        return false;
                    }
                    // Activities are updated one at a time in list order, each with its own
                    // Firebase client, so a failure at index i leaves activities 0 to i-1 updated.
                    for (int i = 0; i < App.activityList.Count; i++)
                    {
                        try
                        {
                            string source = App.activityList[i].Url.ToLower();
                            var firebaseClient = new Firebase.Database.FirebaseClient((source.Contains("https://") && source.Contains(".firebaseio.com"))? source : "https://" + source + ".firebaseio.com");
                            // Reads every child under 'Domain' in one request. The ID match is
                            // then done in memory on the client and not in the query.
                            var activities = await firebaseClient.Child("Domain").OnceAsync<ActivityPlace>();
                            // If no Domain entry matches this activity's ID, activity is null and the
                            // next line throws. The catch then reports the activity index and
                            // stops the loop.
                            var activity = activities.Where(a => a.Object.ID == App.activityList[i].ID).FirstOrDefault();

                            // Only _IP changes here. The activity's Url and ID keep their values,
                            // so the next refresh finds the same Firebase database again.
                            App.activityList[i]._IP = activity.Object.Url;
                        }
                        catch (Exception e)
                        {
                            // The index is zero-based, so a failure on the first activity reads as
                            // number 0 in the message.
                            errormsg = " النشاط رقم " + i + "\n" + e.Message;
                            // Saving before the early return keeps the _IP values already
                            // refreshed earlier in this run, even though the method reports
                            // failure.
                            SerializeList(App.activityList);
                            return false;
                        }
                    }
                }
                // Reached only after every activity succeeded. The whole list is then written once
                // through SerializeList.
                SerializeList(App.activityList);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Assigning the static field changes the address for every WebApiServices instance,
        /// including instances created earlier with the parameterless constructor.
        /// </summary>
        public WebApiServices(string ip)
        {
            SERVER_ADDRESS = ip;
        }
        /// <summary>
        /// Leaves SERVER_ADDRESS unchanged. An instance made this way uses whatever address was
        /// last set anywhere.
        /// </summary>
        public WebApiServices()
        {

        }
        /// <summary>
        /// The file name under which SerializeList stores the activity list through IFileService.
        /// </summary>
        const string productPath = "products.txt";
        /// <summary>
        /// Searches products by keyword. Checks run on the whole body in a fixed order: the
        /// unlicensed-copy text, the route-not-found texts mapped to 'UPDATE', 'EMPTY', then
        /// 'Error:'. Only after all of those does a success status lead to JSON, so a body matching
        /// an earlier check never reaches deserialization. Each marker case returns a one-item
        /// collection built with Product(string). A network or JSON failure returns null.
        /// </summary>
        public async Task<ObservableCollection<Product>> GetProductsName(string keyword,int currentIndex)
        {
            PurchasesPage.CtsProductName = new CancellationTokenSource();
            try
            {
                ObservableCollection<Product> products = new ObservableCollection<Product>();

                // keyword is escaped into one path segment, so a "/" or "?" inside it stays part
                // of the keyword.
                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/purchases/GetProductsNames/" + Uri.EscapeDataString(keyword));
                HttpResponseMessage response;

                // The infinite timeout and the missing token mean this request waits until the
                // server answers or the connection fails. The 10-second limit used by most other
                // methods does not apply here.
                response = await new HttpClient { Timeout = Timeout.InfiniteTimeSpan }.GetAsync(uri);

                string content = await response.Content.ReadAsStringAsync();

                // The body is replaced by the bare text, so callers can compare the marker item
                // against that exact string whatever else the server sent with it.
                if (content.Contains("نسخة غير مرخصة"))
                {
                    content = "نسخة غير مرخصة";
                    products.Add(new Product(content));
                    return products;
                }
                else if (content.Contains("No type was found that matches the controller named") || content.Contains("The resource you are looking for has been removed"))
                {
                    content = "UPDATE";
                    products.Add(new Product(content));
                    return products;
                }
                else if (content.Contains("EMPTY"))
                {
                    content = "EMPTY";
                    products.Add(new Product(content));
                    return products;
                }
                else if (content.Contains("Error:"))
                {
                    products.Add(new Product(content));
                    return products;
                }
                else if (response.IsSuccessStatusCode)
                {
                    // GetAsync buffers the whole response by default, so reading the content a
                    // second time gives the same text already held in content.
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    products = JsonConvert.DeserializeObject<ObservableCollection<Product>>(jsonresult);
                    return products;
                }
                else
                {
                    // A non-success status whose body matched none of the markers still returns
                    // one item, holding the raw body.
                    products.Add(new Product(content));
                    return products;
                }
            }
            catch (Exception)
            {
                // Callers have to check for null on its own. A null return means a transport or
                // parsing failure, while a marker item means the server answered.
                return null;
            }
        }
        /// <summary>
        /// Serializes the whole activity collection, _IP values included, to JSON. The text is
        /// handed to the platform IFileService, looked up through DependencyService, under
        /// productPath.
        /// </summary>
        private void SerializeList(ObservableCollection<ActivityPlace> list)
        {
            string converted = JsonConvert.SerializeObject(list);
            Xamarin.Forms.DependencyService.Get<IFileService>().WriteUserFile(converted, productPath);
        }
        /// <summary>
        /// Loads suppliers and, as a side effect, the exchange places shown by OperationsPage. Both
        /// come back from one request.
        /// </summary>
        public async Task<List<Supplier>> GetSuppliers()
        {
            try
            {
                List<Supplier> suppliers = new List<Supplier>(); ;
                HttpClient client = new HttpClient();

                // When the 10-second limit passes, the request is cancelled and the exception
                // falls to the catch, so the method returns null.
                client.Timeout = TimeSpan.FromSeconds(10);
                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/purchases/GetSuppliers");
                HttpResponseMessage response = await client.GetAsync(uri);

                string restr = await response.Content.ReadAsStringAsync();

                if (restr.Contains("نسخة غير مرخصة"))
                {
                    suppliers.Add(new Supplier(restr));
                    return suppliers;
                }
                else if (restr.Contains("No type was found that matches the controller named 'person'") || restr.Contains("The resource you are looking for has been removed") || restr.Contains("No HTTP resource was found that matches the request URI"))
                {
                    restr = "UPDATE";
                    suppliers.Add(new Supplier(restr));
                    return suppliers;
                }
                else if (restr.Contains("EMPTY"))
                {
                    restr = "EMPTY";
                    suppliers.Add(new Supplier(restr));
                    return suppliers;
                }
                else if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    // The success body holds two JSON arrays joined by the literal '[SPLIT]', for
                    // example '[{...}][SPLIT][{...}]'. The part before it is suppliers and the
                    // part after it is places. A body without the separator gives a one-element
                    // array, so split[1] throws and the method returns null.
                    string[] split = jsonresult.Split("[SPLIT]");
                    suppliers = JsonConvert.DeserializeObject<List<Supplier>>(split[0]);
                    // Writes into the shared OperationsPage.Instance before the suppliers are
                    // returned, so the page's Places change even if the caller then ignores the
                    // result.
                    OperationsPage.Instance.Places = JsonConvert.DeserializeObject<List<ExchangePlace>>(split[1]);
                    return suppliers;
                }
                else
                {
                    // A non-success status with an unmatched body becomes one Supplier built from
                    // the raw text.
                    suppliers.Add(new Supplier(restr));
                    return suppliers;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Loads people from the alarm endpoint and uses the same marker order as GetSuppliers:
        /// unlicensed-copy text, 'UPDATE', 'EMPTY', then JSON on success. Markers come back as a
        /// one-item list and failures as null.
        /// </summary>
        public async Task<List<Person>> GetPersonsAlarms()
        {
            try
            {
                List<Person> people = new List<Person>(); ;
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(10);
                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/alarm/GetPersonsAlarms");
                HttpResponseMessage response = await client.GetAsync(uri);

                string restr = await response.Content.ReadAsStringAsync();

                // The unlicensed-copy case keeps the full body in the Person, not just the bare
                // text.
                if (restr.Contains("نسخة غير مرخصة"))
                {
                    people.Add(new Person(restr));
                    return people;
                }
                else if (restr.Contains("No type was found that matches the controller named 'person'") || restr.Contains("The resource you are looking for has been removed") || restr.Contains("No HTTP resource was found that matches the request URI"))
                {
                    restr = "UPDATE";
                    people.Add(new Person(restr));
                    return people;
                }
                else if (restr.Contains("EMPTY"))
                {
                    restr = "EMPTY";
                    people.Add(new Person(restr));
                    return people;
                }
                else if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    // On success the list comes only from the JSON body. If the body is JSON null,
                    // the deserializer returns null here too.
                    people = JsonConvert.DeserializeObject<List<Person>>(jsonresult);
                    return people;
                }
                else
                {
                    people.Add(new Person(restr));
                    return people;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Posts one invoice as UTF-8 JSON and expects one Supplier back. Unlike the GET methods,
        /// the marker checks use Equals, so the body must be exactly 'EMPTY', 'UPDATE' or the
        /// unlicensed-copy text. A body that only contains one of them goes on to the status check.
        /// </summary>
        public async Task<Supplier> InsertPurchaseInvoice(Invoice invoice)
        {
            try
            {
                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/purchases/InsertPurchaseInvoice");

                string strjson = JsonConvert.SerializeObject(invoice);

                var client = new HttpClient();
                // Allows 30 seconds, longer than the 10 used by the GET methods, before the
                // request is cancelled and the catch returns null.
                client.Timeout = TimeSpan.FromSeconds(30);
                // Sends the body with content type application/json and UTF-8 encoding, so Arabic
                // text in the invoice goes through unchanged.
                StringContent content = new StringContent(strjson, Encoding.UTF8, "application/json");
                var response = await client.PostAsync(uri, content);
                string restr = await response.Content.ReadAsStringAsync();
                Supplier supplier;

                if (restr.Equals("EMPTY"))
                {
                    restr = "EMPTY";
                    supplier = new Supplier(restr);
                    return supplier;
                }
                else if (restr.Equals("UPDATE"))
                {
                    restr = "UPDATE";
                    supplier = new Supplier(restr);
                    return supplier;
                }
                else if (restr.Equals("نسخة غير مرخصة"))
                {
                    restr = "نسخة غير مرخصة";
                    supplier = new Supplier(restr);
                    return supplier;
                }
                else if (response.IsSuccessStatusCode)
                {
                    // The success body is read as a single Supplier object, not a list.
                    supplier = JsonConvert.DeserializeObject<Supplier>(restr);
                    return supplier;
                }
                // A non-success status with any other body returns null, the same result as an
                // exception, so the caller cannot tell the two apart.
                return null;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Loads people from the person credentials endpoint. It follows the same branches as
        /// GetPersonsAlarms: markers give a one-item list, success gives the JSON list, and
        /// exceptions give null.
        /// </summary>
        public async Task<List<Person>> GetPersonsCredentials()
        {
            try
            {
                List<Person> people = new List<Person>(); ;
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(10);
                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/person/GetPersonsCredentials");
                HttpResponseMessage response = await client.GetAsync(uri);

                string restr = await response.Content.ReadAsStringAsync();

                // Checked first, so an unlicensed reply wins even when it also holds one of the
                // route-not-found texts.
                if (restr.Contains("نسخة غير مرخصة"))
                {
                    people.Add(new Person(restr));
                    return people;

                }
                else if (restr.Contains("No type was found that matches the controller named 'person'") || restr.Contains("The resource you are looking for has been removed") || restr.Contains("No HTTP resource was found that matches the request URI"))
                {
                    restr = "UPDATE";
                    people.Add(new Person(restr));
                    return people;
                }
                else if (restr.Contains("EMPTY"))
                {
                    restr = "EMPTY";
                    people.Add(new Person(restr));
                    return people;
                }
                else if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    people = JsonConvert.DeserializeObject<List<Person>>(jsonresult);
                    return people;
                }
                else
                {
                    people.Add(new Person(restr));
                    return people;
                }

            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Returns the server's start date as text, or the raw body for an unlicensed, 'EMPTY' or
        /// error reply, or null on an exception. Callers tell a date from a marker by its content.
        /// </summary>
        public async Task<string> GetStartDate()
        {
            try
            {
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(10);
                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/profit/GetStartDate");
                HttpResponseMessage response = await client.GetAsync(uri);

                string restr = await response.Content.ReadAsStringAsync();

                if (restr.Contains("نسخة غير مرخصة"))
                {
                    return restr;

                }
                else if (restr.Contains("EMPTY"))
                {
                    return restr;
                }
                else if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    // The body is expected to be a JSON date value, such as a quoted ISO
                    // timestamp. Anything else throws, and the catch returns null.
                    DateTime dt = JsonConvert.DeserializeObject<DateTime>(jsonresult);
                    // The pattern writes year, month and day joined by hyphens, with no leading
                    // zeros on month or day. The invariant culture keeps the Gregorian calendar
                    // and ASCII digits whatever the device culture is.
                    return dt.ToString("yyyy-M-d", System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    return restr;
                }

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets movements for one person. The segment order is person number, then from-date, then
        /// to-date. The values are inserted as given, with no slash replacement or escaping, so a
        /// date written with '/' adds extra path segments.
        /// </summary>
        public async Task<List<Movement>> GetMovementsAsync(string personNo, string dateFrom, string dateTo)
        {
            try
            {
                List<Movement> movements;
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(10);

                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/person/GetMovementDetails/" + personNo + "/" + dateFrom + "/" + dateTo);
                HttpResponseMessage response = await client.GetAsync(uri);

                string restr = await response.Content.ReadAsStringAsync();

                // Only the unlicensed-copy text is checked here. 'EMPTY' and route-not-found
                // bodies go on to the status check.
                if (restr.Contains("نسخة غير مرخصة"))
                {
                    movements = new List<Movement>();
                    movements.Add(new Movement(restr));
                    return movements;
                }
                else if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    movements = JsonConvert.DeserializeObject<List<Movement>>(jsonresult);
                    return movements;
                }
                else
                {
                    movements = new List<Movement>();
                    movements.Add(new Movement(restr));
                    return movements;
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Gets a supplier's invoices. Every marker case returns an empty list with no marker item,
        /// so callers see an unlicensed, outdated-server or 'EMPTY' reply the same way as a
        /// supplier with no invoices.
        /// </summary>
        public async Task<List<Invoice>> GetSupplierInvoices(string personNo)
        {
            try
            {
                List<Invoice> invoices = new List<Invoice>();
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(10);

                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/purchases/GetSupplierInvoices/" + personNo);
                HttpResponseMessage response = await client.GetAsync(uri);

                string restr = await response.Content.ReadAsStringAsync();

                if (restr.Contains("نسخة غير مرخصة"))
                {
                    return invoices;
                }
                else if (restr.Contains("No type was found that matches the controller named") || restr.Contains("The resource you are looking for has been removed"))
                {
                    // The assignment to restr is not used after this, and the empty list is all
                    // the caller receives.
                    restr = "UPDATE";
                    return invoices;
                }
                else if (restr.Contains("EMPTY"))
                {
                    restr = "EMPTY";
                    return invoices;
                }
                else if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    invoices = JsonConvert.DeserializeObject<List<Invoice>>(jsonresult);
                    return invoices;
                }
                else
                {
                    // A non-success status with an unmatched body returns null, the same as an
                    // exception.
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Gets profit and income rows for a date range. No body markers are checked: success means
        /// JSON, and any other status means one Profit holding the raw body.
        /// </summary>
        public async Task<ObservableCollection<Profit>> GetProfitAndIncome(string dateFrom, string dateTo)
        {
            try
            {
                ObservableCollection<Profit> profits;
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(10);

                // The dates are inserted unchanged, so the caller has to pass them already free of
                // '/' characters.
                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/profit/GetProfitAndIncome/" + dateFrom + "/" + dateTo);
                HttpResponseMessage response = await client.GetAsync(uri);

                string restr = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    profits = JsonConvert.DeserializeObject<ObservableCollection<Profit>>(jsonresult);
                    return profits;
                }
                else
                {
                    profits = new ObservableCollection<Profit>();
                    profits.Add(new Profit(restr));
                    return profits;
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Gets movement rows for one account between two dates, using the usual marker order with
        /// one-item marker results.
        /// </summary>
        public async Task<ObservableCollection<Models.MovementModel>> GetMovementDetails(string dateFrom, string dateTo, string account)
        {
            try
            {
                ObservableCollection<Models.MovementModel> movements = new ObservableCollection<Models.MovementModel>(); ;
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(10);

                // Slashes in the dates become hyphens, so a date in the d/M/yyyy form stays one
                // path segment as d-M-yyyy. The account goes last, after both dates, which is the
                // reverse of the person-first order in GetMovementsAsync.
                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/person/GetMovementDetails/" + dateFrom.Replace("/", "-") + "/" + dateTo.Replace("/", "-") + "/" + account);
                HttpResponseMessage response = await client.GetAsync(uri);

                string restr = await response.Content.ReadAsStringAsync();

                if (restr.Contains("نسخة غير مرخصة"))
                {
                    movements.Add(new Models.MovementModel(restr));
                    return movements;
                }
                else if (restr.Contains("No type was found that matches the controller named") || restr.Contains("The resource you are looking for has been removed"))
                {
                    restr = "UPDATE";
                    movements.Add(new Models.MovementModel(restr));
                    return movements;
                }
                else if (restr.Contains("EMPTY"))
                {
                    restr = "EMPTY";
                    movements.Add(new Models.MovementModel(restr));
                    return movements;
                }
                else if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    movements = JsonConvert.DeserializeObject<ObservableCollection<Models.MovementModel>>(jsonresult);
                    return movements;
                }
                else
                {
                    // An error status with an unmatched body becomes one MovementModel holding the
                    // raw text.
                    movements.Add(new Models.MovementModel(restr));
                    return movements;
                }
            }
            catch(Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Gets movement totals filtered by account and user. The URL segments run from-date,
        /// to-date, account, user, with slashes in the dates turned into hyphens.
        /// </summary>
        public async Task<ObservableCollection<GeneralMovement>> GetGeneralMovementsTotal(string dateFrom, string dateTo, string account, string user)
        {
            try
            {
                ObservableCollection<GeneralMovement> movements = new ObservableCollection<GeneralMovement>(); ;
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(10);

                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/person/GetGeneralMovementsTotal/" + dateFrom.Replace("/", "-") + "/" + dateTo.Replace("/", "-") + "/" + account + "/" + user);
                HttpResponseMessage response = await client.GetAsync(uri);

                string restr = await response.Content.ReadAsStringAsync();

                // Each marker case returns a one-item collection whose GeneralMovement is built
                // from the marker or body text.
                if (restr.Contains("نسخة غير مرخصة"))
                {
                    movements.Add(new GeneralMovement(restr));
                    return movements;
                }
                else if (restr.Contains("No type was found that matches the controller named") || restr.Contains("The resource you are looking for has been removed"))
                {
                    restr = "UPDATE";
                    movements.Add(new GeneralMovement(restr));
                    return movements;
                }
                else if (restr.Contains("EMPTY"))
                {
                    restr = "EMPTY";
                    movements.Add(new GeneralMovement(restr));
                    return movements;
                }
                else if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    movements = JsonConvert.DeserializeObject<ObservableCollection<GeneralMovement>>(jsonresult);
                    return movements;
                }
                else
                {
                    movements.Add(new GeneralMovement(restr));
                    return movements;
                }
            
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Gets total movement rows for an account and user. Every non-data case, including an
        /// error status, returns an empty list, and only an exception returns null.
        /// </summary>
        public async Task<List<TotalMovement>> GetTotalMovementDetails(string dateFrom, string dateTo, string account,string userno)
        {
            try
            {
                List<TotalMovement> movements = new List<TotalMovement>(); ;
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(10);

                // Uses the same segment layout as GetGeneralMovementsTotal, with hyphenated dates,
                // then the account, then the user number.
                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/person/GetTotalMovementDetails/" + dateFrom.Replace("/", "-") + "/" + dateTo.Replace("/", "-") + "/" + account + "/" + userno);
                HttpResponseMessage response = await client.GetAsync(uri);

                string restr = await response.Content.ReadAsStringAsync();

                if (restr.Contains("نسخة غير مرخصة"))
                {
                    return movements;
                }
                else if (restr.Contains("No type was found that matches the controller named") || restr.Contains("The resource you are looking for has been removed"))
                {
                    restr = "UPDATE";
                    return movements;
                }
                else if (restr.Contains("EMPTY"))
                {
                    restr = "EMPTY";
                    return movements;
                }
                else if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    movements = JsonConvert.DeserializeObject<List<TotalMovement>>(jsonresult);
                    return movements;
                }
                else
                {
                    // An error status here gives an empty list and not a marker item, so the
                    // caller sees it as no movements.
                    return movements;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Gets users from the GetUsersTreasuries endpoint. There is no 'EMPTY' check here, so such
        /// a body with a success status goes to the JSON step. If the JSON step fails, the catch
        /// returns null.
        /// </summary>
        public async Task<List<Person>> GetTreasuryUsers()
        {
            try
            {
                List<Person> people = new List<Person>(); 
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(10);

                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/person/GetUsersTreasuries");
                HttpResponseMessage response = await client.GetAsync(uri);

                string restr = await response.Content.ReadAsStringAsync();

                // The route-not-found texts are checked before the unlicensed-copy text here,
                // which is the reverse of most other methods. A body holding both therefore gives
                // 'UPDATE'.
                if (restr.Contains("No type was found that matches the controller named 'person'") || restr.Contains("The resource you are looking for has been removed"))
                {
                    restr = "UPDATE";
                    people.Add(new Person(restr));
                    return people;
                }
                else if(restr.Contains("نسخة غير مرخصة"))
                {
                    people.Add(new Person(restr));
                    return people;
                }
                else if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    people = JsonConvert.DeserializeObject<List<Person>>(jsonresult);
                    return people;
                }
                else
                {
                    people.Add(new Person(restr));
                    return people;
                }

            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Gets report users from the 'GetTreasureyUsers' endpoint, with the same branch order as
        /// GetTreasuryUsers: 'UPDATE' first, then unlicensed, then JSON or the raw body.
        /// </summary>
        public async Task<List<Person>> GetReportUsers()
        {
            try
            {
                List<Person> people = new List<Person>(); 
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(10);

                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/person/GetTreasureyUsers");
                HttpResponseMessage response = await client.GetAsync(uri);

                string restr = await response.Content.ReadAsStringAsync();

                if (restr.Contains("No type was found that matches the controller named 'person'") || restr.Contains("The resource you are looking for has been removed"))
                {
                    restr = "UPDATE";
                    people.Add(new Person(restr));
                    return people;
                }
                else if (restr.Contains("نسخة غير مرخصة"))
                {
                    people.Add(new Person(restr));
                    return people;
                }
                else if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    people = JsonConvert.DeserializeObject<List<Person>>(jsonresult);
                    return people;
                }
                else
                {
                    people.Add(new Person(restr));
                    return people;
                }

            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Tracks products by name. This is the one product search here that passes a cancellation
        /// token, so the page can abort it.
        /// </summary>
        public async Task<ObservableCollection<Product>> GetProductsTrackByName(string name)
        {
            // The page's Cts is replaced on every call. Cancelling it after a newer call has
            // started only stops the newer request, and the cancellation exception ends up in the
            // catch, which returns null.
            ProductNameTrackPage.Cts = new CancellationTokenSource();

            try
            {
                ObservableCollection<Product> products = new ObservableCollection<Product>();
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(10);

                // The name is appended without escaping, so a '/' in it splits the path and a '?'
                // starts a query string.
                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/quantity/GetProductsTrackByName/" + name);
                HttpResponseMessage response = await client.GetAsync(uri.ToString(), ProductNameTrackPage.Cts.Token);

                string restr = await response.Content.ReadAsStringAsync();

                if (restr.Contains("No type was found that matches the controller named") || restr.Contains("The resource you are looking for has been removed"))
                {
                    restr = "UPDATE";
                    products = new ObservableCollection<Product>();
                    products.Add(new Product(restr));
                    return products;
                }
                else if (restr.Contains("نسخة غير مرخصة"))
                {
                    products = new ObservableCollection<Product>();
                    products.Add(new Product(restr));
                    return products;
                }
                else if (restr.Contains("EMPTY"))
                {
                    // Unlike GetProductsName, the 'EMPTY' case keeps the whole body in the Product
                    // and not just the bare word.
                    products = new ObservableCollection<Product>();
                    products.Add(new Product(restr));
                    return products;
                }
                else if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    products = JsonConvert.DeserializeObject<ObservableCollection<Product>>(jsonresult);
                    return products;
                }
                else
                {
                    products = new ObservableCollection<Product>();
                    products.Add(new Product(restr));
                    return products;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the product lines of one purchase invoice for a person, with a 20-second timeout.
        /// Every marker case and every unmatched error status gives an empty collection, and only
        /// an exception gives null.
        /// </summary>
        public async Task<ObservableCollection<Product>> GetInvoiceDetails(string personNo, string purchaseInvoice)
        {
            try
            {
                ObservableCollection<Product> products = new ObservableCollection<Product>();
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(20);

                // The segment order is person number, then invoice number, both inserted without
                // escaping.
                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/purchases/GetInvoiceDetails/" + personNo + "/" + purchaseInvoice);
                HttpResponseMessage response = await client.GetAsync(uri);

                string restr = await response.Content.ReadAsStringAsync();

                if (restr.Contains("نسخة غير مرخصة"))
                {
                    return products;
                }
                else if (restr.Contains("No type was found that matches the controller named") || restr.Contains("The resource you are looking for has been removed"))
                {
                    restr = "UPDATE";
                    return products;
                }
                else if (restr.Contains("EMPTY"))
                {
                    restr = "EMPTY";
                    return products;
                }
                else if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    products = JsonConvert.DeserializeObject<ObservableCollection<Product>>(jsonresult);
                    return products;
                }
                else
                {
                    return products;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Gets product movements for a date range, account list and user. It returns an empty list
        /// for every marker or error case, and null only on an exception.
        /// </summary>
        public async Task<List<ProductMovement>> GetProductsMovement(string from, string to, string accounts, string userNo)
        {
            try
            {
                List<ProductMovement> movements = new List<ProductMovement>(); ;
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(10);

                // Slashes in from and to become hyphens. The accounts string goes in as one raw
                // segment, so any separators inside it are left as the caller built them.
                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/person/GetProductsMovement/" + from.Replace("/", "-") + "/" + to.Replace("/", "-") + "/" + accounts + "/" + userNo);
                HttpResponseMessage response = await client.GetAsync(uri);

                string restr = await response.Content.ReadAsStringAsync();

                if (restr.Contains("نسخة غير مرخصة"))
                {
                    return movements;
                }
                else if (restr.Contains("No type was found that matches the controller named") || restr.Contains("The resource you are looking for has been removed"))
                {
                    restr = "UPDATE";
                    return movements;
                }
                else if (restr.Contains("EMPTY"))
                {
                    restr = "EMPTY";
                    return movements;
                }
                else if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    movements = JsonConvert.DeserializeObject<List<ProductMovement>>(jsonresult);
                    return movements;
                }
                else
                {
                    return movements;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Gets one product's details for an item number and barcode. Markers and error bodies come
        /// back as a single Product built from the text, and an exception gives null.
        /// </summary>
        public async Task<Product> GetProductDetails(string barcode, string itemNo)
        {
            try
            {
                Product product = new Product();
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(10);

                // The URL puts itemNo before barcode, the reverse of the parameter order, so the
                // endpoint receives item number first.
                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/purchases/GetProductDetails/" + itemNo + "/" + barcode);
                HttpResponseMessage response = await client.GetAsync(uri);

                string restr = await response.Content.ReadAsStringAsync();

                if (restr.Contains("No type was found that matches the controller named") || restr.Contains("The resource you are looking for has been removed"))
                {
                    restr = "UPDATE";
                    product = new Product(restr);
                    return product;
                }
                else if (restr.Contains("نسخة غير مرخصة"))
                {
                    product = new Product(restr);
                    return product;
                }
                else if (restr.Contains("EMPTY"))
                {
                    product = new Product(restr);
                    return product;
                }
                else if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    product = JsonConvert.DeserializeObject<Product>(jsonresult);
                    return product;
                }
                else
                {
                    product = new Product(restr);
                    return product;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// This overload takes only a barcode, calls a different endpoint
        /// (quantity/GetProductTrack) and returns a list. Marker replies become a one-item list.
        /// </summary>
        public async Task<List<Product>> GetProductDetails(string barcode)
        {
            try
            {
                List<Product> products = new List<Product>();
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(10);

                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/quantity/GetProductTrack/" + barcode);
                HttpResponseMessage response = await client.GetAsync(uri);

                string restr = await response.Content.ReadAsStringAsync();

                if (restr.Contains("No type was found that matches the controller named") || restr.Contains("The resource you are looking for has been removed"))
                {
                    restr = "UPDATE";
                    products = new List<Product>();
                    products.Add(new Product(restr));
                    return products;
                }
                else if (restr.Contains("نسخة غير مرخصة"))
                {
                    products = new List<Product>();
                    products.Add(new Product(restr));
                    return products;
                }
                else if (restr.Contains("EMPTY"))
                {
                    products = new List<Product>();
                    products.Add(new Product(restr));
                    return products;
                }
                else if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    products = JsonConvert.DeserializeObject<List<Product>>(jsonresult);
                    return products;
                }
                else
                {
                    products = new List<Product>();
                    products.Add(new Product(restr));
                    return products;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Streams people from GetPersons and yields each array element as soon as it is parsed, so
        /// a long list is never held in memory at once. There is no try/catch, so network and JSON
        /// errors surface in the caller's await foreach.
        /// </summary>
        public async IAsyncEnumerable<Person> GetPersons()
        {
            JsonSerializer serializer = new JsonSerializer();
            // No Timeout is set, so the HttpClient default of 100 seconds applies to the request.
            HttpClient httpClient = new HttpClient();
            MediaTypeWithQualityHeaderValue contentType = new MediaTypeWithQualityHeaderValue("application/json");
            httpClient.DefaultRequestHeaders.Accept.Add(contentType);
            
            // The using declarations dispose the stream and readers when enumeration finishes or
            // when the caller stops early, for example by breaking out of await foreach.
            using var stream = await httpClient.GetStreamAsync(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/person/GetPersons/");
            using var sr = new StreamReader(stream);
            using var reader = new JsonTextReader(sr);
            
            while (reader.Read())
            {
                // For '[{a},{b}]' the reader first sees StartArray and skips it. At the first
                // StartObject, Deserialize consumes the whole object, and the next Read lands on
                // the second StartObject. The closing EndArray is skipped, so each object yields
                // exactly once.
                if (reader.TokenType != Newtonsoft.Json.JsonToken.StartArray && reader.TokenType != Newtonsoft.Json.JsonToken.EndArray)
                {
                    Person p = serializer.Deserialize<Person>(reader);
                    yield return p;
                }
            }
        }
        /// <summary>
        /// Streams expired products from GetExpiredProducts7, token by token, in the same way as
        /// GetPersons, with exceptions left to the caller.
        /// </summary>
        public async IAsyncEnumerable<ExpiredProduct> GetExpired7()
        {
            JsonSerializer serializer = new JsonSerializer();
            HttpClient httpClient = new HttpClient();
            MediaTypeWithQualityHeaderValue contentType = new MediaTypeWithQualityHeaderValue("application/json");
            httpClient.DefaultRequestHeaders.Accept.Add(contentType);

            using var stream = await httpClient.GetStreamAsync(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/expiry/GetExpiredProducts7/");
            using var sr = new StreamReader(stream);
            using var reader = new JsonTextReader(sr);

            while (reader.Read())
            {
                if (reader.TokenType != Newtonsoft.Json.JsonToken.StartArray && reader.TokenType != Newtonsoft.Json.JsonToken.EndArray)
                {
                    ExpiredProduct p = serializer.Deserialize<ExpiredProduct>(reader);
                    yield return p;
                }
            }
        }
        /// <summary>
        /// Same streaming pattern as GetExpired7, reading the GetExpiredProducts30 endpoint.
        /// </summary>
        public async IAsyncEnumerable<ExpiredProduct> GetExpired30()
        {
            JsonSerializer serializer = new JsonSerializer();
            HttpClient httpClient = new HttpClient();
            MediaTypeWithQualityHeaderValue contentType = new MediaTypeWithQualityHeaderValue("application/json");
            httpClient.DefaultRequestHeaders.Accept.Add(contentType);

            using var stream = await httpClient.GetStreamAsync(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/expiry/GetExpiredProducts30/");
            using var sr = new StreamReader(stream);
            using var reader = new JsonTextReader(sr);

            while (reader.Read())
            {
                if (reader.TokenType != Newtonsoft.Json.JsonToken.StartArray && reader.TokenType != Newtonsoft.Json.JsonToken.EndArray)
                {
                    ExpiredProduct p = serializer.Deserialize<ExpiredProduct>(reader);
                    yield return p;
                }
            }
        }
        /// <summary>
        /// Same streaming pattern, reading the GetExpiredProducts endpoint, which takes no
        /// day-count suffix.
        /// </summary>
        public async IAsyncEnumerable<ExpiredProduct> GetExpired()
        {
            JsonSerializer serializer = new JsonSerializer();
            HttpClient httpClient = new HttpClient();
            MediaTypeWithQualityHeaderValue contentType = new MediaTypeWithQualityHeaderValue("application/json");
            httpClient.DefaultRequestHeaders.Accept.Add(contentType);

            using var stream = await httpClient.GetStreamAsync(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/expiry/GetExpiredProducts/");
            using var sr = new StreamReader(stream);
            using var reader = new JsonTextReader(sr);

            while (reader.Read())
            {
                if (reader.TokenType != Newtonsoft.Json.JsonToken.StartArray && reader.TokenType != Newtonsoft.Json.JsonToken.EndArray)
                {
                    ExpiredProduct p = serializer.Deserialize<ExpiredProduct>(reader);
                    yield return p;
                }
            }
        }
        /// <summary>
        /// Searches available quantities by name within one result range. It applies the same
        /// marker checks and order as GetProductsName, including the 'Error:' case, and returns
        /// null on any exception.
        /// </summary>
        public async Task<ObservableCollection<Product>> GetAvailableRangeByName(string keyword,int index)
        {
            // Replaces the page's Cts on every call. The request below is not given its token.
            AvailableQuantityPage.Cts = new CancellationTokenSource();
            try
            {
                ObservableCollection<Product> products = new ObservableCollection<Product>();

                // index is appended as the last path segment and chooses which range of results to
                // fetch. keyword goes in as one escaped segment, as in GetProductsName.
                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/quantity/GetAvailableQuantityByName/" + Uri.EscapeDataString(keyword) + "/" + index.ToString());
                HttpResponseMessage response;

                // Has no timeout and no token, so the call waits until the server answers or the
                // connection drops.
                response = await new HttpClient { Timeout = Timeout.InfiniteTimeSpan }.GetAsync(uri);

                string content = await response.Content.ReadAsStringAsync();

                if (content.Contains("نسخة غير مرخصة"))
                {
                    content = "نسخة غير مرخصة";
                    products.Add(new Product(content));
                    return products;
                }
                else if (content.Contains("No type was found that matches the controller named") || content.Contains("The resource you are looking for has been removed"))
                {
                    content = "UPDATE";
                    products.Add(new Product(content));
                    return products;
                }
                else if (content.Contains("EMPTY"))
                {
                    content = "EMPTY";
                    products.Add(new Product(content));
                    return products;
                }
                else if (content.Contains("Error:"))
                {
                    products.Add(new Product(content));
                    return products;
                }
                else if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    products = JsonConvert.DeserializeObject<ObservableCollection<Product>>(jsonresult);
                    return products;
                }
                else
                {
                    products.Add(new Product(content));
                    return products;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Fetches one range of available quantities with no keyword. It uses the same marker order
        /// as GetAvailableRangeByName and also returns null on any exception.
        /// </summary>
        public async Task<ObservableCollection<Product>> GetAvailableQuantityRange(int index)
        {
            // This uses CtsRange, a separate token source from the one the name search sets, so the
            // two searches on the page stay apart.
            AvailableQuantityPage.CtsRange = new CancellationTokenSource();
            try
            {
                ObservableCollection<Product> products = new ObservableCollection<Product>();

                // Only the range index follows the endpoint, so requests differ only by that
                // number, for example '/GetAvailableQuantityRange/2'.
                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/quantity/GetAvailableQuantityRange/"+index.ToString());
                HttpResponseMessage response;

                response = await new HttpClient { Timeout = Timeout.InfiniteTimeSpan }.GetAsync(uri);

                string content = await response.Content.ReadAsStringAsync();

                if (content.Contains("نسخة غير مرخصة"))
                {
                    content = "نسخة غير مرخصة";
                    products.Add(new Product(content));
                    return products;
                }
                else if (content.Contains("No type was found that matches the controller named") || content.Contains("The resource you are looking for has been removed"))
                {
                    content = "UPDATE";
                    products.Add(new Product(content));
                    return products;
                }
                else if (content.Contains("EMPTY"))
                {
                    content = "EMPTY";
                    products.Add(new Product(content));
                    return products;
                }
                else if (content.Contains("Error:"))
                {
                    products.Add(new Product(content));
                    return products;
                }
                else if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    products = JsonConvert.DeserializeObject<ObservableCollection<Product>>(jsonresult);
                    return products;
                }
                else
                {
                    products.Add(new Product(content));
                    return products;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Streams every available-quantity product from one endpoint as a sequence of Product
        /// values, using the same token loop as GetPersons, with exceptions passed to the caller.
        /// </summary>
        public async IAsyncEnumerable<Product> GetAvailableQuantity()
        {
            JsonSerializer serializer = new JsonSerializer();
            HttpClient httpClient = new HttpClient();
            MediaTypeWithQualityHeaderValue contentType = new MediaTypeWithQualityHeaderValue("application/json");
            httpClient.DefaultRequestHeaders.Accept.Add(contentType);

            string uri = SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/quantity/GetAvailableQuantity/";

            using var stream = await httpClient.GetStreamAsync(uri);
            using var sr = new StreamReader(stream);
            using var reader = new JsonTextReader(sr);

            while (reader.Read())
            {
                if (reader.TokenType != Newtonsoft.Json.JsonToken.StartArray && reader.TokenType != Newtonsoft.Json.JsonToken.EndArray)
                {
                    Product p = serializer.Deserialize<Product>(reader);
                    yield return p;
                }
            }
        }
        /// <summary>
        /// Gets per-product profit for a date range and returns JSON on success or one Product
        /// holding the raw body. A dateTo that cannot be parsed throws before any request, and the
        /// catch returns null.
        /// </summary>
        public async Task<List<Product>> GetProductProfit(string dateFrom, string dateTo)
        {
            try
            {
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(10);
                List<Product> products;

                // Parsing and the short date text both follow the device's current culture. The
                // shifted end date is therefore written in that culture's pattern, with '/' turned
                // into '-'.
                DateTime dt = DateTime.Parse(dateTo);
                // The end date sent is one day after dateTo, so day 10 becomes day 11 and a
                // month's last day rolls over to the next month's first.
                dt = dt.AddDays(1);
                string time = dt.ToShortDateString();
                time = time.Replace("/", "-");
                // dateFrom is inserted exactly as passed, so it has to be free of '/' already.
                // Only the computed end date gets the hyphen replacement.
                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/profit/GetProductProfit/" + dateFrom + "/" + time);
                HttpResponseMessage response = await client.GetAsync(uri);

                string restr = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    products = JsonConvert.DeserializeObject<List<Product>>(jsonresult);
                    return products;
                }
                else
                {
                    products = new List<Product>();
                    products.Add(new Product(restr));
                    return products;
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Returns the raw body of the TestService2 endpoint whatever the status code, and null
        /// only when the request itself fails or times out.
        /// </summary>
        public async Task<string> TestService()
        {
            try
            {
                string restr;
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(10);

                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/test/TestService2");
                HttpResponseMessage response = await client.GetAsync(uri);

                restr = await response.Content.ReadAsStringAsync();
                return restr;
            }
            catch(Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Returns the raw body of TestTrackService, except that any of the three route-not-found
        /// texts is turned into 'UPDATE'. An exception gives null.
        /// </summary>
        public async Task<string> TestTrackService()
        {
            try
            {
                string restr;
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(10);

                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/test/TestTrackService");
                HttpResponseMessage response = await client.GetAsync(uri);

                restr = await response.Content.ReadAsStringAsync();

                if(restr.Contains("No type was found that matches the controller named 'person'") || restr.Contains("The resource you are looking for has been removed") || restr.Contains("No HTTP resource was found that matches the request URI"))
                {
                    restr = "UPDATE";
                }
                return restr;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Gets a plain list of strings from GetDischargedProducts. Apart from the unlicensed-copy
        /// check, the result depends only on the status code.
        /// </summary>
        public async Task<List<string>> GetDischargedProducts()
        {
            try
            {
                List<string> products;
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(10);

                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/quantity/GetDischargedProducts");
                HttpResponseMessage response = await client.GetAsync(uri);

                string restr = await response.Content.ReadAsStringAsync();

                // On the unlicensed reply or an error status, the list holds just the raw body
                // text, not item names.
                if (restr.Contains("نسخة غير مرخصة"))
                {
                    products = new List<string>();
                    products.Add(restr);
                    return products;
                }
                else if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    // The success body has to be a JSON array of strings. An array of objects
                    // makes deserialization throw, and the catch returns null.
                    products = JsonConvert.DeserializeObject<List<string>>(jsonresult);
                    return products;
                }
                else
                {
                    products = new List<string>();
                    products.Add(restr);
                    return products;
                }
            }
            catch(Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Gets products at their order limit from GetLimitedProducts. The unlicensed-copy text or
        /// an error status gives one Product holding the body.
        /// </summary>
        public async Task<List<Product>> GetOrderLimit()
        {
            try
            {
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(10);
                List<Product> products;

                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/quantity/GetLimitedProducts");
                HttpResponseMessage response = await client.GetAsync(uri);

                string restr = await response.Content.ReadAsStringAsync();

                if (restr.Contains("نسخة غير مرخصة"))
                {
                    products = new List<Product>();
                    products.Add(new Product(restr));
                    return products;
                }
                else if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    products = JsonConvert.DeserializeObject<List<Product>>(jsonresult);
                    return products;
                }
                else
                {
                    products = new List<Product>();
                    products.Add(new Product(restr));
                    return products;
                }
            }
            catch(Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Gets access-control records. dateFrom is sent as given, while dateTo is pushed one day
        /// later and written in the device's short date pattern with '/' turned into '-'.
        /// </summary>
        public async Task<List<AccessControl>> GetAccessControl(string dateFrom,DateTime dateTo)
        {
            try
            {
                List<AccessControl> records;
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(10);
                // Adding a day makes the end bound the day after the chosen date, so day 10 goes
                // out as day 11.
                dateTo = dateTo.AddDays(1);
                string time = dateTo.ToShortDateString();
                time = time.Replace("/", "-");
                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/access/GetAccessControl/" + dateFrom + "/" + time);
                HttpResponseMessage response = await client.GetAsync(uri);

                string restr = await response.Content.ReadAsStringAsync();

                // The unlicensed-copy check comes before the status check, so such a body gives
                // one AccessControl even with a success status.
                if (restr.Contains("نسخة غير مرخصة"))
                {
                    records = new List<AccessControl>();
                    records.Add(new AccessControl(restr));
                    return records;
                }
                else if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    records = JsonConvert.DeserializeObject<List<AccessControl>>(jsonresult);
                    return records;
                }
                else
                {
                    records = new List<AccessControl>();
                    records.Add(new AccessControl(restr));
                    return records;
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Gets treasury movements for a date range and person. Every marker or error case gives an
        /// empty list, and only an exception gives null.
        /// </summary>
        public async Task<List<TreasuryMovement>> GetTreasuriesMovements(string from, string to, string personNo)
        {
            try
            {
                List<TreasuryMovement> movements = new List<TreasuryMovement>();
                HttpClient client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(10);

                // The segment order is from-date, to-date, then person number, with slashes in
                // both dates turned into hyphens so each date stays one path segment.
                Uri uri = new Uri(SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/person/GetTreasuryMovements/" + from.Replace("/", "-") + "/" + to.Replace("/", "-") + "/" + personNo);
                HttpResponseMessage response = await client.GetAsync(uri);

                string restr = await response.Content.ReadAsStringAsync();

                if (restr.Contains("نسخة غير مرخصة"))
                {
                    return movements;
                }
                else if (restr.Contains("No type was found that matches the controller named") || restr.Contains("The resource you are looking for has been removed"))
                {
                    restr = "UPDATE";
                    return movements;
                }
                else if (restr.Contains("EMPTY"))
                {
                    restr = "EMPTY";
                    return movements;
                }
                else if (response.IsSuccessStatusCode)
                {
                    string jsonresult = await response.Content.ReadAsStringAsync();
                    movements = JsonConvert.DeserializeObject<List<TreasuryMovement>>(jsonresult);
                    return movements;
                }
                else
                {
                    // A non-success status with an unmatched body is not reported to the caller,
                    // who gets the same empty list as for no movements.
                    return movements;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
