// Stands in for the app's web service: its data (loaded from data.json at every start, changed in memory only), devices, logons, sessions and the service's own version.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Server
{
    public class ServerData
    {
        public JsonObject Root { get; private set; }
        public PostStore Posts { get; } = new PostStore();

        readonly Dictionary<string, string> _sessions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        string _updateTo;
        string _updateFrom;
        DateTime _updateDoneAt;

        public static ServerData Load(string path, bool olderVersion)
        {
            var data = new ServerData { Root = JsonNode.Parse(File.ReadAllText(path)).AsObject() };
            if (olderVersion)
            {
                data.Setup["SageVersion"] = Str(data.Setup, "OlderVersion");
            }
            // Posts already waiting at start (empty in data.json; a test data file can fill it).
            foreach (var row in data.Rows("Posts"))
            {
                var post = data.Posts.Add(Str(row, "CompanyCode"), Str(row, "UserCode"), (int)row["TranCode"], row["Header"].DeepClone().AsObject(),
                    row["Details"]?.AsArray().Select(d => d.DeepClone().AsObject()));
                post.Status = Str(row, "Status") == "" ? post.Status : Str(row, "Status");
                post.Error = Str(row, "Error");
            }
            return data;
        }

        public JsonObject Setup => Root["Setup"].AsObject();
        public JsonObject Service => Root["Service"].AsObject();
        public string CustomerCode => Str(Setup, "CustomerCode");

        public static string Str(JsonNode row, string key) => row?[key]?.ToString() ?? "";
        public static bool Same(string a, string b) => string.Equals(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase);

        public IEnumerable<JsonObject> Rows(string section)
        {
            if (Root[section] is not JsonArray rows)
            {
                Root[section] = rows = new JsonArray();
            }
            return rows.OfType<JsonObject>();
        }

        public void AddRow(string section, JsonObject row)
        {
            Rows(section);
            Root[section].AsArray().Add(row);
        }

        public JsonObject Find(string section, string key, string value, string companyCode = null)
        {
            return Rows(section).FirstOrDefault(r => Same(Str(r, key), value) && (companyCode == null || Same(Str(r, "CompanyCode"), companyCode)));
        }

        public JsonObject User(string userCode) => Find("Users", "UserCode", userCode);
        public JsonObject Company(string code) => Find("Companies", "ERPCode", code);

        #region Users and profiles as the app reads them (MFSetup, MFUser, MFProfile)

        public JsonObject Profile(int profileId)
        {
            var profile = Rows("Profiles").FirstOrDefault(p => (int)p["ProfileId"] == profileId)?.DeepClone().AsObject();
            if (profile == null)
            {
                return null;
            }
            var companies = new JsonArray();
            foreach (var c in profile["Companies"]?.AsArray() ?? new JsonArray())
            {
                var company = Company(Str(c, "ERPCode"));
                if (company != null)
                {
                    companies.Add(company.DeepClone());
                }
            }
            var warehouses = new JsonArray();
            foreach (var w in profile["Warehouses"]?.AsArray() ?? new JsonArray())
            {
                var warehouse = Rows("Warehouses").FirstOrDefault(r => Str(r, "CompanyERPCode") == Str(w, "CompanyERPCode") && Str(r, "ERPCode") == Str(w, "ERPCode"));
                if (warehouse != null)
                {
                    warehouses.Add(warehouse.DeepClone());
                }
            }
            profile["ID"] = profileId;
            profile["Companies"] = companies;
            profile["Warehouses"] = warehouses;
            return profile;
        }

        public JsonObject UserForApp(JsonObject user)
        {
            var result = user.DeepClone().AsObject();
            result["ID"] = Str(user, "UserCode");
            result["CompanyCode"] = Str(user, "DefaultCompanyCode");
            result["MFProfile"] = Profile((int)user["ProfileId"]);
            result["CompanyModifications"] = Setup["Modifications"]?.DeepClone() ?? new JsonArray();
            return result;
        }

        public IEnumerable<JsonObject> ActiveUsers() => Rows("Users").Where(u => (bool?)u["Active"] ?? true);

        public bool ProfileHasCompany(JsonObject user, string companyCode)
        {
            var profile = Rows("Profiles").FirstOrDefault(p => (int)p["ProfileId"] == (int)user["ProfileId"]);
            return profile?["Companies"]?.AsArray().Any(c => Same(Str(c, "ERPCode"), companyCode)) == true;
        }

        #endregion

        #region Passwords and the Basic token user:password:deviceId

        public static bool VerifyPassword(string password, string stored)
        {
            var parts = stored.Split(':');
            if (parts.Length != 3 || !int.TryParse(parts[0], out var iterations))
            {
                return false;
            }
            var salt = Convert.FromBase64String(parts[1]);
            var hash = Convert.FromBase64String(parts[2]);
            var test = Rfc2898DeriveBytes.Pbkdf2(password ?? "", salt, iterations, HashAlgorithmName.SHA1, hash.Length);
            return CryptographicOperations.FixedTimeEquals(hash, test);
        }

        public static (string User, string Password, string Device) Credentials(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return ("", "", "");
            }
            string raw;
            try
            {
                raw = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return ("", "", "");
            }
            int first = raw.IndexOf(':'), last = raw.LastIndexOf(':');
            if (first < 0 || first == last)
            {
                return (first < 0 ? raw : raw.Substring(0, first), first < 0 ? "" : raw.Substring(first + 1), "");
            }
            return (raw.Substring(0, first), raw.Substring(first + 1, last - first - 1), raw.Substring(last + 1));
        }

        // The active user whose password the token carries, or null.
        public JsonObject AuthorizedUser(HttpRequest request)
        {
            var (userCode, password, _) = Credentials(request);
            var user = User(userCode);
            if (user == null || !((bool?)user["Active"] ?? true) || !VerifyPassword(password, Str(user, "Password")))
            {
                return null;
            }
            return user;
        }

        #endregion

        #region Devices, logons and sessions

        public JsonObject RecordDevice(string deviceId)
        {
            var device = Find("Devices", "DeviceKey", deviceId);
            if (device == null)
            {
                device = new JsonObject { ["DeviceKey"] = deviceId, ["DeviceName"] = "" };
                AddRow("Devices", device);
            }
            device["LastSeen"] = DateTime.Now.ToString("s");
            return device;
        }

        public JsonArray DevicesForApp()
        {
            var list = new JsonArray();
            foreach (var d in Rows("Devices"))
            {
                list.Add(new JsonObject { ["DeviceKey"] = $"{Str(d, "DeviceKey")}-{CustomerCode}", ["DeviceName"] = Str(d, "DeviceName"), ["Active"] = true });
            }
            return list;
        }

        public JsonObject LogonOf(string userCode) => Find("Logons", "UserCode", userCode);

        public void SetLogon(string userCode, string deviceId, string companyCode)
        {
            var logon = LogonOf(userCode);
            if (logon == null)
            {
                logon = new JsonObject { ["UserCode"] = userCode.ToUpperInvariant() };
                AddRow("Logons", logon);
            }
            logon["DeviceId"] = deviceId;
            logon["CompanyCode"] = companyCode.ToUpperInvariant();
            logon["Since"] = DateTime.Now.ToString("s");
        }

        public void RemoveLogon(JsonObject logon) => Root["Logons"].AsArray().Remove(logon);

        public string SessionFor(string deviceId)
        {
            lock (this)
            {
                if (!_sessions.TryGetValue(deviceId ?? "", out var session))
                {
                    _sessions[deviceId ?? ""] = session = Guid.NewGuid().ToString("N");
                }
                return session;
            }
        }

        public string NewSession(string deviceId) => _sessions[deviceId ?? ""] = Guid.NewGuid().ToString("N");

        public void EndSession(string deviceId) => _sessions.Remove(deviceId ?? "");

        #endregion

        #region The service's version and its update / restore

        // Applies an update or restore whose time has come; true while one is still running.
        public bool UpdateRunning()
        {
            if (_updateTo != null && DateTime.Now >= _updateDoneAt)
            {
                Service["PreviousVersion"] = _updateFrom;
                Service["Version"] = _updateTo;
                _updateTo = null;
            }
            return _updateTo != null;
        }

        public string Version => Str(Service, "Version");

        public JsonObject UpdateFor(string product) => Find("Updates", "productid", product);

        public void StartUpdate(string toVersion, string keepAsPrevious)
        {
            _updateTo = toVersion;
            _updateFrom = keepAsPrevious;
            _updateDoneAt = DateTime.Now.AddSeconds((int?)Service["UpdateSeconds"] ?? 15);
        }

        #endregion
    }
}
