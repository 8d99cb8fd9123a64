// Stand-in for the shop's accounting server (the Almohaseb3 web API that the app reaches through an
// ngrok tunnel) and for the Firebase 'Domain' list that gives each activity's server address.
// Every reply is computed from the JSON data file (read by Data.cs) and the request, as
// shared/api-contract.md describes; a posted purchase invoice is recorded in memory.
// Start: dotnet run --project stubs/Server -- DATAFILE --urls http://127.0.0.1:PORT
// (or dotnet Server.dll DATAFILE --urls ...). Without DATAFILE the sample shop.json is used.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

bool hasFile = args.Length > 0 && !args[0].StartsWith("-");
var shop = Shop.Load(hasFile ? args[0] : Path.Combine(AppContext.BaseDirectory, "shop.json"));

var builder = WebApplication.CreateBuilder(hasFile ? args[1..] : args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

var jsonOptions = new JsonSerializerOptions
{
    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
};
string Json(object o) => JsonSerializer.Serialize(o, jsonOptions);

// Every handler runs under one lock, because a posted invoice changes the data. A string reply is
// sent as bare text (markers, OK, the [SPLIT] reply); anything else as JSON.
IResult Reply(Func<object> handler)
{
    object r;
    lock (shop) r = handler();
    return r switch
    {
        IResult result => result,
        string text => Results.Text(text, "text/plain; charset=utf-8"),
        _ => Results.Text(Json(r), "application/json; charset=utf-8")
    };
}
IResult Bad(string what) => Results.Text("Error: " + what, "text/plain; charset=utf-8", statusCode: 400);

static string N(decimal d) => d.ToString("0.####", CultureInfo.InvariantCulture);
static string Iso(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
static string Ymd(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
// ASP.NET already decodes path segments; a segment still percent-encoded is decoded once more.
static string Dec(string s) => (s.Contains('%') ? Uri.UnescapeDataString(s) : s).Trim();
static DateTime? Day(string s) => Shop.ParseDate(s)?.Date;
static bool Has(string text, string keyword) => text.Contains(Dec(keyword), StringComparison.OrdinalIgnoreCase);
// The accounts segment: ALL, or a JSON array of type codes such as [1,3,7]. null means all types.
static HashSet<int>? Types(string s)
{
    s = Dec(s);
    if (s.Equals("ALL", StringComparison.OrdinalIgnoreCase)) return null;
    return Regex.Matches(s, @"\d+").Select(m => int.Parse(m.Value)).ToHashSet();
}
static int Sign(Move m) => m.Type is 1 or 2 ? 1 : m.Type is 3 or 4 ? -1 : 0;   // sales less returns

decimal LineCost(MLine l) => l.Qty * (l.Cost ?? shop.FindItem(l.Item)?.Cost ?? 0);
string ItemName(string r) => shop.FindItem(r)?.Name ?? r;
decimal MovedQty(Item it, params int[] types) =>
    shop.Movements.Where(m => types.Contains(m.Type)).SelectMany(m => m.Lines).Where(l => shop.FindItem(l.Item) == it).Sum(l => l.Qty);

// Movements with from <= date <= to (both days included), of the chosen types and user ("0" = all).
List<Move>? Filter(string from, string to, string accounts, string user)
{
    if (Day(from) is not DateTime f || Day(to) is not DateTime t) return null;
    var types = Types(accounts);
    user = Dec(user);
    return shop.Movements.Where(m => m.Date.Date >= f && m.Date.Date <= t && (types == null || types.Contains(m.Type)) && shop.UserIs(m.User, user))
        .OrderBy(m => m.Date).ToList();
}

// ---------------- Firebase and test routes
app.MapGet("/Domain/.json", () => Reply(() => shop.Domain));
// When the data file has no domain section, both routes answer an empty object {}, whereas
// Firebase answers null for a path that holds no data.
app.MapGet("/Domain.json", () => Reply(() => shop.Domain));
foreach (var path in new[] { "/api/test/TestService2", "/api/test/TestTrackService", "/RemoteBusiness/api/test/TestService" })
    app.MapGet(path, () => Results.Text("OK", "text/plain; charset=utf-8"));
// A gone ngrok tunnel: every request under /tunnel/NAME answers ngrok's 404 body.
app.Map("/tunnel/{name}/{**rest}", (string name) => Results.Text("Tunnel " + name + " not found", "text/plain; charset=utf-8", statusCode: 404));

// ---------------- Profit
app.MapGet("/api/profit/GetStartDate", () => Reply(() =>
    shop.Movements.Count == 0 ? "EMPTY" : JsonValue.Create(Iso(shop.Movements.Min(m => m.Date).Date))));

app.MapGet("/api/profit/GetProfitAndIncome/{from}/{to}", (string from, string to) => Reply(() =>
{
    if (Day(from) is not DateTime f || Day(to) is not DateTime t) return Bad("date");
    return shop.Movements.Where(m => Sign(m) != 0 && m.Date.Date >= f && m.Date.Date <= t)
        .GroupBy(m => m.Date.Date).OrderBy(g => g.Key)
        .Select(g =>
        {
            decimal income = g.Sum(m => Sign(m) * m.Value), cost = g.Sum(m => Sign(m) * m.Lines.Sum(LineCost));
            return new { Trading_Date = Iso(g.Key), Trading_Income = N(income), Trading_Profit = N(income - cost) };
        }).ToList();
}));

// The range is [from, to): the app sends the day after the chosen one as "to".
app.MapGet("/api/profit/GetProductProfit/{from}/{to}", (string from, string to) => Reply(() =>
{
    if (Day(from) is not DateTime f || Day(to) is not DateTime t) return Bad("date");
    if (t <= f) t = f.AddDays(1);
    return shop.Movements.Where(m => Sign(m) != 0 && m.Date >= f && m.Date < t)
        .SelectMany(m => m.Lines.Select(l => (m, l)))
        .GroupBy(x => ItemName(x.l.Item))
        .Select(g => new
        {
            Name = g.Key,
            quantityCharge = N(g.Sum(x => Sign(x.m) * x.l.Qty * x.l.Price)),
            quantityCost = N(g.Sum(x => Sign(x.m) * LineCost(x.l)))
        }).ToList();
}));

// ---------------- Users and customers
app.MapGet("/api/person/GetPersonsCredentials", () => Reply(() =>
    shop.Users.Select(u => new { Name = u.Name, Password = u.Password, Level = u.Level, Permissions = u.Permissions, Person_No = u.No }).ToList()));
foreach (var path in new[] { "/api/person/GetTreasureyUsers", "/api/person/GetUsersTreasuries" })
    app.MapGet(path, () => Reply(() => shop.Users.Select(u => new { Name = u.Name, Person_No = u.No }).ToList()));

app.MapGet("/api/alarm/GetPersonsAlarms", () => Reply(() =>
{
    var noted = shop.Customers.Where(c => c.Note.Trim() != "").ToList();
    return noted.Count == 0 ? "EMPTY" : noted.Select(c => new { name = c.Name, Note = c.Note, Phone = c.Phone, personNo = c.No }).ToList();
}));
app.MapGet("/api/person/GetPersons", () => Reply(() =>
    shop.Customers.Select(c => new { name = c.Name, balance = N(c.Balance), Status = c.Status, Phone = c.Phone, personNo = c.No }).ToList()));

// ---------------- Movement reports
app.MapGet("/api/person/GetGeneralMovementsTotal/{from}/{to}/{accounts}/{user}", (string from, string to, string accounts, string user) => Reply(() =>
{
    if (Filter(from, to, accounts, user) is not List<Move> ms) return Bad("date");
    return ms.GroupBy(m => (m.Date.Date, Name: shop.UserName(m.User))).OrderBy(g => g.Key.Date).ThenBy(g => g.Key.Name, StringComparer.Ordinal)
        .Select(g => new
        {
            Date = Ymd(g.Key.Date), Username = g.Key.Name,
            Movements = g.GroupBy(m => m.Type).OrderBy(t => t.Key).Select(t => new
            {
                AccountName = Shop.TypeName(t.Key), Value = N(t.Sum(m => m.Value)), Paid = N(t.Sum(m => m.Paid)), Discount = N(t.Sum(m => m.Discount))
            }).ToList()
        }).ToList();
}));

app.MapGet("/api/person/GetTotalMovementDetails/{from}/{to}/{accounts}/{user}", (string from, string to, string accounts, string user) => Reply(() =>
{
    if (Filter(from, to, accounts, user) is not List<Move> ms) return Bad("date");
    string tv = N(ms.Sum(m => m.Value)), tp = N(ms.Sum(m => m.Paid)), td = N(ms.Sum(m => m.Discount));
    return ms.GroupBy(m => m.Type).OrderBy(g => g.Key).Select(g => new
    {
        Account = Shop.TypeName(g.Key), TotalValues = tv, TotalPaid = tp, TotalDiscount = td,
        Movements = g.GroupBy(m => shop.CustomerName(m.Customer)).Select(c => new
        {
            CustomerName = c.Key, Value = N(c.Sum(m => m.Value)), Paid = N(c.Sum(m => m.Paid)), Discount = N(c.Sum(m => m.Discount))
        }).ToList()
    }).ToList();
}));

app.MapGet("/api/person/GetProductsMovement/{from}/{to}/{accounts}/{user}", (string from, string to, string accounts, string user) => Reply(() =>
{
    if (Filter(from, to, accounts, user) is not List<Move> ms) return Bad("date");
    return ms.SelectMany(m => m.Lines.Select(l => new
    {
        ScientificName = ItemName(l.Item), UnitType = shop.FindItem(l.Item)?.Container ?? "",
        ItemQuantity = N(l.Qty), ChargeValue = N(l.Price), AccountName = Shop.TypeName(m.Type), TotalValue = N(l.Qty * l.Price)
    })).ToList();
}));

app.MapGet("/api/person/GetTreasuryMovements/{from}/{to}/{user}", (string from, string to, string user) => Reply(() =>
{
    if (Day(from) is not DateTime f || Day(to) is not DateTime t) return Bad("date");
    return shop.Cashbox.Where(c => c.Date.Date >= f && c.Date.Date <= t && shop.UserIs(c.User, Dec(user))).OrderBy(c => c.Date)
        .Select(c => new
        {
            PersonName = shop.UserName(c.User), DatePaid = Iso(c.Date), AccountName = c.Account,
            PaymentType = c.PaymentType, Comment = c.Comment, TotalPaid = N(c.Paid)
        }).ToList();
}));

// Two clients share this route: GetMovementsAsync sends {customer no}/{from F1}/{to F1} and gets a
// customer's movements; GetMovementDetails sends {from}/{to}/{accounts} and gets movement rows.
app.MapGet("/api/person/GetMovementDetails/{a}/{b}/{c}", (string a, string b, string c) => Reply(() =>
{
    if (Day(a) != null && Day(c) == null)
    {
        if (Filter(a, b, c, "0") is not List<Move> ms) return Bad("date");
        return ms.Select(m => new
        {
            Date = Iso(m.Date), Username = shop.UserName(m.User), CustomerName = shop.CustomerName(m.Customer), MovementNumber = m.No,
            AccountName = Shop.TypeName(m.Type), Value = N(m.Value), Paid = N(m.Paid), Discount = N(m.Discount)
        }).ToList();
    }
    if (Day(b) is not DateTime f || Day(c) is not DateTime t) return Bad("date");
    string person = Dec(a), name = shop.CustomerName(person);
    return shop.Movements.Where(m => (m.Customer == person || m.Customer == name) && m.Date.Date >= f && m.Date.Date <= t).OrderBy(m => m.Date)
        .Select(m => new { TotalPaid = N(m.Paid), Type_Payment = Shop.TypeName(m.Type), Date_paid = Iso(m.Date) }).ToList();
}));

// ---------------- Access log: day <= Date < next day
app.MapGet("/api/access/GetAccessControl/{day}/{next}", (string day, string next) => Reply(() =>
{
    if (Day(day) is not DateTime f || Day(next) is not DateTime t) return Bad("date");
    if (t <= f) t = f.AddDays(1);
    return shop.AccessLog.Where(x => x.Date >= f && x.Date < t).OrderBy(x => x.Date)
        .Select(x => new { Date = Iso(x.Date), Discription = x.Description, Name = shop.UserName(x.User) }).ToList();
}));

// ---------------- Stock
app.MapGet("/api/quantity/GetDischargedProducts", () => Reply(() => shop.Items.Where(i => i.Qty <= 0).Select(i => i.Name).ToList()));
app.MapGet("/api/quantity/GetLimitedProducts", () => Reply(() =>
    shop.Items.Where(i => i.Limit > 0 && i.Qty <= i.Limit).Select(i => new { Name = i.Name, Quantity = N(i.Qty), Container = i.Container }).ToList()));

// Expiry: one row per batch in stock. Expired: before today; the others: from today to today+7 / +30.
object Expiring(int? days) => shop.Items.SelectMany(i => i.Batches.Where(b => b.Qty > 0 && b.Exp != null).Select(b => (i, exp: b.Exp!.Value.Date)))
    .Where(x => days == null ? x.exp < DateTime.Today : x.exp >= DateTime.Today && x.exp <= DateTime.Today.AddDays(days.Value))
    .OrderBy(x => x.exp).Select(x => new { Name = x.i.Name, Date = Ymd(x.exp) }).ToList();
app.MapGet("/api/expiry/GetExpiredProducts", () => Reply(() => Expiring(null)));
app.MapGet("/api/expiry/GetExpiredProducts7", () => Reply(() => Expiring(7)));
app.MapGet("/api/expiry/GetExpiredProducts30", () => Reply(() => Expiring(30)));

// Available quantities: the items in stock in name order, 20 from offset index. An empty first page
// is EMPTY, because ProductControlPage reads row 0.
IEnumerable<Item> InStock() => shop.Items.Where(i => i.Qty > 0).OrderBy(i => i.Name, StringComparer.Ordinal);
object Page(IEnumerable<Item> items, int index, bool emptyMarker)
{
    var page = items.Skip(Math.Max(index, 0)).Take(20).Select(i => new { Name = i.Name, Quantity = N(i.Qty), Container = i.Container, Item_No = i.No }).ToList();
    return page.Count == 0 && index == 0 && emptyMarker ? "EMPTY" : page;
}
app.MapGet("/api/quantity/GetAvailableQuantity", () => Reply(() => Page(InStock(), 0, false)));
app.MapGet("/api/quantity/GetAvailableQuantityRange/{index:int}", (int index) => Reply(() => Page(InStock(), index, true)));
app.MapGet("/api/quantity/GetAvailableQuantityByName/{keyword}/{index:int}", (string keyword, int index) => Reply(() =>
    Page(InStock().Where(i => Has(i.Name, keyword)), index, false)));

// ---------------- Item tracking
// A tracked item: its batches (the chosen one first), its purchase lines newest first, and the
// quantities sold (types 1, 2) and returned (3, 4).
object Track(Item it, Batch? chosen)
{
    var lines = shop.Purchases.SelectMany((inv, i) => inv.Lines.Select((l, j) => (inv, l, order: i * 100000 + j)))
        .Where(x => shop.FindItem(x.l.Item) == it).OrderByDescending(x => x.inv.Date).ThenByDescending(x => x.order)
        .Select(x => new { Date = Ymd(x.inv.Date), Price = N(x.l.Price), Quantity = N(x.l.Qty), Supplier = shop.FindSupplier(x.inv.Supplier)?.Name ?? x.inv.Supplier })
        .ToList();
    if (lines.Count == 0)   // the page reads InvoiceList[0]: stock with no purchase line is opening stock
        lines.Add(new { Date = "", Price = N(it.BuyPrice), Quantity = N(it.Qty), Supplier = "رصيد افتتاحي" });
    var exp = (chosen ?? it.Batches.Where(b => b.Exp != null).OrderBy(b => b.Exp).FirstOrDefault())?.Exp;
    return new
    {
        Name = it.Name, Item_No = it.No, Barcode = it.Barcode, Container = it.Container, SellingPrice = N(it.Price),
        ExpiryDate = exp == null ? "" : Ymd(exp.Value), Quantity = N(it.Qty),
        OutQuantity = N(MovedQty(it, 1, 2)), ReturnedQuantity = N(MovedQty(it, 3, 4)),
        DetailsList = it.Batches.OrderBy(b => b == chosen ? 0 : 1)
            .Select(b => new { CurrentQuantity = N(b.Qty), Container = it.Container, CurrentCost = N(b.Cost) }).ToList(),
        InvoiceList = lines
    };
}
app.MapGet("/api/quantity/GetProductTrack/{barcode}", (string barcode) => Reply(() =>
{
    var it = shop.Items.FirstOrDefault(i => i.Barcode != "" && i.Barcode == Dec(barcode));
    if (it == null) return "EMPTY";
    return it.Batches.Count == 0 ? new List<object> { Track(it, null) } : it.Batches.Select(b => Track(it, b)).ToList();
}));
app.MapGet("/api/quantity/GetProductsTrackByName/{name}", (string name) => Reply(() =>
    shop.Items.Where(i => Has(i.Name, name)).Select(i => Track(i, null)).ToList()));

// ---------------- Purchases
app.MapGet("/api/purchases/GetSuppliers", () => Reply(() =>
    Json(shop.Suppliers.Select(s => new { Name = s.Name, PersonNo = s.No })) + "[SPLIT]" +
    Json(shop.Places.Select(p => new { exchangeNo = p.No.ToString(), exchangeName = p.Name, exchangeDefault = p.Default ? "True" : "False" }))));

IEnumerable<PInvoice> InvoicesOf(string personNo)
{
    var sup = shop.FindSupplier(Dec(personNo));
    return shop.Purchases.Where(inv => sup != null && shop.FindSupplier(inv.Supplier) == sup);
}
app.MapGet("/api/purchases/GetSupplierInvoices/{personNo}", (string personNo) => Reply(() =>
    InvoicesOf(personNo).OrderByDescending(inv => inv.Date).GroupBy(inv => inv.Number)
        .Select(g => new { Purchase_invoice = g.Key, Date = Ymd(g.First().Date) }).ToList()));
app.MapGet("/api/purchases/GetInvoiceDetails/{personNo}/{invoice}", (string personNo, string invoice) => Reply(() =>
    InvoicesOf(personNo).Where(inv => inv.Number == Dec(invoice)).SelectMany(inv => inv.Lines)
        .Select(l => new { ScientificName = ItemName(l.Item), Item_No = shop.FindItem(l.Item)?.No, Quantity = N(l.Qty), Charge_Value = N(l.Price), Total = N(l.Qty * l.Price) })
        .ToList()));
app.MapGet("/api/purchases/GetProductsNames/{keyword}", (string keyword) => Reply(() =>
    shop.Items.Where(i => Has(i.Name, keyword)).OrderBy(i => i.Name, StringComparer.Ordinal)
        .Select(i => new { Scientific_Name = i.Name, Name = i.Name, Item_No = i.No, Barcode = i.Barcode }).ToList()));

// One item, by Item_No, or by barcode when itemNo is "0". Units: each unit holds Unit_OldQuantity
// base units; the app divides and multiplies prices by it (Unit_Inverted = 1 / that).
app.MapGet("/api/purchases/GetProductDetails/{itemNo}/{barcode}", (string itemNo, string barcode) => Reply(() =>
{
    itemNo = Dec(itemNo); barcode = Dec(barcode);
    var it = itemNo != "0" ? shop.Items.FirstOrDefault(i => i.No == itemNo) : shop.Items.FirstOrDefault(i => i.Barcode != "" && i.Barcode == barcode);
    if (it == null) return "EMPTY";
    var batches = it.Batches.Count > 0 ? it.Batches : new List<Batch> { new() { No = 0, Place = shop.DefaultPlace } };
    string ExpText(Batch b) => b.Exp != null ? Ymd(b.Exp.Value) : it.TypeValidity ? Ymd(DateTime.Today) : "";
    int unitNo = 0;
    return new
    {
        Name = it.Name, Scientific_Name = it.Name, Item_No = it.No, Barcode = it.Barcode, BuyPrice = N(it.BuyPrice),
        Charge_Value = N(it.Price), Charge_Value2 = N(it.Price2), TypeValidity = it.TypeValidity, SnList = new List<string>(),
        OverallUnits = N(it.Qty), Item_Cost = N(it.Cost), OutQuantity = N(MovedQty(it, 1, 2)), Container = it.Container,
        Units = it.Units.Select(u => new
        {
            Unit_No = ++unitNo, Item_No = int.TryParse(it.No, out var n) ? n : 0, Unit_Type = u.Type, Unit_Quantity = u.Qty,
            Unit_OldQuantity = u.Qty, Unit_Inverted = u.Qty == 0 ? 1 : 1 / (double)u.Qty, Default_Unit = unitNo == 1
        }).ToList(),
        PurchaseDetails = batches.Select(b => new
        {
            ItemDetailsNo = b.No, ItemQuantity = b.Qty, ItemCost = b.Cost, ExpDate = ExpText(b), PlaceExchangeNo = b.Place,
            PlaceExchangeName = shop.PlaceName(b.Place), PlaceOfferNo = b.Offer, PlaceOfferName = shop.PlaceName(b.Offer), AvailableQuantity = N(b.Qty)
        }).ToList(),
        ExpDates = it.TypeValidity ? batches.Select(ExpText).ToList() : new List<string>()
    };
}));

// Records a purchase line: the supplier (created when Person_No is "0"), the invoice line and the
// stock (added to the chosen batch, or to a new batch when the expiry differs or the batch is new).
app.MapPost("/api/purchases/InsertPurchaseInvoice", async (HttpRequest request) =>
{
    JsonNode? body;
    try { body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync(), new JsonNodeOptions { PropertyNameCaseInsensitive = true }); }
    catch (JsonException) { return Bad("the body is not JSON"); }
    string S(string key) { var v = body?[key]; return v == null ? "" : v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>().Trim() : v.ToJsonString(); }
    decimal D(string key) => decimal.TryParse(S(key), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
    return Reply(() =>
    {
        var it = shop.Items.FirstOrDefault(i => i.No == S("Item_No") && i.No != "") ?? shop.Items.FirstOrDefault(i => i.Barcode == S("Barcode") && i.Barcode != "");
        decimal qty = D("Quantity"), price = D("PurchasePrice");
        string personNo = S("Person_No"), number = S("Purchase_invoice");
        if (it == null || qty <= 0 || number == "") return "EMPTY";

        var reply = new { Name = "", PersonNo = "0" };
        Supplier? sup = personNo is "0" or "" ? null : shop.FindSupplier(personNo);
        if (sup == null)
        {
            string name = S("PersonName");
            if (name == "") return "EMPTY";
            sup = shop.Suppliers.FirstOrDefault(s => s.Name == name);
            if (sup == null)
            {
                int next = shop.Suppliers.Select(s => int.TryParse(s.No, out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
                sup = new Supplier { No = next.ToString(), Name = name };
                shop.Suppliers.Add(sup);
                reply = new { Name = sup.Name, PersonNo = sup.No };
            }
        }
        if (reply.PersonNo == "0") reply = new { Name = sup.Name, PersonNo = "0" };

        DateTime? exp = it.TypeValidity ? Shop.ParseDate(S("ExpDate"))?.Date : null;
        var batch = it.Batches.FirstOrDefault(b => b.No.ToString() == S("ItemDetails_No") && b.No != 0);
        if (batch == null || (exp != null && batch.Exp?.Date != exp))
        {
            int place = batch?.Place ?? (body?["PlaceExchangeNo"] != null && D("PlaceExchangeNo") != 0 ? (int)D("PlaceExchangeNo") : shop.DefaultPlace);
            batch = new Batch
            {
                No = shop.Items.SelectMany(i => i.Batches).Select(b => b.No).DefaultIfEmpty(0).Max() + 1,
                Place = place, Offer = batch?.Offer ?? (int)D("PlaceOfferNo"), Exp = exp, Cost = price
            };
            it.Batches.Add(batch);
        }
        else if (batch.Qty + qty > 0)
            batch.Cost = (batch.Qty * batch.Cost + qty * price) / (batch.Qty + qty);
        batch.Qty += qty;
        it.BuyPrice = price;
        if (D("ChargeValue") > 0) it.Price = D("ChargeValue");
        if (D("ChargeValue2") > 0) it.Price2 = D("ChargeValue2");

        var date = Shop.ParseDate(S("Date"))?.Date ?? DateTime.Today;
        var inv = shop.Purchases.FirstOrDefault(p => p.Number == number && shop.FindSupplier(p.Supplier) == sup);
        if (inv == null) shop.Purchases.Add(inv = new PInvoice { Supplier = sup.No, Number = number, Date = date });
        inv.Lines.Add(new PLine { Item = it.No, Qty = qty, Price = price, Batch = batch.No });
        return reply;
    });
});

// Unknown routes answer as the real server's Web API does, which the app reads as "UPDATE".
app.MapFallback((HttpContext ctx) => Results.Text(
    Json(new { Message = $"No HTTP resource was found that matches the request URI '{ctx.Request.Path}'." }), "application/json; charset=utf-8", statusCode: 404));

app.Run();
