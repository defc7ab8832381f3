// Stands in for the app's web service: Material Issues / Parts Usage (tran code 71) with their review and deletes, Material Auto Issue / Auto Issue (72), and the Camera picture upload.
using System.Text.Json.Nodes;

namespace Server
{
    public static partial class Routes
    {
        const int PartsUsageCode = 71;
        const int AutoIssueCode = 72;

        static partial void MapMaterialIssue(ServerData data)
        {
            string Co(HttpRequest r) => r.RouteValues["companyCode"]?.ToString() ?? "";
            string S(JsonNode row, string key) => ServerData.Str(row, key);
            bool Is(JsonNode row, string key, string value) => ServerData.Same(S(row, key), value);
            decimal Num(JsonNode row, string key) => decimal.TryParse(S(row, key), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var n) ? n : 0;
            bool Flag(HttpRequest r, string name) => ServerData.Same(Q(r, name), "true");
            IEnumerable<JsonObject> Of(string section, string companyCode) => data.Rows(section).Where(x => Is(x, "CompanyCode", companyCode));
            IEnumerable<JsonObject> Steps(JsonObject ticket) => ticket?["Steps"]?.AsArray().OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>();
            IEnumerable<JsonObject> Components(JsonObject ticket) => ticket?["Components"]?.AsArray().OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>();
            JsonObject Warehouse(string companyCode, string code) => data.Rows("Warehouses").FirstOrDefault(w => Is(w, "CompanyERPCode", companyCode) && Is(w, "ERPCode", code));
            bool MultiBin(string companyCode, string code) => (bool?)Warehouse(companyCode, code)?["IsMultiBin"] ?? false;

            // An item by its code, or by one of its aliases (a UPC on the box).
            JsonObject Item(string companyCode, string code) =>
                Of("Items", companyCode).FirstOrDefault(i => Is(i, "ItemCode", code))
                ?? Of("Items", companyCode).FirstOrDefault(i => i["Aliases"]?.AsArray().Any(a => ServerData.Same(a?.ToString(), code)) == true);

            // Every line collected and not yet sent, by any user: material issues and auto issues.
            IEnumerable<JsonObject> Pending(string companyCode) => data.Rows("Users")
                .SelectMany(u => data.Posts.For(companyCode, S(u, "UserCode"), tranCode: PartsUsageCode).Concat(data.Posts.For(companyCode, S(u, "UserCode"), tranCode: AutoIssueCode)))
                .SelectMany(p => p.Details.Count > 0 ? p.Details : new List<JsonObject> { p.Header });

            decimal Collected(string companyCode, Func<JsonObject, bool> match) => Pending(companyCode).Where(match).Sum(l => Num(l, "Qty"));

            // Stock rows: the item's bins (warehouse, bin) and its lots/serials (warehouse, bin, lot).
            IEnumerable<JsonObject> BinRows(string companyCode, string warehouse, string itemCode) =>
                Of("Bins", companyCode).Where(b => Is(b, "WarehouseCode", warehouse) && Is(b, "ItemCode", itemCode));
            IEnumerable<JsonObject> LotRows(string companyCode, string warehouse, string itemCode, string bin) =>
                Of("LotSerials", companyCode).Where(l => Is(l, "WarehouseCode", warehouse) && Is(l, "ItemCode", itemCode) && (bin == "" || Is(l, "BinLocation", bin)));

            // What is free to issue: on hand less what is collected and not sent.
            decimal BinAvailable(string companyCode, string warehouse, string itemCode, string bin) =>
                BinRows(companyCode, warehouse, itemCode).Where(b => Is(b, "BinID", bin)).Sum(b => Num(b, "QtyOnHand"))
                - Collected(companyCode, l => Is(l, "WarehouseCode", warehouse) && Is(l, "ItemCode", itemCode) && Is(l, "BinLocation", bin));
            decimal LotAvailable(string companyCode, string warehouse, string itemCode, string bin, string lot) =>
                LotRows(companyCode, warehouse, itemCode, bin).Where(l => Is(l, "LotSerialNo", lot)).Sum(l => Num(l, "QuantityOnHand") - Num(l, "QuantityAllocated"))
                - Collected(companyCode, l => Is(l, "WarehouseCode", warehouse) && Is(l, "ItemCode", itemCode) && Is(l, "Lotsn", lot) && (bin == "" || Is(l, "BinLocation", bin)));
            decimal WarehouseAvailable(string companyCode, string warehouse, string itemCode)
            {
                var bins = BinRows(companyCode, warehouse, itemCode).ToList();
                var onHand = bins.Count > 0 ? bins.Sum(b => Num(b, "QtyOnHand")) : LotRows(companyCode, warehouse, itemCode, "").Sum(l => Num(l, "QuantityOnHand"));
                return onHand - Collected(companyCode, l => Is(l, "WarehouseCode", warehouse) && Is(l, "ItemCode", itemCode));
            }

            // A ticket typed as WTNumber[-step] (Production Management) or SalesOrderNo-WTNumber[-step] (Job Ops).
            (JsonObject Ticket, string Step) TicketStep(string companyCode, string text)
            {
                text = text.Trim();
                foreach (var t in Of("WorkTickets", companyCode))
                {
                    foreach (var name in new[] { S(t, "WTNumber"), $"{S(t, "SalesOrderNo")}-{S(t, "WTNumber")}" })
                    {
                        if (ServerData.Same(text, name))
                        {
                            return (t, "");
                        }
                        if (text.StartsWith(name + "-", StringComparison.OrdinalIgnoreCase))
                        {
                            return (t, text.Substring(name.Length + 1));
                        }
                    }
                }
                return (null, "");
            }
            bool Closed(JsonObject ticket) => new[] { "COMPLETE", "CLOSED" }.Contains(S(ticket, "StatusCode").ToUpperInvariant());

            // What the component has had issued: what was sent, plus what is collected and not sent.
            decimal Issued(string companyCode, JsonObject ticket, JsonObject component) => Num(component, "QuantityIssued")
                + Collected(companyCode, l => Is(l, "WTNumber", S(ticket, "WTNumber")) && Is(l, "WTStep", S(component, "WTStep")) && Is(l, "ItemCode", S(component, "ItemCode")) && S(l, "IsScrap") != "Y");

            JsonObject Line(string companyCode, JsonObject item, JsonObject ticket, JsonObject component, string warehouse)
            {
                var required = component == null ? 0 : Num(component, "QuantityRequired");
                return new JsonObject
                {
                    ["CompanyCode"] = companyCode,
                    ["ItemCode"] = S(item, "ItemCode"),
                    ["ItemCodeDesc"] = S(item, "ItemDescription"),
                    ["Valuation"] = S(item, "Valuation"),
                    ["SalesUnitOfMeasure"] = S(item, "UOM"),
                    ["StandardUnitOfMeasure"] = S(item, "UOM"),
                    ["SalesUMConvFctr"] = 1,
                    ["LineKey"] = S(component, "LineKey"),
                    ["QuantityOrdered"] = required,
                    ["QuantityBackOrdered"] = 0,
                    ["QuantityShipped"] = component == null ? 0 : Issued(companyCode, ticket, component),
                    ["QuantityAvailable"] = WarehouseAvailable(companyCode, warehouse, S(item, "ItemCode")),
                    ["WarehouseCode"] = warehouse,
                    ["WhseBinLocation"] = "",
                    ["WorkTicket"] = S(ticket, "WTNumber"),
                    ["IsScrap"] = false,
                };
            }

            #region Employee and work ticket (PartsUsage/...)

            GetForUser("/api/PartsUsage/{companyCode}/ValidateEmployeeNumber", (r, user) =>
            {
                var record = Q(r, "employeeRecord").Trim();
                var employee = Of("Employees", Co(r)).FirstOrDefault(e =>
                    ServerData.Same($"{S(e, "DepartmentNumber")}-{S(e, "EmployeeNumber")}", record) || ServerData.Same(S(e, "DepartmentNumber") + S(e, "EmployeeNumber"), record));
                return Ok(employee == null
                    ? Lookup(Array.Empty<JsonNode>(), $"Employee {record} was not found in company {Co(r)}.")
                    : Lookup(new[] { employee.DeepClone() }));
            });

            GetForUser("/api/PartsUsage/ValidateWorkTicket", (r, user) =>
            {
                var (ticket, stepNo) = TicketStep(Q(r, "companyCode"), Q(r, "workTicket"));
                if (ticket == null)
                {
                    return Ok(Lookup(Array.Empty<JsonNode>()));
                }
                var step = Steps(ticket).FirstOrDefault(s => Is(s, "WTStep", stepNo));
                if (stepNo != "" && step == null)
                {
                    return Ok(Lookup(Array.Empty<JsonNode>(), $"Step {stepNo} does not exist on work ticket {S(ticket, "WTNumber")}."));
                }
                if (Closed(ticket))
                {
                    return Ok(Lookup(Array.Empty<JsonNode>(), $"Work ticket {S(ticket, "WTNumber")} is {S(ticket, "StatusCode")}."));
                }
                return Ok(Lookup(new JsonNode[]
                {
                    new JsonObject
                    {
                        ["ActivityCode"] = S(step, "ActivityCode"),
                        ["WorkCenter"] = S(step, "WorkCenter"),
                        ["DepartmentNo"] = S(step, "DepartmentNo"),
                        ["StatusCode"] = step == null ? S(ticket, "StatusCode") : S(step, "StatusCode"),
                        ["UsedCostMethod"] = S(ticket, "UsedCostMethod"),
                    }
                }));
            });

            // One row a step; the app shows each as WTNumber-step.
            GetForUser("/api/PartsUsage/{companyCode}/WorkTicketItemLookupPaged", (r, user) =>
            {
                var filter = Q(r, "filter").Trim();
                var rows = Of("WorkTickets", Co(r)).Where(t => !Closed(t) && Components(t).Any())
                    .Where(t => filter == "" || S(t, "WTNumber").Contains(filter, StringComparison.OrdinalIgnoreCase))
                    .SelectMany(t => Steps(t).Where(s => Components(t).Any(c => Is(c, "WTStep", S(s, "WTStep")))).Select(s => (JsonNode)new JsonObject
                    {
                        ["SalesOrderNo"] = S(t, "SalesOrderNo"),
                        ["WTNumber"] = S(t, "WTNumber"),
                        ["WTStep"] = S(s, "WTStep"),
                        ["ParentItemCode"] = S(t, "ParentItemCode"),
                    }));
                return Ok(CompletionPage(rows, r));
            });

            #endregion

            #region Item, warehouse, bin, pallet, lot and serial (PartsUsage/...)

            // The items a scanned alias stands for (none: the scan is taken as an item code).
            GetForUser("/api/IMTrx/GetItems4Alias", (r, user) =>
            {
                var alias = Q(r, "itemAlias").Trim();
                var rows = Of("Items", Q(r, "companyCode")).Where(i => i["Aliases"]?.AsArray().Any(a => ServerData.Same(a?.ToString(), alias)) == true)
                    .Select(i => (JsonNode)new JsonObject
                    {
                        ["ItemCode"] = S(i, "ItemCode"),
                        ["ItemDescription"] = S(i, "ItemDescription"),
                        ["Valuation"] = S(i, "Valuation"),
                        ["UOM"] = S(i, "UOM"),
                        ["AliasItemNo"] = alias,
                        ["Quantity"] = 1,
                    });
                return Ok(Lookup(rows));
            });

            // The ticket step's lines for the item; an item outside the ticket gives a line a warehouse
            // (empty line key) when the profile allows it.
            GetForUser("/api/PartsUsage/GetLines4SOItem", (r, user) =>
            {
                var companyCode = Q(r, "companyCode");
                var item = Item(companyCode, Q(r, "itemCode").Trim()) ?? Item(companyCode, Q(r, "aliasItemCode").Trim());
                if (item == null || Is(item, "InactiveItem", "Y"))
                {
                    return Ok(Lookup(Array.Empty<JsonNode>()));
                }
                var (ticket, stepNo) = TicketStep(companyCode, Q(r, "workTicket"));
                var lines = Components(ticket).Where(c => Is(c, "ItemCode", S(item, "ItemCode")) && (stepNo == "" || Is(c, "WTStep", stepNo)))
                    .Select(c => (JsonNode)Line(companyCode, item, ticket, c, S(c, "WarehouseCode"))).ToList();
                if (lines.Count == 0 && Flag(r, "allowNonWTItems"))
                {
                    lines = data.Rows("Warehouses").Where(w => Is(w, "CompanyERPCode", companyCode) && WarehouseAvailable(companyCode, S(w, "ERPCode"), S(item, "ItemCode")) > 0)
                        .Select(w => (JsonNode)Line(companyCode, item, ticket, null, S(w, "ERPCode"))).ToList();
                }
                if (lines.Count == 0)
                {
                    return Ok(Lookup(Array.Empty<JsonNode>(), $"Item {S(item, "ItemCode")} is not on work ticket {Q(r, "workTicket")}."));
                }
                return Ok(Lookup(lines));
            });

            // The ticket step's lines still to issue.
            GetForUser("/api/PartsUsage/ItemNumberLookup", (r, user) =>
            {
                var companyCode = Q(r, "companyCode");
                var (ticket, stepNo) = TicketStep(companyCode, Q(r, "workTicket"));
                var rows = Components(ticket).Where(c => stepNo == "" || Is(c, "WTStep", stepNo))
                    .Select(c =>
                    {
                        var item = Item(companyCode, S(c, "ItemCode"));
                        var issued = Issued(companyCode, ticket, c);
                        return (Component: c, Item: item, Issued: issued, Left: Num(c, "QuantityRequired") - issued);
                    })
                    .Where(x => x.Left > 0)
                    .Select(x => (JsonNode)new JsonObject
                    {
                        ["LineKey"] = S(x.Component, "LineKey"),
                        ["ItemCode"] = S(x.Component, "ItemCode"),
                        ["ItemDescription"] = S(x.Item, "ItemDescription"),
                        ["QtyOrdered"] = Num(x.Component, "QuantityRequired"),
                        ["QtyShipped"] = x.Issued,
                        ["QtyLeft2Ship"] = x.Left,
                        ["QtyBackordered"] = 0,
                        ["WarehouseCode"] = S(x.Component, "WarehouseCode"),
                        ["UnitOfMeasure"] = S(x.Component, "UOM"),
                        ["UnitOfMeasureConvFactor"] = 1,
                        ["QtyAvailable"] = WarehouseAvailable(companyCode, S(x.Component, "WarehouseCode"), S(x.Component, "ItemCode")),
                        ["IsScrap"] = false,
                    });
                return Ok(Lookup(rows));
            });

            // Items with stock, for issuing outside the ticket (the Inventory action).
            GetForUser("/api/PartsUsage/{companyCode}/InventoryItemLookupPaged", (r, user) =>
            {
                var filter = Q(r, "filter").Trim();
                var rows = Of("Items", Co(r)).Where(i => !Is(i, "InactiveItem", "Y"))
                    .Where(i => filter == "" || S(i, "ItemCode").Contains(filter, StringComparison.OrdinalIgnoreCase) || S(i, "ItemDescription").Contains(filter, StringComparison.OrdinalIgnoreCase))
                    .Select(i => (Item: i, Qty: data.Rows("Warehouses").Where(w => Is(w, "CompanyERPCode", Co(r))).Sum(w => WarehouseAvailable(Co(r), S(w, "ERPCode"), S(i, "ItemCode")))))
                    .Where(x => !Flag(r, "excludeNegQtyOnHand") || x.Qty > 0)
                    .Select(x => (JsonNode)new JsonObject
                    {
                        ["ID"] = S(x.Item, "ItemCode"),
                        ["ItemCode"] = S(x.Item, "ItemCode"),
                        ["ItemDescription"] = S(x.Item, "ItemDescription"),
                        ["CompanyCode"] = Co(r),
                        ["Valuation"] = S(x.Item, "Valuation"),
                        ["UOM"] = S(x.Item, "UOM"),
                        ["Quantity"] = x.Qty,
                    });
                return Ok(CompletionPage(rows, r));
            });

            GetForUser("/api/PartsUsage/GetItemWarehouseQtyAvailable", (r, user) =>
            {
                var companyCode = Q(r, "companyCode");
                if (Warehouse(companyCode, Q(r, "warehouseCode")) == null)
                {
                    return Done(false, $"Warehouse {Q(r, "warehouseCode")} does not exist in company {companyCode}.");
                }
                return Ok(new ResponseSet { BooleanValue = true, DecimalValue = WarehouseAvailable(companyCode, Q(r, "warehouseCode"), Q(r, "itemCode")) });
            });

            GetForUser("/api/PartsUsage/BinLookup", (r, user) =>
            {
                var companyCode = Q(r, "companyCode");
                var rows = BinRows(companyCode, Q(r, "warehouseCode"), Q(r, "itemCode"))
                    .Select(b => (Bin: S(b, "BinID"), Qty: BinAvailable(companyCode, Q(r, "warehouseCode"), Q(r, "itemCode"), S(b, "BinID"))))
                    .Where(b => Flag(r, "isReturnTransaction") || b.Qty > 0)
                    .Select(b => (JsonNode)new JsonObject { ["BinID"] = b.Bin, ["QtyOnHand"] = b.Qty, ["QtyAllocated"] = 0 });
                return Ok(Lookup(rows));
            });

            // DecimalValue is what the bin holds of the item (a return may go to any bin of the warehouse).
            GetForUser("/api/PartsUsage/ValidateBin", (r, user) =>
            {
                string companyCode = Q(r, "companyCode"), warehouse = Q(r, "warehouseCode"), itemCode = Q(r, "itemCode"), bin = Q(r, "binCode").Trim();
                if (!Of("Bins", companyCode).Any(b => Is(b, "WarehouseCode", warehouse) && Is(b, "BinID", bin)))
                {
                    return Done(false, $"Bin {bin} does not exist in warehouse {warehouse}.");
                }
                var qty = BinAvailable(companyCode, warehouse, itemCode, bin);
                if (qty <= 0 && !Flag(r, "isReturnTransaction"))
                {
                    return Done(false, $"Bin {bin} has no quantity available of item {itemCode}.");
                }
                return Ok(new ResponseSet { BooleanValue = true, DecimalValue = qty });
            });

            IEnumerable<JsonObject> PalletsWith(string companyCode, HttpRequest r) => Of("Pallets", companyCode)
                .Where(p => Is(p, "WarehouseCode", Q(r, "warehouseCode")) && Is(p, "BinLocation", Q(r, "binLocation"))
                    && p["Items"]?.AsArray().Any(i => Is(i, "ItemCode", Q(r, "itemCode"))) == true);

            GetForUser("/api/PartsUsage/PalletLookup", (r, user) =>
                Ok(Lookup(PalletsWith(Q(r, "companyCode"), r).Select(p => p.DeepClone()))));

            GetForUser("/api/PartsUsage/ValidatePallet", (r, user) =>
            {
                var pallet = PalletsWith(Q(r, "companyCode"), r).FirstOrDefault(p => Is(p, "PalletID", Q(r, "palletNo").Trim()));
                if (pallet == null)
                {
                    return Done(false, $"Pallet {Q(r, "palletNo")} does not hold item {Q(r, "itemCode")} in bin {Q(r, "binLocation")}.");
                }
                return Ok(new ResponseSet { BooleanValue = true, DecimalValue = pallet["Items"].AsArray().Where(i => Is(i, "ItemCode", Q(r, "itemCode"))).Sum(i => Num(i, "Quantity")) });
            });

            GetForUser("/api/PartsUsage/LotSnLookup", (r, user) =>
            {
                string companyCode = Q(r, "companyCode"), warehouse = Q(r, "warehouseCode"), itemCode = Q(r, "itemCode"), bin = Q(r, "binCode");
                var rows = LotRows(companyCode, warehouse, itemCode, bin)
                    .Select(l => (Row: l, Qty: LotAvailable(companyCode, warehouse, itemCode, bin, S(l, "LotSerialNo"))))
                    .Where(x => x.Qty > 0)
                    .Select(x => (JsonNode)new JsonObject
                    {
                        ["LotSerialNo"] = S(x.Row, "LotSerialNo"),
                        ["QtyOnHand"] = x.Qty,
                        ["QtyAllocated"] = Num(x.Row, "QuantityAllocated"),
                        ["ExpireDate"] = S(x.Row, "ExpDate"),
                    });
                return Ok(Lookup(rows));
            });

            // A lot must have quantity left; a serial must be on hand and not collected already.
            GetForUser("/api/PartsUsage/ValidateLotSerial", (r, user) =>
            {
                string companyCode = Q(r, "companyCode"), warehouse = Q(r, "warehouseCode"), itemCode = Q(r, "itemCode"), bin = Q(r, "binCode"), lot = Q(r, "lotSerialNo").Trim();
                var serial = Is(Item(companyCode, itemCode), "Valuation", "6");
                if (!LotRows(companyCode, warehouse, itemCode, bin).Any(l => Is(l, "LotSerialNo", lot)))
                {
                    return Done(false, $"{(serial ? "Serial" : "Lot")} {lot} does not exist for item {itemCode}{(bin == "" ? "" : " in bin " + bin)}.");
                }
                var qty = LotAvailable(companyCode, warehouse, itemCode, bin, lot);
                if (serial && qty <= 0 && Collected(companyCode, l => Is(l, "ItemCode", itemCode) && Is(l, "Lotsn", lot)) > 0)
                {
                    return Done(false, $"Serial {lot} is duplicated: it is already collected.");
                }
                if (qty <= 0)
                {
                    return Done(false, $"{(serial ? "Serial" : "Lot")} {lot} has no quantity available.");
                }
                return Ok(new ResponseSet { BooleanValue = true, DecimalValue = qty });
            });

            // A serial returned must have been issued (not on hand now).
            GetForUser("/api/PartsUsage/ValidateSerial4Return", (r, user) =>
            {
                string companyCode = Q(r, "companyCode"), itemCode = Q(r, "itemCode"), lot = Q(r, "lotSerialNo").Trim();
                var row = Of("LotSerials", companyCode).FirstOrDefault(l => Is(l, "ItemCode", itemCode) && Is(l, "LotSerialNo", lot));
                if (row == null)
                {
                    return Done(false, $"Serial {lot} does not exist for item {itemCode}.");
                }
                return Num(row, "QuantityOnHand") > 0 ? Done(false, $"Serial {lot} is on hand and cannot be returned.") : Done(true);
            });

            #endregion

            #region Collecting (Populate/PostPopulatePartsUsageTransaction) and sending

            // Checks one line against the data; the error the app shows, or null.
            string Check(string companyCode, JsonObject line)
            {
                var item = Item(companyCode, S(line, "ItemCode"));
                string warehouse = S(line, "WarehouseCode"), bin = S(line, "BinLocation"), lot = S(line, "Lotsn");
                var qty = Num(line, "Qty");
                if (item == null)
                {
                    return $"Item {S(line, "ItemCode")} does not exist in company {companyCode}.";
                }
                if (Warehouse(companyCode, warehouse) == null)
                {
                    return $"Warehouse {warehouse} does not exist in company {companyCode}.";
                }
                if (qty == 0)
                {
                    return "The quantity must not be zero.";
                }
                if (qty < 0)
                {
                    return null;
                }
                var valuation = S(item, "Valuation");
                if ((valuation == "5" || valuation == "6") && lot == "")
                {
                    return $"Item {S(item, "ItemCode")} needs a {(valuation == "5" ? "lot" : "serial")} number.";
                }
                var available = valuation == "5" || valuation == "6" ? LotAvailable(companyCode, warehouse, S(item, "ItemCode"), MultiBin(companyCode, warehouse) ? bin : "", lot)
                    : MultiBin(companyCode, warehouse) ? BinAvailable(companyCode, warehouse, S(item, "ItemCode"), bin)
                    : WarehouseAvailable(companyCode, warehouse, S(item, "ItemCode"));
                if (valuation == "6" && available <= 0)
                {
                    return $"Serial {lot} is duplicated: it is already collected.";
                }
                return qty > available ? $"Quantity {qty:0.##} of item {S(item, "ItemCode")} exceeds quantity available {available:0.##}." : null;
            }

            PostForUser("/api/Populate/PostPopulatePartsUsageTransaction", (r, body, user) =>
            {
                if (body is not JsonObject line)
                {
                    return Done(false, "No collected data was sent.");
                }
                var companyCode = Q(r, "companyCode");
                var error = Check(companyCode, line);
                if (error != null)
                {
                    return Done(false, error);
                }
                var header = line.DeepClone().AsObject();
                header["EmployeeNo"] = S(line, "EmployeeNumber");
                header["TransactionDate"] = DateTime.Now.ToString("s");
                data.Posts.Add(companyCode, S(user, "UserCode"), PartsUsageCode, header);
                var scanned = data.Posts.For(companyCode, S(user, "UserCode"), tranCode: PartsUsageCode)
                    .Where(p => Is(p.Header, "ItemCode", S(line, "ItemCode")) && Is(p.Header, "WTNumber", S(line, "WTNumber")) && Is(p.Header, "LineKey", S(line, "LineKey")))
                    .Sum(p => Num(p.Header, "Qty"));
                return Ok(new ResponseSet { BooleanValue = true, DecimalValue = scanned });
            });

            // Sending posts the user's collected lines: stock goes down, the components' issued quantities go up.
            IResult Send(HttpRequest r, JsonObject user)
            {
                var companyCode = Q(r, "companyCode");
                var userCode = S(user, "UserCode");
                var posts = data.Posts.For(companyCode, userCode, tranCode: PartsUsageCode).Concat(data.Posts.For(companyCode, userCode, tranCode: AutoIssueCode)).OrderBy(p => p.Id).ToList();
                foreach (var post in posts)
                {
                    var lines = post.Details.Count > 0 ? post.Details : new List<JsonObject> { post.Header };
                    foreach (var line in lines)
                    {
                        string warehouse = S(line, "WarehouseCode"), itemCode = S(line, "ItemCode"), bin = S(line, "BinLocation"), lot = S(line, "Lotsn");
                        var qty = Num(line, "Qty");
                        var stock = BinRows(companyCode, warehouse, itemCode).FirstOrDefault(b => bin == "" || Is(b, "BinID", bin));
                        if (stock != null)
                        {
                            stock["QtyOnHand"] = Num(stock, "QtyOnHand") - qty;
                        }
                        var lotRow = lot == "" ? null : LotRows(companyCode, warehouse, itemCode, "").FirstOrDefault(l => Is(l, "LotSerialNo", lot) && (bin == "" || S(l, "BinLocation") == "" || Is(l, "BinLocation", bin)));
                        if (lotRow != null)
                        {
                            lotRow["QuantityOnHand"] = Num(lotRow, "QuantityOnHand") - qty;
                        }
                        var (ticket, _) = TicketStep(companyCode, S(line, "WTNumber"));
                        var component = Components(ticket).FirstOrDefault(c => Is(c, "ItemCode", itemCode) && Is(c, "WTStep", S(line, "WTStep")));
                        if (component != null && S(line, "IsScrap") != "Y")
                        {
                            component["QuantityIssued"] = Num(component, "QuantityIssued") + qty;
                        }
                    }
                    post.Status = "Sent";
                }
                return Ok(new ResponseSet { BooleanValue = true, Int32Value = posts.Count });
            }
            Proceeds[PartsUsageCode] = Send;
            Proceeds[AutoIssueCode] = Send;

            #endregion

            #region Review and deletes (Delete/{companyCode}/...)

            IEnumerable<StoredPost> Issues(string companyCode, string userCode, HttpRequest r) =>
                data.Posts.For(companyCode, userCode, tranCode: int.TryParse(Q(r, "tranCode"), out var code) ? code : PartsUsageCode)
                    .Where(p => Is(p.Header, "WarehouseCode", Q(r, "warehouseCode")));

            GetForUser("/api/Delete/{companyCode}/DeletePartsUsageItemLookup", (r, user) =>
            {
                var workTicket = Q(r, "workTicket").Trim();
                var rows = Issues(Co(r), Q(r, "userID"), r)
                    .Where(p => workTicket == "" || new[] { $"{S(p.Header, "WTNumber")}-{S(p.Header, "WTStep")}", $"{S(p.Header, "SONumber")}-{S(p.Header, "WTNumber")}-{S(p.Header, "WTStep")}" }.Any(t => ServerData.Same(t, workTicket)))
                    .OrderBy(p => p.Id)
                    .Select(p =>
                    {
                        var e = p.Header;
                        var item = Item(p.CompanyCode, S(e, "ItemCode"));
                        var employee = Of("Employees", p.CompanyCode).FirstOrDefault(x => ServerData.Same($"{S(x, "DepartmentNumber")}-{S(x, "EmployeeNumber")}", p.EmployeeNo));
                        return (JsonNode)new JsonObject
                        {
                            ["UserId"] = p.UserCode,
                            ["HeaderKey"] = $"{p.CompanyCode}-{p.UserCode}-{p.TranCode}",
                            ["DetailKey"] = p.Id.ToString(),
                            ["CompanyCode"] = p.CompanyCode,
                            ["ItemCode"] = S(e, "ItemCode"),
                            ["ItemDescription"] = S(item, "ItemDescription"),
                            ["Valuation"] = S(item, "Valuation"),
                            ["TransactionQuantity"] = Num(e, "Qty"),
                            ["TransactionUnitOfMeasure"] = S(e, "UOM"),
                            ["TransactionDate"] = S(e, "TransactionDate"),
                            ["WarehouseCode"] = S(e, "WarehouseCode"),
                            ["BinLocation"] = S(e, "BinLocation"),
                            ["LotSerialNo"] = S(e, "Lotsn"),
                            ["PalletID"] = S(e, "PalletID"),
                            ["LineKey"] = S(e, "LineKey"),
                            ["SalesOrderNo"] = S(e, "SONumber"),
                            ["WorkTicketNo"] = S(e, "WTNumber"),
                            ["WorkTicketStep"] = S(e, "WTStep"),
                            ["EmployeeNo"] = p.EmployeeNo,
                            ["EmployeeName"] = employee == null ? "" : $"{S(employee, "EmployeeLastName")}, {S(employee, "EmployeeFirstName")}",
                            ["IsScrap"] = S(e, "IsScrap") == "Y",
                        };
                    });
                return Ok(Lookup(rows));
            });

            // Removes the user's collected lines the request names; false when none matched.
            IResult Remove(HttpRequest r, JsonObject user, Func<StoredPost, bool> match, string what)
            {
                if (!ServerData.Same(Q(r, "userId"), S(user, "UserCode")))
                {
                    return Done(false, $"The delete is for user {Q(r, "userId")}, but the request comes from user {S(user, "UserCode")}.");
                }
                var posts = Issues(Co(r), Q(r, "userId"), r).Where(p => Q(r, "orderNo") == "" || Is(p.Header, "WTNumber", Q(r, "orderNo"))).Where(match).ToList();
                foreach (var post in posts)
                {
                    data.Posts.Remove(post.Id);
                }
                return posts.Count > 0 ? Done(true) : Done(false, $"No collected {what} was found for user {Q(r, "userId")} in warehouse {Q(r, "warehouseCode")}.");
            }

            GetForUser("/api/Delete/{companyCode}/DeleteItem", (r, user) =>
                Remove(r, user, p => Is(p.Header, "ItemCode", Q(r, "itemCode")) && (Q(r, "lotSN") == "" || Is(p.Header, "Lotsn", Q(r, "lotSN"))), $"item {Q(r, "itemCode")}"));

            GetForUser("/api/Delete/{companyCode}/DeleteLotSerial", (r, user) =>
                Remove(r, user, p => Is(p.Header, "ItemCode", Q(r, "itemCode")) && Is(p.Header, "Lotsn", Q(r, "lotSn")), $"lot/serial {Q(r, "lotSn")} of item {Q(r, "itemCode")}"));

            GetForUser("/api/Delete/{companyCode}/DeleteItemEach", (r, user) =>
                Remove(r, user, p => p.Id.ToString() == Q(r, "detailKey"), $"entry {Q(r, "detailKey")}"));

            #endregion

            #region Auto issue (PartsUsage/AutoIssue..., GetAllWTStepComponents, PopulateMaterialAutoIssueComponents)

            GetForUser("/api/PartsUsage/AutoIssueValidateWorkTicket", (r, user) =>
            {
                var companyCode = Q(r, "companyCode");
                var (ticket, _) = TicketStep(companyCode, Q(r, "workTicket"));
                if (ticket == null)
                {
                    return Ok(Lookup(Array.Empty<JsonNode>()));
                }
                if (Closed(ticket))
                {
                    return Ok(Lookup(Array.Empty<JsonNode>(), $"Work ticket {S(ticket, "WTNumber")} is {S(ticket, "StatusCode")}."));
                }
                if (!Components(ticket).Any())
                {
                    return Ok(Lookup(Array.Empty<JsonNode>(), $"Work ticket {S(ticket, "WTNumber")} has no components to issue."));
                }
                return Ok(Lookup(new JsonNode[]
                {
                    new JsonObject
                    {
                        ["SalesOrderNo"] = S(ticket, "SalesOrderNo"),
                        // The app parses this number again for the sales order (Job Ops: SalesOrderNo-WTNumber).
                        ["WTNumber"] = S(ticket, "SalesOrderNo") == "" ? S(ticket, "WTNumber") : $"{S(ticket, "SalesOrderNo")}-{S(ticket, "WTNumber")}",
                        ["ParentItemCode"] = S(ticket, "ParentItemCode"),
                        ["QuantityOrdered"] = Num(ticket, "QuantityOrdered"),
                        ["QuantityCompleted"] = Num(ticket, "QuantityCompleted"),
                        ["WTStepList"] = new JsonArray(Steps(ticket).Select(s => (JsonNode)new JsonObject { ["StepNo"] = S(s, "WTStep") }).ToArray()),
                    }
                }));
            });

            GetForUser("/api/PartsUsage/{companyCode}/AutoIssueWorkTicketLookupPaged", (r, user) =>
            {
                var filter = Q(r, "filter").Trim();
                var rows = Of("WorkTickets", Co(r)).Where(t => !Closed(t) && Components(t).Any())
                    .Where(t => filter == "" || S(t, "WTNumber").Contains(filter, StringComparison.OrdinalIgnoreCase))
                    .Select(t => (JsonNode)new JsonObject
                    {
                        ["SalesOrderNo"] = S(t, "SalesOrderNo"),
                        ["WTNumber"] = S(t, "WTNumber"),
                        ["WTStep"] = "",
                        ["ParentItemCode"] = S(t, "ParentItemCode"),
                    });
                return Ok(CompletionPage(rows, r));
            });

            // The components of the steps from startingStep to endingStep, with what is issued and available.
            GetForUser("/api/PartsUsage/GetAllWTStepComponents", (r, user) =>
            {
                var companyCode = Q(r, "companyCode");
                var (ticket, _) = TicketStep(companyCode, Q(r, "workTicketNo"));
                if (ticket == null)
                {
                    return Ok(Lookup(Array.Empty<JsonNode>(), $"Work ticket {Q(r, "workTicketNo")} does not exist in company {companyCode}."));
                }
                int.TryParse(Q(r, "startingStep"), out var from);
                int.TryParse(Q(r, "endingStep"), out var to);
                var rows = Components(ticket)
                    .Where(c => int.TryParse(S(c, "WTStep"), out var step) && step >= from && step <= to)
                    .Where(c => Flag(r, "useZeroQtyLines") || Num(c, "QuantityRequired") != 0)
                    .Select(c =>
                    {
                        var item = Item(companyCode, S(c, "ItemCode"));
                        return (JsonNode)new JsonObject
                        {
                            ["StepNo"] = S(c, "WTStep"),
                            ["WarehouseCode"] = S(c, "WarehouseCode"),
                            ["ItemCode"] = S(c, "ItemCode"),
                            ["ItemCodeDesc"] = S(item, "ItemDescription"),
                            ["Valuation"] = S(item, "Valuation"),
                            ["UnitOfMeasure"] = S(c, "UOM"),
                            ["UnitOfMeasureConvFactor"] = 1,
                            ["LineKey"] = S(c, "LineKey"),
                            ["QuantityRequired"] = Num(c, "QuantityRequired"),
                            ["QuantityIssued"] = Issued(companyCode, ticket, c),
                            ["WarehouseQuantityAvailable"] = WarehouseAvailable(companyCode, S(c, "WarehouseCode"), S(c, "ItemCode")),
                            ["IsMultiBinEnabled"] = MultiBin(companyCode, S(c, "WarehouseCode")),
                        };
                    });
                return Ok(Lookup(rows));
            });

            // The whole run's lines arrive at once and are kept as one post; any bad line refuses them all.
            PostForUser("/api/PartsUsage/PopulateMaterialAutoIssueComponents", (r, body, user) =>
            {
                var lines = (body as JsonArray)?.OfType<JsonObject>().ToList();
                if (lines == null || lines.Count == 0)
                {
                    return Done(false, "No components were sent.");
                }
                var companyCode = Q(r, "companyCode");
                foreach (var line in lines)
                {
                    var error = Check(companyCode, line);
                    if (error != null)
                    {
                        return Done(false, error);
                    }
                }
                var header = new JsonObject
                {
                    ["WTNumber"] = S(lines[0], "WTNumber"),
                    ["SONumber"] = S(lines[0], "SONumber"),
                    ["EmployeeNo"] = S(lines[0], "EmployeeNumber"),
                    ["TransactionDate"] = DateTime.Now.ToString("s"),
                };
                data.Posts.Add(companyCode, S(user, "UserCode"), AutoIssueCode, header, lines.Select(l => l.DeepClone().AsObject()));
                return Ok(new ResponseSet { BooleanValue = true, Int32Value = lines.Count });
            });

            #endregion

            #region Camera pictures (test/{companyCode}/SaveImage, multipart form)

            // Each picture is kept under its file name (section Pictures: name, company, user, size).
            App.MapPost("/api/test/{companyCode}/SaveImage", async (HttpRequest r) =>
            {
                using var buffer = new MemoryStream();
                await r.Body.CopyToAsync(buffer);
                lock (data)
                {
                    if (data.AuthorizedUser(r) is not JsonObject user)
                    {
                        return Unauthorized();
                    }
                    data.AddRow("Pictures", new JsonObject
                    {
                        ["FileName"] = Q(r, "fileName"),
                        ["CompanyCode"] = Co(r),
                        ["UserCode"] = S(user, "UserCode"),
                        ["Bytes"] = buffer.Length,
                    });
                    return Results.Text(Q(r, "fileName"));
                }
            });

            #endregion
        }
    }
}
