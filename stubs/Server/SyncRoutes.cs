// Stands in for the app's web service: the offline sync over the hub (Request100SyncFile builds a zip of Sync100Record entries from data.json, UploadCollectedData, DeleteSyncFile) and the package download api/RecordCount/Get.
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;

namespace Server
{
    public static partial class Routes
    {
        // A row as the server last built it: its row version (the Sync100Record ID), its entity JSON, and whether it is gone.
        class SyncRow
        {
            public long Version;
            public string Entity;
            public bool Deleted;
        }

        // Datasets the sync package carries: key, the request's row-id and load stamp names, the company's SyncType bit, and the rows.
        record SyncDataset(string Key, string RowIdName, string LoadName, int Bit, Func<ServerData, string, IEnumerable<JsonObject>> Rows);

        static readonly SyncDataset[] SyncDatasets =
        {
            new SyncDataset("item", "LastItemRowId", "LastItemLoad", 1, SyncItems),
            new SyncDataset("itemwarehouse", "LastItemWarehouseRowId", "LastItemWarehouseLoad", 1, SyncItemWarehouses),
            new SyncDataset("itemlotserial", "LastItemLotSerialRowId", "LastItemLotSerialLoad", 1, SyncItemLotSerials),
            new SyncDataset("pallet", "LastPalletRowId", "LastPalletLoad", 1, SyncPallets),
            new SyncDataset("unitofmeasure", "LastUnitOfMeasureRowId", "LastUnitOfMeasureLoad", 1, SyncUnits),
            new SyncDataset("multibin", "LastBinLocationRowId", "LastBinLoad", 2, SyncBins),
        };

        // The stamp names of Record100SyncRequest (Last{name}Load and Last{name}Sync).
        static readonly string[] SyncStampNames =
        {
            "Item", "AliasItem", "ItemWarehouse", "ItemLotSerial", "ItemFreeze", "Bin", "Pallet", "UnitOfMeasure", "SalesOrder",
            "SalesOrderItem", "OrderTier", "PurchaseOrder", "PurchaseOrderItem", "JobMaster", "CostCode", "GlAccount", "ProductLine", "InvoiceTier",
        };

        static readonly Dictionary<string, Dictionary<string, SyncRow>> SyncVersions = new Dictionary<string, Dictionary<string, SyncRow>>();
        static readonly Dictionary<string, byte[]> SyncFiles = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        static long _syncRowVersion;
        // When this server loaded its tables: a device that loaded before gets every dataset in full.
        static readonly long SyncLoadStamp = DateTimeOffset.Now.ToUnixTimeSeconds();

        static partial void MapSync(ServerData data)
        {
            // (deviceId, List<Record100SyncRequest>, forceUpdate): answers with the new stamps and the file name,
            // then reports the build and announces the file (or that it is empty) on the caller's connection.
            SignalR.On("Request100SyncFile", call =>
            {
                var deviceId = call.Str(0);
                var requests = call.Arg(1) as JsonArray ?? new JsonArray();
                var filename = $"sync_{deviceId}.zip";
                var progress = new List<string>();
                var answer = new JsonArray();
                var rowCount = 0;
                using var zipBytes = new MemoryStream();
                using (var zip = new ZipArchive(zipBytes, ZipArchiveMode.Create, true))
                {
                    foreach (var request in requests.OfType<JsonObject>())
                    {
                        var companyCode = ServerData.Str(request, "CompanyCode").ToUpperInvariant();
                        var company = data.Company(companyCode);
                        var record = request.DeepClone().AsObject();
                        if (company == null)
                        {
                            return new ResponseSet { ErrorDescription = $"Company {companyCode} is not set up for sync." };
                        }
                        var syncType = (int?)request["SyncType"] ?? 0;
                        foreach (var dataset in SyncDatasets.Where(d => (syncType & d.Bit) != 0))
                        {
                            var rows = SyncRowsFor(data, dataset, companyCode);
                            var full = ((long?)request[dataset.LoadName] ?? 0) < SyncLoadStamp;
                            var since = (long?)request[dataset.RowIdName] ?? 0;
                            var records = rows
                                .Where(p => full ? !p.Value.Deleted : p.Value.Version > since)
                                .OrderBy(p => p.Value.Version)
                                .Select(p => (JsonNode)new JsonObject { ["ID"] = p.Value.Version, ["Entity"] = p.Value.Entity, ["IsDeleteRow"] = p.Value.Deleted })
                                .ToArray();
                            if (records.Length == 0)
                            {
                                continue;
                            }
                            rowCount += records.Length;
                            progress.Add($"{companyCode}: {records.Length} {dataset.Key} rows{(full ? "" : " changed")}");
                            using var entry = new StreamWriter(zip.CreateEntry($"{dataset.Key}_0_{companyCode}.json").Open(), new UTF8Encoding(false));
                            entry.Write(new JsonArray(records).ToJsonString());
                        }
                        var now = DateTimeOffset.Now.ToUnixTimeSeconds();
                        foreach (var name in SyncStampNames)
                        {
                            record[$"Last{name}Load"] = SyncLoadStamp;
                            record[$"Last{name}Sync"] = now;
                        }
                        answer.Add(record);
                    }
                    using var list = new StreamWriter(zip.CreateEntry("responserecordlist.json").Open(), new UTF8Encoding(false));
                    list.Write(answer.ToJsonString());
                }

                SyncFiles.Remove(filename);
                if (rowCount > 0)
                {
                    SyncFiles[filename] = zipBytes.ToArray();
                }
                var connectionId = call.ConnectionId;
                Task.Run(async () =>
                {
                    await Task.Delay(300);
                    foreach (var text in progress)
                    {
                        SignalR.Call(connectionId, "BuildProgressMessage", $"Building sync file: {text}");
                    }
                    SignalR.Call(connectionId, rowCount > 0 ? "SyncFileIsReady" : "SyncFileWasEmpty", filename);
                });
                return new JsonObject
                {
                    ["BooleanValue"] = true,
                    ["StringValue"] = filename,
                    ["Int32Value"] = rowCount,
                    ["ErrorDescription"] = "",
                    ["RecordList"] = answer.DeepClone(),
                };
            });

            // The lines collected offline: stored per user and company as posts in process.
            SignalR.On("UploadCollectedData", call =>
            {
                var lines = (call.Arg(0) as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
                foreach (var line in lines)
                {
                    var userCode = ServerData.Str(line, "UserID");
                    var companyCode = ServerData.Str(line, "CompanyCode");
                    if (data.User(userCode) == null || data.Company(companyCode) == null)
                    {
                        return new ResponseSet { ErrorDescription = $"Line {ServerData.Str(line, "ID")}: user {userCode} or company {companyCode} is unknown." };
                    }
                }
                foreach (var line in lines)
                {
                    data.Posts.Add(ServerData.Str(line, "CompanyCode"), ServerData.Str(line, "UserID"), (int?)line["BCTransactionCode"] ?? 0, line.DeepClone().AsObject());
                }
                return new ResponseSet { BooleanValue = true, Int32Value = lines.Count };
            });

            SignalR.On("DeleteSyncFile", call => SyncFiles.Remove(call.Str(0)));

            // The package, served once.
            GetForUser("/api/RecordCount/Get", (r, user) =>
            {
                var filename = Q(r, "fileName");
                if (!SyncFiles.Remove(filename, out var bytes))
                {
                    return Results.Json(new ResponseSet { ErrorDescription = $"The sync file {filename} does not exist." }, Json, statusCode: 404);
                }
                return Results.File(bytes, "application/zip", filename);
            });
        }

        // The dataset's rows for a company with their row versions: a row whose entity changed since the last build gets a new
        // version, and a row that is gone stays as a deleted row with a new version.
        static Dictionary<string, SyncRow> SyncRowsFor(ServerData data, SyncDataset dataset, string companyCode)
        {
            var key = $"{companyCode}|{dataset.Key}";
            if (!SyncVersions.TryGetValue(key, out var known))
            {
                SyncVersions[key] = known = new Dictionary<string, SyncRow>();
            }
            var current = dataset.Rows(data, companyCode).ToDictionary(e => ServerData.Str(e, "ID"), e => e.ToJsonString());
            foreach (var (id, entity) in current)
            {
                if (!known.TryGetValue(id, out var row) || row.Deleted || row.Entity != entity)
                {
                    known[id] = new SyncRow { Version = ++_syncRowVersion, Entity = entity };
                }
            }
            foreach (var (id, row) in known.Where(p => !p.Value.Deleted && !current.ContainsKey(p.Key)).ToList())
            {
                known[id] = new SyncRow { Version = ++_syncRowVersion, Entity = row.Entity, Deleted = true };
            }
            return known;
        }

        static IEnumerable<JsonObject> SyncCompanyRows(ServerData data, string section, string companyCode) =>
            data.Rows(section).Where(r => ServerData.Same(ServerData.Str(r, "CompanyCode"), companyCode));

        static decimal SyncNum(JsonNode row, string key) => (decimal?)row?[key] ?? 0;

        static IEnumerable<JsonObject> SyncItems(ServerData data, string companyCode) =>
            SyncCompanyRows(data, "Items", companyCode).Select(i => new JsonObject
            {
                ["ID"] = $"{companyCode}||{ServerData.Str(i, "ItemCode")}",
                ["CompanyCode"] = companyCode,
                ["ItemCode"] = ServerData.Str(i, "ItemCode"),
                ["ItemCodeDesc"] = ServerData.Str(i, "ItemDescription"),
                ["Valuation"] = ServerData.Str(i, "Valuation"),
                ["StandardUnitOfMeasure"] = ServerData.Str(i, "UOM"),
                ["InActiveItem"] = ServerData.Str(i, "InactiveItem"),
                ["QuantityOnHand"] = SyncItemLotSerials(data, companyCode).Where(s => ServerData.Same(ServerData.Str(s, "ItemCode"), ServerData.Str(i, "ItemCode"))).Sum(s => SyncNum(s, "QuantityOnHand")),
            });

        // Stock per warehouse, bin and lot/serial: the lots and serials, and the bins of items kept without them.
        static IEnumerable<JsonObject> SyncItemLotSerials(ServerData data, string companyCode)
        {
            var lots = SyncCompanyRows(data, "LotSerials", companyCode).ToList();
            var bins = SyncCompanyRows(data, "Bins", companyCode)
                .Where(b => !lots.Any(l => ServerData.Same(ServerData.Str(l, "WarehouseCode"), ServerData.Str(b, "WarehouseCode"))
                    && ServerData.Same(ServerData.Str(l, "ItemCode"), ServerData.Str(b, "ItemCode"))
                    && ServerData.Same(ServerData.Str(l, "BinLocation"), ServerData.Str(b, "BinID"))))
                .Select(b => (Warehouse: ServerData.Str(b, "WarehouseCode"), Item: ServerData.Str(b, "ItemCode"), Bin: ServerData.Str(b, "BinID"), Lot: "", OnHand: SyncNum(b, "QtyOnHand"), Allocated: 0m));
            var stock = lots.Select(l => (Warehouse: ServerData.Str(l, "WarehouseCode"), Item: ServerData.Str(l, "ItemCode"), Bin: ServerData.Str(l, "BinLocation"), Lot: ServerData.Str(l, "LotSerialNo"), OnHand: SyncNum(l, "QuantityOnHand"), Allocated: SyncNum(l, "QuantityAllocated")));
            foreach (var s in stock.Concat(bins))
            {
                var pallet = SyncCompanyRows(data, "Pallets", companyCode).FirstOrDefault(p => ServerData.Same(ServerData.Str(p, "WarehouseCode"), s.Warehouse)
                    && p["Items"]?.AsArray().Any(i => ServerData.Same(ServerData.Str(i, "ItemCode"), s.Item) && ServerData.Same(ServerData.Str(i, "LotSerialNo"), s.Lot)) == true);
                yield return new JsonObject
                {
                    ["ID"] = $"{companyCode}||{s.Warehouse}||{s.Item}||{s.Bin}||{s.Lot}",
                    ["CompanyCode"] = companyCode,
                    ["ItemCode"] = s.Item,
                    ["WarehouseCode"] = s.Warehouse,
                    ["BinLocation"] = s.Bin,
                    ["PalletID"] = ServerData.Str(pallet, "PalletID"),
                    ["LotSerialNo"] = s.Lot,
                    ["QuantityOnHand"] = s.OnHand,
                    ["QuantityAllocated"] = s.Allocated,
                };
            }
        }

        static IEnumerable<JsonObject> SyncItemWarehouses(ServerData data, string companyCode) =>
            SyncItemLotSerials(data, companyCode)
                .GroupBy(s => (Warehouse: ServerData.Str(s, "WarehouseCode"), Item: ServerData.Str(s, "ItemCode")))
                .Select(g => new JsonObject
                {
                    ["ID"] = $"{companyCode}||{g.Key.Warehouse}||{g.Key.Item}",
                    ["CompanyCode"] = companyCode,
                    ["ItemCode"] = g.Key.Item,
                    ["WarehouseCode"] = g.Key.Warehouse,
                    ["BinLocation"] = ServerData.Str(g.First(), "BinLocation"),
                    ["QuantityOnHand"] = g.Sum(s => SyncNum(s, "QuantityOnHand")),
                });

        static IEnumerable<JsonObject> SyncPallets(ServerData data, string companyCode) =>
            SyncCompanyRows(data, "Pallets", companyCode).Select(p => new JsonObject
            {
                ["ID"] = $"{companyCode}||{ServerData.Str(p, "WarehouseCode")}||{ServerData.Str(p, "PalletID")}",
                ["CompanyCode"] = companyCode,
                ["PalletID"] = ServerData.Str(p, "PalletID"),
                ["PalletType"] = ServerData.Str(p, "PalletType"),
                ["ToPalletIDLink"] = ServerData.Str(p, "ToPalletIDLink"),
                ["WarehouseCode"] = ServerData.Str(p, "WarehouseCode"),
                ["BinLocation"] = ServerData.Str(p, "BinLocation"),
            });

        static IEnumerable<JsonObject> SyncUnits(ServerData data, string companyCode) =>
            SyncCompanyRows(data, "Items", companyCode).Select(i => ServerData.Str(i, "UOM")).Where(u => u != "").Distinct().Select(u => new JsonObject
            {
                ["ID"] = $"{companyCode}||{u}",
                ["CompanyCode"] = companyCode,
            });

        // The bins of the company's multi-bin warehouses.
        static IEnumerable<JsonObject> SyncBins(ServerData data, string companyCode) =>
            SyncCompanyRows(data, "Bins", companyCode)
                .Where(b => data.Rows("Warehouses").Any(w => ServerData.Same(ServerData.Str(w, "CompanyERPCode"), companyCode)
                    && ServerData.Same(ServerData.Str(w, "ERPCode"), ServerData.Str(b, "WarehouseCode")) && ((bool?)w["IsMultiBin"] ?? false)))
                .GroupBy(b => (Warehouse: ServerData.Str(b, "WarehouseCode"), Bin: ServerData.Str(b, "BinID")))
                .Select(g => new JsonObject
                {
                    ["ID"] = $"{companyCode}||{g.Key.Warehouse}||{g.Key.Bin}",
                    ["CompanyCode"] = companyCode,
                    ["WarehouseCode"] = g.Key.Warehouse,
                    ["BinLocation"] = g.Key.Bin,
                    ["BinLocationDesc"] = g.Key.Bin,
                    ["LocationType"] = "",
                    ["DisablePutAway"] = false,
                });
    }
}
