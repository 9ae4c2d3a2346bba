// Stands in for the licence-management PHP site that can't be had: the pages settings.php, products.php, users.php,
// usergroups.php, licenses.php, multiusers.php, senduserinformation.php, sendmultiuserinfomation.php and
// checkuserlicense.php that the LMP_* admin panel and ElraNex/UserLicenseCheck (001_LMPvariables/src) post their forms
// to. A small HTTP server on 127.0.0.1 that keeps its records in memory, answers in the JSON shapes of LMP_variables
// and the text markers the callers compare with, checks admin_api_key against its own settings and writes each e-mail
// to an outbox folder instead of sending it. checkuserlicense.php is a licence server's answer: it always refuses.
// Its starting records come from an optional JSON file (settings, groups, products, users, licenses, multiusers), since
// the panel has no call that adds a multi-user login (the site's other side adds them).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace LmpSite
{
    public sealed class Site : IDisposable
    {
        public int Port;
        public string BaseUrl;

        readonly HttpListener listener;
        readonly string outbox;
        readonly object gate = new object();
        readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        int mails, lastProduct, lastUser, lastGroup, lastLicense, lastMultiUser, lastRolePermission;

        readonly Settings settings;
        readonly List<Product> products = new List<Product>();
        readonly List<User> users = new List<User>();
        readonly List<Group> groups = new List<Group>();
        readonly List<License> licenses = new List<License>();
        readonly List<MultiUser> multiUsers = new List<MultiUser>();
        readonly List<Title> titles = new List<Title>();
        readonly List<Param> permissionList = new List<Param>();   // what a group may be allowed, role_id 0
        readonly List<Param> rolePermissions = new List<Param>();  // one row a group and permission

        Site(HttpListener listener, int port, string outboxFolder, string adminApiKey, string startFile)
        {
            var start = File.Exists(startFile) ? JsonSerializer.Deserialize<StartRecords>(File.ReadAllText(startFile), json) : new StartRecords();
            settings = start.settings ?? new Settings();
            this.listener = listener;
            Port = port;
            BaseUrl = "http://127.0.0.1:" + port + "/";
            outbox = outboxFolder;
            Directory.CreateDirectory(outbox);
            settings.admin_api_key = adminApiKey;
            settings.siteURL = BaseUrl;
            // The panel needs the settings record, the user groups of its dropdown and, for the permissions panel, at
            // least two headings of at least two permissions each.
            string[][] seed =
            {
                new[] { "Products", "viewproducts", "View products", "editproducts", "Add and edit products", "removeproducts", "Remove products" },
                new[] { "Users", "viewusers", "View users", "editusers", "Add and edit users", "removeusers", "Remove users" },
                new[] { "Licenses", "viewlicenses", "View licenses", "editlicenses", "Add and edit licenses", "removelicenses", "Remove licenses" },
            };
            for (int t = 0; t < seed.Length; t++)
            {
                titles.Add(new Title { id = t + 1, permission_title = seed[t][0], permission_id = t + 1, istitle = 1 });
                for (int p = 1; p < seed[t].Length; p += 2)
                    permissionList.Add(new Param { id = permissionList.Count + 1, perm_id = permissionList.Count + 1, title = t + 1, perm_var = seed[t][p], perm_desc = seed[t][p + 1], description = "Lets the group " + seed[t][p + 1].ToLowerInvariant() + "." });
            }
            AddGroup("Administrators", 1);
            AddGroup("Registered", 0);
            foreach (var g in start.groups) AddGroup(g.role_name, 0);
            // A record keeps the id it has in the file (licences name their product and user by id), or takes the next.
            foreach (var p in start.products) { p.id = Id(p.id, ref lastProduct); products.Add(p); }
            foreach (var u in start.users) { u.id = Id(u.id, ref lastUser); users.Add(u); }
            foreach (var l in start.licenses) { l.id = Id(l.id, ref lastLicense); licenses.Add(l); }
            // A multi-user login names its licence by the key.
            foreach (var m in start.multiusers) { m.id = Id(m.id, ref lastMultiUser); m.lid = licenses.Find(x => x.license == m.license)?.id ?? 0; multiUsers.Add(m); }
            _ = Loop();
        }

        /// <summary>Serves on PORT (0: a free one); STARTFILE, if it exists, holds the starting records.</summary>
        public static Site Start(int port, string outboxFolder, string adminApiKey, string startFile = null)
        {
            for (int attempt = 0; ; attempt++)
            {
                int p = port;
                if (p == 0)
                {
                    var probe = new TcpListener(IPAddress.Loopback, 0);
                    probe.Start();
                    p = ((IPEndPoint)probe.LocalEndpoint).Port;
                    probe.Stop();
                }
                var l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + p + "/");
                try
                {
                    l.Start();
                    return new Site(l, p, outboxFolder, adminApiKey, startFile);
                }
                catch (HttpListenerException) when (port == 0 && attempt < 5)
                {
                    l.Close();
                }
            }
        }

        static int Id(int id, ref int last)
        {
            if (id == 0) id = last + 1;
            last = Math.Max(last, id);
            return id;
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
        }

        async Task Loop()
        {
            while (true)
            {
                HttpListenerContext c;
                try { c = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(c));
            }
        }

        void Serve(HttpListenerContext c)
        {
            int status = 200;
            string body;
            try
            {
                var f = ReadForm(c.Request);
                lock (gate) body = Answer(Path.GetFileName(c.Request.Url.AbsolutePath).ToLowerInvariant(), f, ref status);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("LmpSite: " + e);
                status = 500;
                body = "servererror";
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                c.Response.StatusCode = status;
                c.Response.ContentType = "text/html; charset=UTF-8";
                c.Response.ContentLength64 = bytes.Length;
                c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                c.Response.Close();
            }
            catch (Exception) { }
        }

        string Answer(string page, Dictionary<string, string> f, ref int status)
        {
            if (page == "checkuserlicense.php") return "licenseinvalid";
            if (!page.EndsWith(".php")) return "";  // the panel's connection check GETs the bare site URL
            if (Text(f, "admin_api_key") != settings.admin_api_key)
            {
                status = 403;
                return "servererror";
            }
            string option = Text(f, "option");
            switch (page)
            {
                case "settings.php": return SettingsPage(option, f);
                case "products.php": return ProductsPage(option, f);
                case "users.php": return UsersPage(option, f);
                case "usergroups.php": return UsergroupsPage(option, f);
                case "licenses.php": return LicensesPage(option, f);
                case "multiusers.php": return MultiUsersPage(option, f);
                case "senduserinformation.php": return SendUserInformation(f);
                case "sendmultiuserinfomation.php": return SendMultiUserInformation(f);
            }
            status = 404;
            return "";
        }

        string SettingsPage(string option, Dictionary<string, string> f)
        {
            if (option == "loadsettings")
            {
                settings.group_Array = new GroupList { groups = groups.ToList() };
                return Records(new[] { settings });
            }
            if (option != "savesettings") return "servererror";
            foreach (var field in typeof(Settings).GetFields())
            {
                // admin_api_key is the key the request was let in by, so it stays as it is.
                if (!f.ContainsKey(field.Name) || field.Name == "id" || field.Name == "admin_api_key") continue;
                if (field.FieldType == typeof(string)) field.SetValue(settings, f[field.Name]);
                else if (field.FieldType == typeof(int)) field.SetValue(settings, Int(f, field.Name));
                else if (field.FieldType == typeof(bool)) field.SetValue(settings, Int(f, field.Name) == 1);
            }
            return "success";
        }

        string ProductsPage(string option, Dictionary<string, string> f)
        {
            Product p;
            switch (option)
            {
                case "all": return Records(Page(products, f));
                case "allprods": return Records(products);
                case "perpage": return Pages(products.Count);
                case "single":
                    p = products.Find(x => x.id == Int(f, "id"));
                    return p == null ? "servererror" : Records(new[] { p });
                case "saveproduct":
                    p = new Product { id = ++lastProduct };
                    products.Add(p);
                    break;
                case "updateproduct":
                    p = products.Find(x => x.id == Int(f, "pid"));
                    if (p == null) return "servererror";
                    break;
                case "remove":
                    return products.RemoveAll(x => x.id == Int(f, "prodid")) > 0 ? "success" : "servererror";
                default: return "servererror";
            }
            p.product = Text(f, "prodname");
            p.description = Text(f, "proddescription");
            p.active = Int(f, "prodactive");
            p.isSub = Int(f, "prodisSub");
            p.SubT = Int(f, "prodSubT");
            p.price = Float(f, "prodPrice");
            p.discount = Float(f, "prodDiscount");
            return "success";
        }

        string UsersPage(string option, Dictionary<string, string> f)
        {
            User u;
            switch (option)
            {
                case "all": return Records(Page(users, f));
                case "perpage": return Pages(users.Count);
                case "single":
                    u = users.Find(x => x.id == Int(f, "id"));
                    return u == null ? "servererror" : Records(new[] { u });
                case "adduser":
                    if (users.Exists(x => x.username == Text(f, "UserName"))) return "servererror";
                    users.Add(new User { id = ++lastUser, username = Text(f, "UserName"), email = Text(f, "EmailAddress"), password = Text(f, "Password"), active = Int(f, "UserActive") });
                    return "success";
                case "updateuser":
                    u = users.Find(x => x.id == Int(f, "uid"));
                    if (u == null || users.Exists(x => x != u && x.username == Text(f, "UserName"))) return "servererror";
                    u.username = Text(f, "UserName");
                    u.email = Text(f, "EmailAddress");
                    u.password = Text(f, "UserPassword");
                    u.active = Int(f, "UserActive");
                    return "success";
                case "removeuser":
                    return users.RemoveAll(x => x.id == Int(f, "uid")) > 0 ? "success" : "servererror";
            }
            return "servererror";
        }

        string UsergroupsPage(string option, Dictionary<string, string> f)
        {
            Group g;
            switch (option)
            {
                case "all": return Records(Page(groups, f));
                case "perpage": return Pages(groups.Count);
                case "single":
                    g = groups.Find(x => x.role_id == Int(f, "id"));
                    return g == null ? "servererror" : Records(new[] { g });
                case "addusergroup":
                    AddGroup(Text(f, "UserName"), 0);
                    return "success";
                case "updateusergroup":
                    g = groups.Find(x => x.role_id == Int(f, "uid"));
                    if (g == null) return "servererror";
                    g.role_name = Text(f, "UserGroupName");
                    return "success";
                case "removegroup":
                    int id = Int(f, "pid");
                    rolePermissions.RemoveAll(x => x.role_id == id);
                    return groups.RemoveAll(x => x.role_id == id) > 0 ? "success" : "servererror";
                case "editpermissions":
                    g = groups.Find(x => x.role_id == Int(f, "id"));
                    if (g == null) return "servererror";
                    foreach (var t in titles)
                        t.perams = new ParamList { perams = rolePermissions.Where(x => x.role_id == g.role_id && x.title == t.id).ToList() };
                    return Records(new[] { new GroupPermissions { role_id = g.role_id, role_name = g.role_name, permissiontitles = new TitleList { titles = titles } } });
                case "savepermissions":
                    var r = rolePermissions.Find(x => x.id == Int(f, "pid"));
                    if (r == null) return "servererror";
                    r.haspermissions = Int(f, "haspermission");
                    return "success";
            }
            return "servererror";
        }

        void AddGroup(string name, int allowed)
        {
            var g = new Group { role_id = ++lastGroup, role_name = name };
            groups.Add(g);
            foreach (var p in permissionList)
                rolePermissions.Add(new Param { id = ++lastRolePermission, role_id = g.role_id, perm_id = p.perm_id, title = p.title, haspermissions = allowed, perm_desc = p.perm_desc, perm_var = p.perm_var, description = p.description });
        }

        string LicensesPage(string option, Dictionary<string, string> f)
        {
            License l;
            var shown = licenses.Where(x => Text(f, "do") == "productLicenses" ? x.prodID == Int(f, "id") : Text(f, "do") != "userLicense" || x.uid == Int(f, "id")).ToList();
            switch (option)
            {
                case "all": return Records(Page(shown, f).Select(Fill));
                case "perpage": return Pages(shown.Count);
                case "single":
                    l = licenses.Find(x => x.id == Int(f, "id"));
                    return l == null ? "servererror" : Records(new[] { Fill(l) });
                case "randomlicense":
                    var free = licenses.Where(x => x.prodID == Int(f, "pID") && x.uid == 0).ToList();
                    return Records(free.Count == 0 ? free : new List<License> { Fill(free[RandomNumberGenerator.GetInt32(free.Count)]) });
                case "addlicensekey":
                    string key = Text(f, "licensekey");
                    if (key == "" || !products.Exists(x => x.id == Int(f, "productID")) || licenses.Exists(x => x.license == key)) return "servererror";
                    licenses.Add(new License { id = ++lastLicense, prodID = Int(f, "productID"), license = key, active = 1, trans_id = "" });
                    return "success";
                case "updatelicense":
                    l = licenses.Find(x => x.id == Int(f, "lID"));
                    if (l == null) return "servererror";
                    l.uid = Int(f, "usertID");
                    l.active = Int(f, "LicenseActive");
                    l.startDate = Int(f, "LicenseSubStart");
                    l.endDate = Int(f, "LicenseSubEnd");
                    l.isSub = Int(f, "LicenseIsSub");
                    l.SubT = Int(f, "LicenseSubType");
                    l.lastChecked = UnixTime(Text(f, "LicenseSubCheckedDate"));
                    if (f.ContainsKey("LicenseMultiUser")) l.isMultiUser = Int(f, "LicenseMultiUser");
                    if (f.ContainsKey("MaxMultiUser")) l.MaxMultiUser = Int(f, "MaxMultiUser");
                    return "success";
                case "removelicense":
                    int id = Int(f, "lID");
                    multiUsers.RemoveAll(x => x.lid == id);
                    return licenses.RemoveAll(x => x.id == id) > 0 ? "success" : "servererror";
            }
            return "servererror";
        }

        License Fill(License l)
        {
            l.productname = products.Find(x => x.id == l.prodID)?.product ?? "";
            l.username = users.Find(x => x.id == l.uid)?.username ?? "";
            l.MultiUserCount = multiUsers.Count(x => x.lid == l.id);
            return l;
        }

        string MultiUsersPage(string option, Dictionary<string, string> f)
        {
            var m = multiUsers.Find(x => x.id == Int(f, "uid"));
            switch (option)
            {
                case "all": return Records(Page(multiUsers.Where(x => x.lid == Int(f, "id")), f).Select(Fill));
                case "perpage": return Pages(multiUsers.Count(x => x.lid == Int(f, "id")));
                case "single": return m == null ? "servererror" : Records(new[] { Fill(m) });
                case "update":
                    if (m == null) return "servererror";
                    m.username = Text(f, "UserName");
                    m.password = Text(f, "Password");
                    m.active = Int(f, "UserActive");
                    return "success";
                case "remove": return m != null && multiUsers.Remove(m) ? "success" : "servererror";
            }
            return "servererror";
        }

        MultiUser Fill(MultiUser m)
        {
            m.license = licenses.Find(x => x.id == m.lid)?.license ?? "";
            return m;
        }

        string SendUserInformation(Dictionary<string, string> f)
        {
            var l = licenses.Find(x => x.id == Int(f, "lid"));
            var u = l == null ? null : users.Find(x => x.id == l.uid);
            if (u == null || u.email == "") return "EmailErrorMessage";
            Fill(l);
            return Mail(u.email, settings.sitename + " licence information", settings.emailMessage +
                "\n\nProduct: " + l.productname + "\nUsername: " + u.username + "\nPassword: " + u.password + "\nLicense: " + l.license + "\n");
        }

        string SendMultiUserInformation(Dictionary<string, string> f)
        {
            var l = licenses.Find(x => x.id == Int(f, "lid"));
            var m = multiUsers.Find(x => x.id == Int(f, "uid"));
            if (l == null || m == null || Text(f, "uemail") == "") return "EmailErrorMessage";
            return Mail(Text(f, "uemail"), settings.sitename + " multi-user login", settings.emailmultiusermessage +
                "\n\nUsername: " + m.username + "\nPassword: " + m.password + "\nLicense: " + l.license + "\n");
        }

        string Mail(string to, string subject, string body)
        {
            try
            {
                string name = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + "-" + (++mails).ToString("D4") + ".eml";
                File.WriteAllText(Path.Combine(outbox, name), "From: " + settings.fromemail + "\nTo: " + to + "\nSubject: " + subject + "\n\n" + body);
                return "emailsent";
            }
            catch (IOException) { return "EmailErrorMessage"; }
        }

        List<T> Page<T>(IEnumerable<T> all, Dictionary<string, string> f)
        {
            int per = Math.Max(1, settings.uploadsperpage);
            return all.Skip((Math.Max(1, Int(f, "pageno")) - 1) * per).Take(per).ToList();
        }

        string Pages(int count)
        {
            int per = Math.Max(1, settings.uploadsperpage);
            return Records(Enumerable.Range(1, (count + per - 1) / per).Select(n => new PageNumber { pagenum = n }));
        }

        string Records<T>(IEnumerable<T> records) => JsonSerializer.Serialize(new RecordList<T> { records = records.ToList() }, json);

        /// <summary>"0", a Unix time, or the "dd/MM/yyyy H:mm:ss" text that the licence form shows and posts back.</summary>
        static int UnixTime(string text)
        {
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int seconds)) return seconds;
            if (DateTime.TryParseExact(text, "dd/MM/yyyy H:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d))
                return (int)(d - new DateTime(1970, 1, 1)).TotalSeconds;
            return 0;
        }

        static string Text(Dictionary<string, string> f, string name) => f.TryGetValue(name, out string v) ? v : "";

        static int Int(Dictionary<string, string> f, string name) =>
            long.TryParse(Text(f, name).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long v) ? (int)v : 0;

        static float Float(Dictionary<string, string> f, string name) =>
            float.TryParse(Text(f, name).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 0f;

        /// <summary>The query and the posted form, url-encoded or multipart.</summary>
        static Dictionary<string, string> ReadForm(HttpListenerRequest rq)
        {
            var f = new Dictionary<string, string>();
            UrlEncoded(rq.Url.Query.TrimStart('?'), f);
            if (!rq.HasEntityBody) return f;
            string body;
            using (var reader = new StreamReader(rq.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            string type = rq.ContentType ?? "";
            int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (!type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) || b < 0)
            {
                UrlEncoded(body, f);
                return f;
            }
            string boundary = "--" + type.Substring(b + 9).Split(';')[0].Trim().Trim('"');
            foreach (string part in body.Split(boundary))
            {
                int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                int n = part.IndexOf(" name=", StringComparison.Ordinal);
                if (split < 0 || n < 0 || n > split) continue;
                string name = part.Substring(n + 6, part.IndexOfAny(new[] { ';', '\r' }, n) - n - 6).Trim('"');
                string value = part.Substring(split + 4);
                f[name] = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
            }
            return f;
        }

        static void UrlEncoded(string text, Dictionary<string, string> f)
        {
            foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                f[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
        }

        // The answer shapes, field for field those of 001_LMPvariables/src/LMP_variables.
        class RecordList<T> { public List<T> records; }
        class PageNumber { public int pagenum; }
        class Product { public int id; public string product = "", description = ""; public int active, isSub, SubT; public float price, discount; }
        class User { public int id; public string username = "", password = "", email = ""; public int active; }
        class Group { public int role_id; public string role_name = ""; }
        class GroupList { public List<Group> groups; }
        class License
        {
            public int id, prodID;
            public string productname = "";
            public int uid;
            public string username = "", license = "";
            public int active, isSub, SubT, startDate, endDate, lastChecked, isMultiUser, MaxMultiUser, isoldformat;
            public string trans_id = "";
            public int MultiUserCount;
        }
        class MultiUser { public int id; public string username = "", password = ""; public int active; public string license = ""; [JsonIgnore] public int lid; }
        class Param { public int id, role_id, perm_id, haspermissions; public string perm_desc = "", perm_var = "", description = ""; [JsonIgnore] public int title; }
        class ParamList { public List<Param> perams; }
        class Title { public int id; public string permission_title = ""; public int permission_id, istitle; public ParamList perams; }
        class TitleList { public List<Title> titles; }
        class GroupPermissions { public int role_id; public string role_name = ""; public TitleList permissiontitles; }
        class StartRecords
        {
            public Settings settings;
            public List<Group> groups = new List<Group>();
            public List<Product> products = new List<Product>();
            public List<User> users = new List<User>();
            public List<License> licenses = new List<License>();
            public List<MultiUser> multiusers = new List<MultiUser>();
        }
        class Settings
        {
            public int id = 1;
            public string fromemail = "licences@localhost", emailMessage = "Here are the details of your licence.",
                emailmultiusermessage = "Here are the login details of your licence.", secretKey = "";
            public int uploadsperpage = 10, default_group = 2;
            public GroupList group_Array;
            public string siteURL = "", sitename = "Licence site", filetypes = "", imagetypes = "", currencysymbol = "$";
            public int taxfee;
            public string paypal_currency_code = "USD", paypal_shopping_url = "", paypal_cancel_return = "", paypal_return = "";
            public bool paypal_live_sandbox;
            public string paypal_business_email = "";
            public bool use_paypal, use_stripe;
            public string stripe_currency_code = "usd", stripe_publishable_key = "", stripe_secret_key = "", site_logo = "", admin_api_key = "", message = "";
        }
    }

    static class Program
    {
        /// <summary>LmpSite [port] [outbox folder] [admin key]: serves until stdin closes or Ctrl+C.</summary>
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 0;
            string outbox = args.Length > 1 ? args[1] : "outbox";
            string key = args.Length > 2 ? args[2] : Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            using (var site = Site.Start(port, outbox, key))
            {
                Console.WriteLine(site.BaseUrl);
                Console.WriteLine("outbox " + Path.GetFullPath(outbox) + ", admin key " + key);
                var done = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
                new Thread(() => { while (Console.In.ReadLine() != null) { } done.Set(); }) { IsBackground = true }.Start();
                done.Wait();
            }
        }
    }
}
