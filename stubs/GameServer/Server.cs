// Stands in for the game's own web server: message/config files, the direct-purchase (pay.ir / zarinpal) endpoints and the purchase records.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
    /// <summary>A direct-payment transaction. Id is the pay.ir transId or the zarinpal Authority.</summary>
    public class Transaction
    {
        public long Id;
        public string Gateway;      // "payir" (send.php) or "zarinpal" (zarinpal.php)
        public int Package;         // the game's package id (form field "amount")
        public int Amount;          // price: rial for pay.ir, toman for zarinpal
        public int Coins;
        public bool Paid;           // set only by a test's own call (MarkPaid)
        public bool Verified;       // a confirm answered it paid (answered once)
        public string RefId;
        public DateTime Created;
    }

    /// <summary>A form the game posted to Purchase.php / Purchase_GooglePlay.php.</summary>
    public class PurchaseRecord
    {
        public string Path;
        public Dictionary<string, string> Form;
        public DateTime Received;
    }

    public class Server : IDisposable
    {
        // package id -> (price in toman, coins), as the game's shop sells them (rial = toman * 10).
        static readonly Dictionary<int, (int toman, int coins)> packages = new Dictionary<int, (int, int)>
        {
            { 1, (1000, 360) }, { 2, (3000, 1080) }, { 3, (5000, 1920) }, { 4, (10000, 4320) }, { 5, (20000, 9360) },
            { 6, (30000, 21600) }, { 7, (50000, 26400) }, { 8, (120000, 64800) }, { 10, (7000, 4500) }, { 11, (4000, 3120) },
        };

        /// <summary>The server started last in this process (for tests).</summary>
        public static Server Current { get; private set; }

        readonly object gate = new object();
        readonly Dictionary<long, Transaction> transactions = new Dictionary<long, Transaction>();
        readonly List<PurchaseRecord> purchases = new List<PurchaseRecord>();
        readonly List<string> requests = new List<string>();
        HttpListener listener;
        long nextId = Random.Shared.Next(10_000_000, 20_000_000);

        public int Port { get; private set; }
        public string WwwRoot { get; private set; }
        public string BaseUrl => "http://127.0.0.1:" + Port;

        /// <summary>Starts listening on 127.0.0.1:port (port 0 or less: a free port). wwwRoot: the folder of served files (default: www beside the program).</summary>
        public void Start(int port = 8123, string wwwRoot = null)
        {
            if (port <= 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            WwwRoot = wwwRoot ?? FindWww();
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Current = this;
            Task.Run(Loop);
        }

        public void Stop()
        {
            try { listener?.Stop(); listener?.Close(); } catch (ObjectDisposedException) { }
            listener = null;
        }

        public void Dispose() => Stop();

        static string FindWww()
        {
            string www = Path.Combine(AppContext.BaseDirectory, "www");
            if (Directory.Exists(www)) return www;
            for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
            {
                www = Path.Combine(dir.FullName, "stubs", "GameServer", "www");
                if (Directory.Exists(www)) return www;
            }
            return Path.Combine(AppContext.BaseDirectory, "www");
        }

        // ---- test hooks ----

        /// <summary>The player paid this transaction at the gateway. False if there is no such transaction.</summary>
        public bool MarkPaid(long id)
        {
            lock (gate)
            {
                if (!transactions.TryGetValue(id, out var t)) return false;
                t.Paid = true;
                return true;
            }
        }

        public List<Transaction> Transactions { get { lock (gate) return transactions.Values.OrderBy(t => t.Created).ToList(); } }
        public List<PurchaseRecord> Purchases { get { lock (gate) return purchases.ToList(); } }
        /// <summary>"METHOD path" of every request, oldest first.</summary>
        public List<string> Requests { get { lock (gate) return requests.ToList(); } }

        // ---- serving ----

        async Task Loop()
        {
            var l = listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await l.GetContextAsync(); }
                catch (Exception) { break; }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            int status = 200;
            string body, type = "text/plain; charset=utf-8";
            try
            {
                string path = ctx.Request.Url.AbsolutePath;
                var form = ReadForm(ctx.Request);
                lock (gate) requests.Add(ctx.Request.HttpMethod + " " + path);
                Console.WriteLine("GameServer: " + ctx.Request.HttpMethod + " " + path);
                (status, body, type) = Route(path, form, type);
            }
            catch (Exception e)
            {
                status = 500;
                body = "ERROR: " + e.Message;
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = type;
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }
        }

        (int, string, string) Route(string path, Dictionary<string, string> form, string text)
        {
            const string json = "application/json; charset=utf-8";
            if (path.StartsWith("/server/messages/"))
            {
                string name = Path.GetFileName(Uri.UnescapeDataString(path));
                string file = Path.Combine(WwwRoot, name);
                if (name.Length == 0 || !File.Exists(file)) return (404, "not found", text);
                return (200, File.ReadAllText(file, Encoding.UTF8), name.EndsWith(".json") ? json : text);
            }
            // The purchase pages, by what follows "/Purchases/", whatever folder stands before it.
            int dir = path.IndexOf("/Purchases/");
            switch (dir < 0 ? null : path.Substring(dir + "/Purchases/".Length))
            {
                case "google_code/res/send.php": return (200, NewTransaction("payir", form), json);
                case "google_code/res/zarinpal.php": return (200, NewTransaction("zarinpal", form), json);
                case "google_code/confirm.php": return Confirm("payir", form);
                case "google_code/zarinpal_confirm.php": return Confirm("zarinpal", form);
                case "Purchase.php":
                case "Purchase_GooglePlay.php":
                    lock (gate) purchases.Add(new PurchaseRecord { Path = path, Form = form, Received = DateTime.Now });
                    return (200, "OK", text);
            }
            return (404, "not found", text);
        }

        static string Get(Dictionary<string, string> form, string key) => form.TryGetValue(key, out var v) ? v : null;

        /// <summary>send.php answers pay.ir's shape {status, transId}; zarinpal.php {Status, Authority, url}.</summary>
        string NewTransaction(string gateway, Dictionary<string, string> form)
        {
            bool zarinpal = gateway == "zarinpal";
            if (!int.TryParse(Get(form, "amount"), out int package) || !packages.TryGetValue(package, out var p))
                return zarinpal ? "{\"Status\":-1,\"Authority\":\"\",\"url\":\"\"}" : "{\"status\":0,\"transId\":0,\"errorCode\":-1,\"errorMessage\":\"invalid amount\"}";
            if (zarinpal && Get(form, "coins") != p.coins.ToString())
                return "{\"Status\":-2,\"Authority\":\"\",\"url\":\"\"}";

            var t = new Transaction
            {
                Id = Interlocked.Increment(ref nextId), Gateway = gateway, Package = package,
                Amount = zarinpal ? p.toman : p.toman * 10, Coins = p.coins, Created = DateTime.Now,
            };
            lock (gate) transactions[t.Id] = t;
            Console.WriteLine("GameServer: new " + gateway + " transaction " + t.Id + " for package " + package);
            if (zarinpal)
                return JsonSerializer.Serialize(new { Status = 100, Authority = t.Id.ToString(), url = "https://www.zarinpal.com/pg/StartPay/" + t.Id });
            return JsonSerializer.Serialize(new { status = 1, transId = t.Id });
        }

        /// <summary>Paid and not yet verified: the factor (JSON); otherwise an error text (not JSON), which the game treats as unpaid.</summary>
        (int, string, string) Confirm(string gateway, Dictionary<string, string> form)
        {
            const string text = "text/plain; charset=utf-8";
            Transaction t;
            lock (gate)
            {
                if (!long.TryParse(Get(form, "id"), out long id) || !transactions.TryGetValue(id, out t) || t.Gateway != gateway)
                    return (200, "ERROR: no such transaction", text);
                if (!t.Paid) return (200, "ERROR: transaction not paid", text);
                if (t.Verified) return (200, "ERROR: transaction already verified", text);
                t.Verified = true;
                t.RefId = (t.Id * 7 + 1234567).ToString();
            }
            string date = t.Created.ToString("yyyy-MM-dd HH:mm:ss");
            string body = gateway == "zarinpal"
                ? JsonSerializer.Serialize(new Dictionary<string, object> { { "status", 100 }, { "Status", 100 }, { "amount", t.Amount }, { "Authority", t.Id.ToString() }, { "transaction", t.RefId }, { "active", true }, { "date", date }, { "message", "OK" } })
                : JsonSerializer.Serialize(new { status = 1, transId = t.Id.ToString(), amount = t.Amount, factorNumber = t.RefId, mobile = "", cardNumber = "6037-99**-****-1234", active = true, date, message = "OK" });
            return (200, body, "application/json; charset=utf-8");
        }

        // ---- forms: query string, x-www-form-urlencoded or multipart/form-data ----

        static Dictionary<string, string> ReadForm(HttpListenerRequest req)
        {
            var form = new Dictionary<string, string>();
            ParseUrlEncoded(req.Url.Query.TrimStart('?'), form);
            if (!req.HasEntityBody) return form;
            byte[] data;
            using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); data = ms.ToArray(); }
            string ct = req.ContentType ?? string.Empty;
            int b = ct.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (ct.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && b >= 0)
                ParseMultipart(Encoding.UTF8.GetString(data), ct.Substring(b + 9).Trim('"'), form);
            else
                ParseUrlEncoded(Encoding.UTF8.GetString(data), form);
            return form;
        }

        static void ParseUrlEncoded(string s, Dictionary<string, string> form)
        {
            foreach (string pair in s.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string k = eq < 0 ? pair : pair.Substring(0, eq), v = eq < 0 ? string.Empty : pair.Substring(eq + 1);
                form[WebUtility.UrlDecode(k)] = WebUtility.UrlDecode(v);
            }
        }

        static void ParseMultipart(string body, string boundary, Dictionary<string, string> form)
        {
            foreach (string part in body.Split("--" + boundary))
            {
                int head = part.IndexOf("\r\n\r\n");
                if (head < 0) continue;
                string headers = part.Substring(0, head);
                int n = headers.IndexOf("name=\"");
                if (n < 0) continue;
                string name = headers.Substring(n + 6, headers.IndexOf('"', n + 6) - n - 6);
                string value = part.Substring(head + 4);
                if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
                form[name] = value;
            }
        }
    }
}
