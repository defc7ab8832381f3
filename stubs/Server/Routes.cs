// Stands in for the app's web service: the api/ paths the app calls, answered from ServerData (JSON in the app's PascalCase property names).
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server
{
    // The app's DataAccess.ResponseSet; unset numbers stay -1 as there.
    public class ResponseSet
    {
        public bool BooleanValue { get; set; }
        public int Int32Value { get; set; } = -1;
        public short Int16Value { get; set; } = -1;
        public long Int64Value { get; set; } = -1;
        public decimal DecimalValue { get; set; } = -1;
        public string StringValue { get; set; } = "";
        public string ErrorDescription { get; set; } = "";
        public string ExecuteTime { get; set; } = "";
        public DateTime DateTimeValue { get; set; } = DateTime.Today;
        public int ID { get; set; }
    }

    public static partial class Routes
    {
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions { PropertyNamingPolicy = null, PropertyNameCaseInsensitive = true };

        static string Q(HttpRequest r, string name) => r.Query[name].ToString();

        public static string DeviceOf(HttpRequest request)
        {
            var device = ServerData.Credentials(request).Device;
            return string.IsNullOrEmpty(device) ? Q(request, "deviceId") : device;
        }

        static IResult Ok(object value) => Results.Json(value, Json);
        static IResult Done(bool ok, string error = "", string text = "") => Ok(new ResponseSet { BooleanValue = ok, ErrorDescription = error, StringValue = text });
        static IResult Unauthorized() => Results.Json(new ResponseSet { ErrorDescription = "Unauthorized: the user code or password is not valid." }, Json, statusCode: 401);

        static JsonObject Lookup(IEnumerable<JsonNode> rows, string error = "")
        {
            var list = new JsonArray(rows.ToArray());
            return new JsonObject { ["ErrorDescription"] = error, ["RecordList"] = list, ["TotalCount"] = list.Count, ["CurrentPage"] = 1 };
        }

        static WebApplication App;
        static ServerData Data;

        // Paths several jobs share, answered by the job whose transaction code (ExtensionMethod.TransactionCode)
        // the request names: each Map<Job> adds its handler here, e.g. Proceeds[75] = (r, user) => ...
        // GET api/Populate/ProceedManufacturingTransactions?tranCode&companyCode and
        // GET api/Delete/{companyCode}/DeleteMFRecord?userID&tranCode&headerKey&detailKey.
        static readonly Dictionary<int, Func<HttpRequest, JsonObject, IResult>> Proceeds = new Dictionary<int, Func<HttpRequest, JsonObject, IResult>>();
        static readonly Dictionary<int, Func<HttpRequest, JsonObject, IResult>> DeleteRecords = new Dictionary<int, Func<HttpRequest, JsonObject, IResult>>();

        static IResult ByTranCode(Dictionary<int, Func<HttpRequest, JsonObject, IResult>> handlers, HttpRequest r, JsonObject user) =>
            int.TryParse(Q(r, "tranCode"), out var code) && handlers.TryGetValue(code, out var handler) ? handler(r, user) : Done(false, $"Unknown transaction code {Q(r, "tranCode")}.");

        // Every handler runs under the data lock; they are short and do no I/O.
        static void Get(string path, Func<HttpRequest, IResult> handler) =>
            App.MapGet(path, (HttpRequest r) => { lock (Data) { Data.UpdateRunning(); return handler(r); } });

        // Paths that act for a user: the Basic token must name an active user with the right password.
        static void GetForUser(string path, Func<HttpRequest, JsonObject, IResult> handler) =>
            Get(path, r => Data.AuthorizedUser(r) is JsonObject user ? handler(r, user) : Unauthorized());

        // A POST whose JSON body (null when absent or not JSON) is handed on with the authorized user.
        static void PostForUser(string path, Func<HttpRequest, JsonNode, JsonObject, IResult> handler) =>
            App.MapPost(path, async (HttpRequest r) =>
            {
                JsonNode body = null;
                try
                {
                    body = await JsonNode.ParseAsync(r.Body);
                }
                catch (JsonException)
                {
                }
                lock (Data)
                {
                    Data.UpdateRunning();
                    return Data.AuthorizedUser(r) is JsonObject user ? handler(r, body, user) : Unauthorized();
                }
            });

        // Each job's paths live in a file of their own.
        static partial void MapTime(ServerData data);
        static partial void MapLabor(ServerData data);
        static partial void MapStatus(ServerData data);
        static partial void MapMaterialIssue(ServerData data);
        static partial void MapCompletion(ServerData data);
        static partial void MapMessaging(ServerData data);
        static partial void MapSync(ServerData data);

        public static void Map(WebApplication app, ServerData data, int port)
        {
            App = app;
            Data = data;
            MapTime(data);
            MapLabor(data);
            MapStatus(data);
            MapMaterialIssue(data);
            MapCompletion(data);
            MapMessaging(data);
            MapSync(data);
            SignalR.Map(app, data);
            GetForUser("/api/Populate/ProceedManufacturingTransactions", (r, user) => ByTranCode(Proceeds, r, user));
            GetForUser("/api/Delete/{companyCode}/DeleteMFRecord", (r, user) => ByTranCode(DeleteRecords, r, user));

            #region Start-up and Settings

            Get("/api/Ping/GetPingSimple", r =>
            {
                if (data.UpdateRunning())
                {
                    return Results.Json(new ResponseSet { ErrorDescription = "The service is being updated." }, Json, statusCode: 503);
                }
                r.HttpContext.Response.Headers["connectit"] = data.Version;
                r.HttpContext.Response.Headers["enablelogging"] = ((bool?)data.Service["EnableLogging"] ?? false).ToString();
                return Done(true);
            });

            Get("/api/MFSetup/Get", r =>
            {
                var deviceId = Q(r, "deviceId");
                if (deviceId == "")
                {
                    return Results.Json(new JsonObject { ["CustomerId"] = 0, ["ErrorDescription"] = "A device id is required." }, Json, statusCode: 400);
                }
                var device = data.RecordDevice(deviceId);
                try
                {
                    device["Address"] = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(Q(r, "address")));
                }
                catch (FormatException)
                {
                }
                var setup = new JsonObject();
                foreach (var key in new[] { "CustomerId", "CustomerCode", "SageVersion", "EnableLogging", "EnableSync100", "UseOfflineMode", "IsEnterprise", "MessageForUser", "Modifications" })
                {
                    setup[key] = data.Setup[key]?.DeepClone();
                }
                setup["Companies"] = new JsonArray(data.Rows("Companies").Select(c => c.DeepClone()).ToArray());
                setup["Warehouses"] = new JsonArray(data.Rows("Warehouses").Select(w => w.DeepClone()).ToArray());
                setup["Users"] = new JsonArray(data.ActiveUsers().Select(u => (JsonNode)data.UserForApp(u)).ToArray());
                setup["Devices"] = data.DevicesForApp();
                setup["ErrorDescription"] = "";
                return Ok(setup);
            });

            app.MapPost("/api/WMSSetup/UpdateDeviceInfo", async (HttpRequest r) =>
            {
                JsonObject info = null;
                try
                {
                    info = await JsonNode.ParseAsync(r.Body) as JsonObject;
                }
                catch (JsonException)
                {
                }
                lock (data)
                {
                    var device = data.RecordDevice(Q(r, "deviceid"));
                    foreach (var key in new[] { "Manufacturing100Version", "OS" })
                    {
                        var value = info?.FirstOrDefault(p => ServerData.Same(p.Key, key)).Value;
                        if (value != null)
                        {
                            device[key] = value.ToString();
                        }
                    }
                }
                return Results.Ok();
            });

            Get("/api/Test/Get", r =>
            {
                var memory = GC.GetGCMemoryInfo();
                var process = System.Diagnostics.Process.GetCurrentProcess();
                var busy = process.TotalProcessorTime.TotalMilliseconds / (DateTime.Now - process.StartTime).TotalMilliseconds / Environment.ProcessorCount;
                return Ok(new JsonObject
                {
                    ["ConnectItVersion"] = data.Version,
                    ["MASVersion"] = ServerData.Str(data.Setup, "SageVersion"),
                    ["PortalCompanyCount"] = $"Portal Companies: {data.Rows("Companies").Count()}",
                    ["CurrentDateTime"] = DateTime.Now,
                    ["Is_x64"] = Environment.Is64BitOperatingSystem,
                    ["CPUCount"] = Environment.ProcessorCount,
                    ["CPU_Usage"] = $"CPU Usage: {busy:P0}",
                    ["Total_Machine_Memory"] = $"Total Memory: {memory.TotalAvailableMemoryBytes / 1048576} MB",
                    ["Available_RAM"] = $"Available RAM: {(memory.TotalAvailableMemoryBytes - memory.MemoryLoadBytes) / 1048576} MB",
                });
            });

            // The Settings speed test: a download of mb megabytes, and an upload answered with its size in bytes
            // (DecimalValue) and the milliseconds it took to read (Int64Value).
            App.MapGet("/api/test/getspeedtestfile", (HttpRequest r) =>
            {
                var bytes = new byte[(int.TryParse(Q(r, "mb"), out var mb) ? mb : 1) * 1048576];
                Random.Shared.NextBytes(bytes);
                return Results.Bytes(bytes, "application/octet-stream");
            });
            App.MapPost("/api/test/PostSpeedTestFile", async (HttpRequest r) =>
            {
                // The app uploads what it downloaded last: up to 50 MB, more than Kestrel's default limit.
                r.HttpContext.Features.Get<Microsoft.AspNetCore.Http.Features.IHttpMaxRequestBodySizeFeature>().MaxRequestBodySize = null;
                var watch = System.Diagnostics.Stopwatch.StartNew();
                var buffer = new byte[81920];
                long size = 0;
                for (int read; (read = await r.Body.ReadAsync(buffer)) > 0;)
                {
                    size += read;
                }
                return Ok(new ResponseSet { BooleanValue = true, DecimalValue = size, Int64Value = Math.Max(1, watch.ElapsedMilliseconds) });
            });

            #endregion

            #region Login and logout

            Get("/api/LoginMFUser/Get", r =>
            {
                var user = data.User(Q(r, "userid"));
                if (user == null || !((bool?)user["Active"] ?? true))
                {
                    return Ok(Lookup(Array.Empty<JsonNode>()));
                }
                return Ok(Lookup(new JsonNode[] { data.UserForApp(user) }));
            });

            // The ERP user kind stands in the path ({erp}); the warning names it the same way.
            GetForUser("/api/WMSLogin/Logon{erp}User", (r, user) =>
            {
                var deviceId = Q(r, "deviceID");
                var companyCode = Q(r, "companyCode");
                var company = data.Company(companyCode);
                if (!ServerData.Same(ServerData.Str(user, "UserCode"), Q(r, "userID")))
                {
                    return Done(false, $"The logon is for user {Q(r, "userID")}, but the request comes from user {ServerData.Str(user, "UserCode")}.");
                }
                if (company == null || !data.ProfileHasCompany(user, companyCode))
                {
                    return Done(false, $"Company {companyCode} is not available to user {ServerData.Str(user, "UserCode")}.");
                }
                if ((bool?)company["ExternalAccessDenied"] == true)
                {
                    return Done(false, $"External access is disabled for company {companyCode}.");
                }
                var logon = data.LogonOf(ServerData.Str(user, "UserCode"));
                if (logon != null && !ServerData.Same(ServerData.Str(logon, "DeviceId"), deviceId))
                {
                    return Done(true, "", $"This {r.RouteValues["erp"]} User is already logged on Device {ServerData.Str(logon, "DeviceId")}. Do you want to log it off there and continue on this device?");
                }
                data.SetLogon(ServerData.Str(user, "UserCode"), deviceId, companyCode);
                r.HttpContext.Response.Headers["session-id"] = data.NewSession(deviceId);
                return Done(true);
            });

            GetForUser("/api/WMSLogin/ReassignUserDevice", (r, user) =>
            {
                var companyCode = Q(r, "companyCode2");
                if (data.Company(companyCode) == null || !data.ProfileHasCompany(user, companyCode))
                {
                    return Done(false, $"Company {companyCode} is not available to user {ServerData.Str(user, "UserCode")}.");
                }
                var logon = data.LogonOf(ServerData.Str(user, "UserCode"));
                if (logon != null)
                {
                    data.EndSession(ServerData.Str(logon, "DeviceId"));
                }
                data.SetLogon(ServerData.Str(user, "UserCode"), Q(r, "deviceID"), companyCode);
                r.HttpContext.Response.Headers["session-id"] = data.NewSession(Q(r, "deviceID"));
                return Done(true);
            });

            GetForUser("/api/WMSLogin/LogOff{erp}User", (r, user) =>
            {
                var logon = data.LogonOf(Q(r, "userID"));
                if (logon == null || !ServerData.Same(ServerData.Str(logon, "DeviceId"), Q(r, "deviceID")))
                {
                    return Done(false, $"User {Q(r, "userID")} is not logged on device {Q(r, "deviceID")}.");
                }
                data.RemoveLogon(logon);
                data.EndSession(Q(r, "deviceID"));
                return Done(true);
            });

            GetForUser("/api/WMSLogin/GetUpdatedMultiBinStatus4Warehouse", (r, user) =>
            {
                var codes = Q(r, "warehouseList").Split(',').Select(c => c.Trim().Trim('\'')).ToList();
                var rows = data.Rows("Warehouses")
                    .Where(w => ServerData.Same(ServerData.Str(w, "CompanyERPCode"), Q(r, "companyCode")) && codes.Contains(ServerData.Str(w, "ERPCode")))
                    .Select(w => (JsonNode)new JsonObject
                    {
                        ["ERPCode"] = ServerData.Str(w, "ERPCode"),
                        ["CompanyERPCode"] = ServerData.Str(w, "CompanyERPCode"),
                        ["Name"] = ServerData.Str(w, "Name"),
                        ["IsMultiBin"] = (bool?)w["IsMultiBin"] ?? false,
                    });
                return Ok(Lookup(rows));
            });

            #endregion

            #region Import status and the In Process review (stored posts)

            GetForUser("/api/Utilities/GetUserImportStatus", (r, user) =>
            {
                var userCode = Q(r, "userId");
                var companyCode = Q(r, "companyCode");
                return Ok(new ResponseSet
                {
                    BooleanValue = true,
                    Int32Value = data.Posts.For(companyCode, userCode).Count(),
                    Int64Value = data.Posts.For(companyCode, userCode, "Rejected").Count(),
                });
            });

            // A job's own transactions: Int32Value still waiting, Int64Value rejected (EvtetroApplication.CheckTranStatus).
            GetForUser("/api/Utilities/GetUserTranImportStatus", (r, user) =>
            {
                if (!int.TryParse(Q(r, "tranCode"), out var tranCode))
                {
                    return Done(false, $"Unknown transaction code {Q(r, "tranCode")}.");
                }
                return Ok(new ResponseSet
                {
                    BooleanValue = true,
                    Int32Value = data.Posts.For(Q(r, "companyCode"), Q(r, "userId"), tranCode: tranCode).Count(),
                    Int64Value = data.Posts.For(Q(r, "companyCode"), Q(r, "userId"), "Rejected", tranCode).Count(),
                });
            });

            // The employee lookup the labor, status and time jobs share: the company's employees whose
            // number ("DD-NNNN" or without the dash) or name holds the filter.
            GetForUser("/api/LaborEntry/{companyCode}/EmployeeNumberLookup", (r, user) =>
            {
                var filter = Q(r, "filter").Trim();
                var rows = data.Rows("Employees")
                    .Where(e => ServerData.Same(ServerData.Str(e, "CompanyCode"), r.RouteValues["companyCode"]?.ToString()))
                    .Where(e => filter == "" || new[]
                    {
                        $"{ServerData.Str(e, "DepartmentNumber")}-{ServerData.Str(e, "EmployeeNumber")}",
                        ServerData.Str(e, "DepartmentNumber") + ServerData.Str(e, "EmployeeNumber"),
                        ServerData.Str(e, "EmployeeFirstName"),
                        ServerData.Str(e, "EmployeeLastName"),
                    }.Any(t => t.Contains(filter, StringComparison.OrdinalIgnoreCase)))
                    .Select(e => e.DeepClone());
                return Ok(Lookup(rows));
            });

            GetForUser("/api/Utilities/GetTotalMFTransactionInProcess", (r, user) =>
            {
                var rows = data.Posts.For(Q(r, "companyCode"), ServerData.Str(user, "UserCode"))
                    .GroupBy(p => p.TranCode)
                    .OrderBy(g => g.Key)
                    .Select(g => (JsonNode)new JsonObject
                    {
                        ["TransactionCode"] = g.Key,
                        ["TransactionName"] = TransactionName(data, g.Key),
                        ["TransactionCount"] = g.Count(),
                    });
                return Ok(Lookup(rows));
            });

            GetForUser("/api/Utilities/GetMFTransactionInProcessByCode", (r, user) =>
            {
                if (!int.TryParse(Q(r, "tranCode"), out var tranCode))
                {
                    return Ok(Lookup(Array.Empty<JsonNode>(), $"Unknown transaction code {Q(r, "tranCode")}."));
                }
                var companyCode = Q(r, "companyCode");
                var rows = data.Posts.For(companyCode, ServerData.Str(user, "UserCode"), tranCode: tranCode)
                    .GroupBy(p => p.EmployeeNo ?? "")
                    .OrderBy(g => g.Key)
                    .Select(g =>
                    {
                        var employee = data.Find("Employees", "EmployeeNumber", g.Key, companyCode) ?? FindEmployee(data, companyCode, g.Key);
                        return (JsonNode)new JsonObject
                        {
                            ["EmployeeNo"] = g.Key,
                            ["UDF_3"] = ServerData.Str(employee, "EmployeeLastName"),
                            ["UDF_2"] = ServerData.Str(employee, "EmployeeFirstName"),
                            ["TransactionCode"] = tranCode,
                            ["TransactionCount"] = g.Count(),
                        };
                    });
                return Ok(Lookup(rows));
            });

            GetForUser("/api/Utilities/GetMFTransactionInProcessByEmployee", (r, user) =>
            {
                if (!int.TryParse(Q(r, "tranCode"), out var tranCode))
                {
                    return Ok(Lookup(Array.Empty<JsonNode>(), $"Unknown transaction code {Q(r, "tranCode")}."));
                }
                var rows = data.Posts.For(Q(r, "companyCode"), ServerData.Str(user, "UserCode"), tranCode: tranCode)
                    .Where(p => ServerData.Same(p.EmployeeNo, Q(r, "employeeNo")))
                    .OrderBy(p => p.Id)
                    .Select(p => (JsonNode)InProcessRow(p));
                return Ok(Lookup(rows));
            });

            #endregion

            #region The service's update and restore (ServiceUpdate, and the app's own update check)

            Get("/api/Update/Get", r =>
            {
                var product = Q(r, "product");
                var update = data.UpdateFor(product);
                if (update == null)
                {
                    return Ok(new JsonObject { ["RecordList"] = new JsonArray(), ["ErrorDescription"] = $"No updates are published for {product}." });
                }
                var isService = ServerData.Same(product, ServerData.Str(data.Service, "Product"));
                var installed = isService ? data.Version : Q(r, "version");
                var offered = ServerData.Str(update, "version");
                var newer = Newer(offered, installed);
                var manifest = new JsonObject
                {
                    ["productid"] = product,
                    ["version"] = newer ? offered : installed,
                    ["customercode"] = data.CustomerCode,
                    ["machine"] = ServerData.Str(data.Service, "MachineName"),
                    ["downloadtime"] = DateTime.Now,
                    ["downloaduri"] = newer ? $"https://{r.Host}/updates/{product}/{offered}" : "",
                    ["nextcheck"] = DateTime.Now.AddDays(1),
                    ["whatsnew"] = ServerData.Str(update, "whatsnew"),
                    ["releasedate"] = update["releasedate"]?.DeepClone(),
                    ["LastVersion"] = isService ? ServerData.Str(data.Service, "PreviousVersion") : "",
                };
                return Ok(new JsonObject { ["RecordList"] = new JsonArray(manifest), ["TotalRecords"] = 1, ["ErrorDescription"] = "" });
            });

            Get("/api/Update/KickOffUpdate", r =>
            {
                var offered = ServerData.Str(data.UpdateFor(ServerData.Str(data.Service, "Product")), "version");
                if (data.UpdateRunning())
                {
                    return Done(false, "An update is already running.");
                }
                if (!Newer(offered, data.Version))
                {
                    return Done(false, $"Version {data.Version} is already current.");
                }
                data.StartUpdate(offered, data.Version);
                return Done(true, "", offered);
            });

            Get("/api/Update/KickOffRestore", r =>
            {
                var previous = ServerData.Str(data.Service, "PreviousVersion");
                if (data.UpdateRunning())
                {
                    return Done(false, "An update is already running.");
                }
                if (previous == "")
                {
                    return Done(false, "There is no previous version to restore.");
                }
                data.StartUpdate(previous, "");
                return Done(true, "", previous);
            });

            Get("/api/Update/CheckUpdateStatus", r => Done(data.UpdateRunning()));

            #endregion
        }

        // A post under the names the app's in-process detail (DelItemLookupFull) reads: start and end in
        // UDF_1/UDF_2 (an open end is DateTime.MinValue), a completion's "is complete" and costing method in UDF_1/UDF_2.
        static JsonObject InProcessRow(StoredPost post)
        {
            var header = post.Header;
            string Text(string name) => ServerData.Str(header, name);
            var timed = post.TranCode == TimeCardCode || post.TranCode == LaborCode;
            return new JsonObject
            {
                ["ID"] = post.Id.ToString(),
                ["EmployeeNo"] = post.EmployeeNo,
                ["TransactionCode"] = post.TranCode,
                ["TransactionCount"] = Math.Max(1, post.Details.Count),
                ["TransactionDate"] = Text("TransactionDate") == "" ? post.Created.ToString("s") : Text("TransactionDate"),
                ["SalesOrderNo"] = Text(post.TranCode == LaborCode ? "SalesOrderNo" : "SONumber"),
                ["WorkTicketNo"] = Text("WTNumber"),
                ["WorkTicketStep"] = Text("WTStep"),
                ["ItemCode"] = Text("ItemCode"),
                ["TransactionUnitOfMeasure"] = Text("UOM"),
                ["TransactionQuantity"] = header[timed ? "QtyCompleted" : "Qty"]?.DeepClone() ?? 0,
                ["DepartmentWorkedIn"] = Text("DepartmentNumber"),
                ["WorkCenter"] = Text("WorkCenter"),
                ["ActivityCode"] = Text("ActivityCode"),
                ["StatusCode"] = Text("StatusCode"),
                ["Comment"] = Text("Comment"),
                ["UDF_1"] = timed ? Text("StartDateTime") : Text("IsCompleted"),
                ["UDF_2"] = !timed ? Text("CostingMethod") : Text("EndDateTime") == "" ? DateTime.MinValue.ToString("s") : Text("EndDateTime"),
            };
        }

        static string TransactionName(ServerData data, int tranCode)
        {
            var row = data.Rows("TransactionCodes").FirstOrDefault(t => (int)t["TransactionCode"] == tranCode);
            return row == null ? $"Transaction {tranCode}" : ServerData.Str(row, "TransactionName");
        }

        static bool Newer(string offered, string installed)
        {
            return Version.TryParse(offered, out var a) && (!Version.TryParse(installed, out var b) || a > b);
        }
    }
}
