// Stand-in for the shop's accounting database: the JSON data file that stubs/Server serves,
// loaded into memory. Every section may be missing (it is then empty). Field names are
// case-insensitive. A date is "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", or a number of days from today.
// ADDRESS/tunnel/NAME (as a Domain record's Url or a phone's saved address) stands for a gone
// ngrok tunnel: every request under it answers ngrok's 404 "Tunnel NAME not found".
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

class User { public string No = "", Name = "", Password = "", Level = "0"; public JsonNode? Permissions; }
class Customer { public string No = "", Name = "", Status = "", Phone = "", Note = ""; public decimal Balance; }
class Supplier { public string No = "", Name = ""; }
class Place { public int No; public string Name = ""; public bool Default; }
class Unit { public string Type = ""; public decimal Qty = 1; }
class Batch { public int No, Place, Offer; public decimal Qty, Cost; public DateTime? Exp; }
class Item
{
    public string No = "", Name = "", Barcode = "", Container = "";
    public decimal Price, Price2, BuyPrice, Cost, Limit;
    public bool? Validity;
    public List<Unit> Units = new();
    public List<Batch> Batches = new();
    public decimal Qty => Batches.Sum(b => b.Qty);
    public bool TypeValidity => Validity ?? Batches.Any(b => b.Exp != null);
}
class PLine { public string Item = ""; public decimal Qty, Price; public int Batch; }
class PInvoice { public string Supplier = "", Number = ""; public DateTime Date; public List<PLine> Lines = new(); }
class MLine { public string Item = ""; public decimal Qty, Price; public decimal? Cost; }
class Move
{
    public string No = "", User = "", Customer = "";
    public DateTime Date; public int Type;
    public decimal Value, Paid, Discount;
    public List<MLine> Lines = new();
}
class Cash { public string User = "", Account = "", PaymentType = "", Comment = ""; public DateTime Date; public decimal Paid; }
class Access { public string Description = "", User = ""; public DateTime Date; }

class Shop
{
    public List<User> Users = new();
    public List<Customer> Customers = new();
    public List<Supplier> Suppliers = new();
    public List<Place> Places = new();
    public List<Item> Items = new();
    public List<PInvoice> Purchases = new();
    public List<Move> Movements = new();
    public List<Cash> Cashbox = new();
    public List<Access> AccessLog = new();
    public JsonObject Domain = new();

    // The names of the movement types, by code 1..26 (the order of DatePopupPage's list).
    public static readonly string[] TypeNames =
    {
        "مبيعات نقدية", "مبيعات بالآجل", "مردودات نقدية", "مردودات بالآجل", "حجوزات", "إلغاء حجوزات",
        "مشتريات", "مردودات مشتريات", "إيرادات خارجية", "إلغاء إيرادات خارجية", "مصروفات عامة",
        "إلغاء مصروفات عامة", "مسحوبات شركاء", "إلغاء مسحوبات شركاء", "بضاعة مفقودة", "إلغاء بضاعة مفقودة",
        "بضاعة تالفة", "إلغاء بضاعة تالفة", "أصول ثابتة", "إلغاء أصول ثابتة", "مصروفات مشتريات",
        "إلغاء مصروفات مشتريات", "رصيد مدين", "رصيد دائن", "صرف عهدة", "إرجاع عهدة"
    };
    public static string TypeName(int code) => code >= 1 && code <= TypeNames.Length ? TypeNames[code - 1] : code.ToString();

    public static Shop Load(string path)
    {
        string text = File.ReadAllText(path);
        foreach (var marker in new[] { "نسخة غير مرخصة", "EMPTY", "Error:", "No HTTP resource was found", "The resource you are looking for has been removed" })
            if (text.Contains(marker))
                Console.Error.WriteLine($"warning: the data file contains the marker text '{marker}'; the app will read it as a marker");
        var root = JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true },
            new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true })?.AsObject() ?? new JsonObject();
        var shop = new Shop();

        foreach (var n in List(root, "users"))
            shop.Users.Add(new User { No = S(n, "no"), Name = S(n, "name"), Password = S(n, "password"), Level = S(n, "level", "0"), Permissions = n?["permissions"]?.DeepClone() });
        foreach (var n in List(root, "customers"))
            shop.Customers.Add(new Customer { No = S(n, "no"), Name = S(n, "name"), Balance = D(n, "balance"), Status = S(n, "status"), Phone = S(n, "phone"), Note = S(n, "note") });
        foreach (var n in List(root, "suppliers"))
            shop.Suppliers.Add(new Supplier { No = S(n, "no"), Name = S(n, "name") });
        foreach (var n in List(root, "places"))
            shop.Places.Add(new Place { No = (int)D(n, "no"), Name = S(n, "name"), Default = B(n, "default") ?? false });
        if (shop.Places.Count > 0 && !shop.Places.Any(p => p.Default)) shop.Places[0].Default = true;

        foreach (var n in List(root, "items"))
        {
            var it = new Item
            {
                No = S(n, "no"), Name = S(n, "name"), Barcode = S(n, "barcode"), Container = S(n, "container"),
                Price = D(n, "price"), BuyPrice = D(n, "buyPrice"), Limit = D(n, "limit"), Validity = B(n, "validity")
            };
            it.Price2 = n?["price2"] != null ? D(n, "price2") : it.Price;
            it.Cost = n?["cost"] != null ? D(n, "cost") : it.BuyPrice;
            foreach (var u in List(n, "units")) it.Units.Add(new Unit { Type = S(u, "type"), Qty = D(u, "qty", 1) });
            if (it.Units.Count == 0) it.Units.Add(new Unit { Type = it.Container, Qty = 1 });
            if (it.Container == "") it.Container = it.Units[0].Type;
            foreach (var b in List(n, "batches"))
                it.Batches.Add(new Batch
                {
                    No = b?["no"] != null ? (int)D(b, "no") : 0, Qty = D(b, "qty"),
                    Cost = b?["cost"] != null ? D(b, "cost") : it.Cost, Exp = Date(b?["exp"]),
                    Place = b?["place"] != null ? (int)D(b, "place") : shop.DefaultPlace, Offer = (int)D(b, "offer")
                });
            shop.Items.Add(it);
        }
        // Batches without a number get one above every number given.
        int batchNo = shop.Items.SelectMany(i => i.Batches).Select(b => b.No).DefaultIfEmpty(0).Max();
        foreach (var b in shop.Items.SelectMany(i => i.Batches).Where(b => b.No == 0)) b.No = ++batchNo;

        foreach (var n in List(root, "purchases"))
        {
            var inv = new PInvoice { Supplier = S(n, "supplier"), Number = S(n, "number"), Date = Date(n?["date"]) ?? DateTime.Today };
            foreach (var l in List(n, "lines"))
                inv.Lines.Add(new PLine { Item = S(l, "item"), Qty = D(l, "qty"), Price = D(l, "price"), Batch = (int)D(l, "batch") });
            shop.Purchases.Add(inv);
        }
        foreach (var n in List(root, "movements"))
        {
            var m = new Move { No = S(n, "no"), Date = Date(n?["date"]) ?? DateTime.Today, User = S(n, "user"), Type = (int)D(n, "type"), Customer = S(n, "customer") };
            foreach (var l in List(n, "lines"))
                m.Lines.Add(new MLine { Item = S(l, "item"), Qty = D(l, "qty"), Price = D(l, "price"), Cost = l?["cost"] != null ? D(l, "cost") : null });
            m.Value = n?["value"] != null ? D(n, "value") : m.Lines.Sum(l => l.Qty * l.Price);
            m.Paid = n?["paid"] != null ? D(n, "paid") : m.Value;
            m.Discount = D(n, "discount");
            shop.Movements.Add(m);
        }
        foreach (var n in List(root, "cashbox"))
            shop.Cashbox.Add(new Cash { User = S(n, "user"), Date = Date(n?["date"]) ?? DateTime.Today, Account = S(n, "account"), PaymentType = S(n, "paymentType"), Comment = S(n, "comment"), Paid = D(n, "paid") });
        foreach (var n in List(root, "access"))
            shop.AccessLog.Add(new Access { Date = Date(n?["date"]) ?? DateTime.Today, Description = S(n, "description"), User = S(n, "user") });

        // Domain: an object keyed by push keys, served as it is, or a list of {ID, Url} records.
        var dom = root["domain"];
        if (dom is JsonObject o) shop.Domain = o.DeepClone().AsObject();
        else if (dom is JsonArray a)
            for (int i = 0; i < a.Count; i++) shop.Domain["-Dom" + (i + 1)] = a[i]?.DeepClone();
        return shop;
    }

    public int DefaultPlace => Places.FirstOrDefault(p => p.Default)?.No ?? 1;
    public string PlaceName(int no) => Places.FirstOrDefault(p => p.No == no)?.Name ?? "";

    // A reference to a user, customer, supplier or item may be its number or its name (or barcode).
    public User? FindUser(string r) => Users.FirstOrDefault(u => u.No == r) ?? Users.FirstOrDefault(u => u.Name == r);
    public string UserName(string r) => FindUser(r)?.Name ?? r;
    public bool UserIs(string r, string userNo) => userNo == "0" || r == userNo || (FindUser(r)?.No ?? r) == userNo;
    public string CustomerName(string r) => (Customers.FirstOrDefault(c => c.No == r) ?? Customers.FirstOrDefault(c => c.Name == r))?.Name ?? r;
    public Supplier? FindSupplier(string r) => Suppliers.FirstOrDefault(s => s.No == r) ?? Suppliers.FirstOrDefault(s => s.Name == r);
    public Item? FindItem(string r) =>
        Items.FirstOrDefault(i => i.No == r) ?? Items.FirstOrDefault(i => i.Barcode == r && r != "") ?? Items.FirstOrDefault(i => i.Name == r);

    // ---- JSON reading helpers: numbers may be given as numbers or as strings.
    static IEnumerable<JsonNode?> List(JsonNode? n, string key) => n?[key] as JsonArray ?? new JsonArray();
    static string S(JsonNode? n, string key, string def = "")
    {
        var v = n?[key];
        if (v == null) return def;
        return v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString();
    }
    static decimal D(JsonNode? n, string key, decimal def = 0) =>
        decimal.TryParse(S(n, key), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : def;
    static bool? B(JsonNode? n, string key)
    {
        var v = n?[key];
        if (v == null) return null;
        return v.GetValueKind() switch { JsonValueKind.True => true, JsonValueKind.False => false, _ => S(n, key).ToLowerInvariant() is "true" or "1" };
    }
    // A date value: a number of days from today, or a date text.
    public static DateTime? Date(JsonNode? v)
    {
        if (v == null) return null;
        if (v.GetValueKind() == JsonValueKind.Number) return DateTime.Today.AddDays((double)v.GetValue<decimal>());
        return v.GetValueKind() == JsonValueKind.String ? ParseDate(v.GetValue<string>()) : null;
    }

    // Dates as the app sends them: F1 yyyy-M-d, F2 M-d-yyyy, ISO date-times, or .NET's
    // en-US/invariant ToString forms such as "12/14/2026 12:00:00 AM".
    public static DateTime? ParseDate(string? s)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        s = Uri.UnescapeDataString(s).Trim();
        var m = Regex.Match(s, @"^(\d{1,2})[-/](\d{1,2})[-/](\d{4})$");
        try
        {
            if (m.Success) return new DateTime(int.Parse(m.Groups[3].Value), int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
        }
        catch (ArgumentOutOfRangeException) { return null; }
        return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
    }
}
