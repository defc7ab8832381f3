// Stands in for the app's web service: Material Completion / Make To Stock (tran code 74), their review and deletes, and label printing.
using System.Text.Json.Nodes;

namespace Server
{
    public static partial class Routes
    {
        const int CompletionCode = 74;

        static partial void MapCompletion(ServerData data)
        {
            string Co(HttpRequest r) => r.RouteValues["companyCode"]?.ToString() ?? "";
            bool Is(JsonObject row, string key, string value) => ServerData.Same(ServerData.Str(row, key), value);
            IEnumerable<JsonObject> Of(string section, string companyCode) => data.Rows(section).Where(x => Is(x, "CompanyCode", companyCode));
            decimal Num(JsonObject row, string key) => decimal.TryParse(row?[key]?.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0;
            JsonObject Item(string companyCode, string itemCode) => Of("Items", companyCode).FirstOrDefault(i => Is(i, "ItemCode", itemCode));
            // A ticket by its number, or as SalesOrderNo-WTNumber (Job Ops).
            JsonObject Ticket(string companyCode, string wtNumber) => Of("WorkTickets", companyCode)
                .FirstOrDefault(t => Is(t, "WTNumber", wtNumber) || ServerData.Same($"{ServerData.Str(t, "SalesOrderNo")}-{ServerData.Str(t, "WTNumber")}", wtNumber));
            IEnumerable<StoredPost> Completions(string companyCode, string userCode) => data.Posts.For(companyCode, userCode, tranCode: CompletionCode);
            // What the ticket has completed: what was sent, plus what any user has collected and not sent yet.
            decimal Completed(string companyCode, JsonObject ticket) => Num(ticket, "QuantityCompleted")
                + data.Rows("Users").SelectMany(u => Completions(companyCode, ServerData.Str(u, "UserCode")))
                    .Where(p => Is(p.Header, "WTNumber", ServerData.Str(ticket, "WTNumber")) && !((bool?)p.Header["IsAlternateItem"] ?? false))
                    .Sum(p => Num(p.Header, "Qty"));

            JsonObject ParentItem(string companyCode, JsonObject ticket)
            {
                var item = Item(companyCode, ServerData.Str(ticket, "ParentItemCode"));
                return new JsonObject
                {
                    ["CompanyCode"] = companyCode,
                    ["ItemCode"] = ServerData.Str(ticket, "ParentItemCode"),
                    ["ItemCodeDesc"] = ServerData.Str(item, "ItemDescription"),
                    ["Valuation"] = ServerData.Str(item, "Valuation"),
                    ["SalesUnitOfMeasure"] = ServerData.Str(item, "UOM"),
                    ["StandardUnitOfMeasure"] = ServerData.Str(item, "UOM"),
                    ["SalesUMConvFctr"] = 1,
                    ["SalesOrderNo"] = ServerData.Str(ticket, "SalesOrderNo"),
                    ["WorkTicketNo"] = ServerData.Str(ticket, "WTNumber"),
                    ["LineKey"] = "",
                    ["QuantityRequired"] = Num(ticket, "QuantityOrdered"),
                    ["QuantityCompleted"] = Completed(companyCode, ticket),
                    ["IsCompleted"] = false,
                    ["CostingMethod"] = "",
                    ["CompleteTo"] = ServerData.Str(ticket, "CompleteTo") == "" ? "I" : ServerData.Str(ticket, "CompleteTo"),
                    ["WarehouseCode"] = ServerData.Str(ticket, "WarehouseCode") == "" ? "000" : ServerData.Str(ticket, "WarehouseCode"),
                    ["MultiBinDisabled"] = false,
                };
            }

            JsonNode TicketInfo(string companyCode, JsonObject ticket)
            {
                var step = ticket["Steps"]?.AsArray().OfType<JsonObject>().LastOrDefault();
                return new JsonObject
                {
                    ["ActivityCode"] = ServerData.Str(step, "ActivityCode"),
                    ["WorkCenter"] = ServerData.Str(step, "WorkCenter"),
                    ["DepartmentNo"] = ServerData.Str(step, "DepartmentNo"),
                    ["StatusCode"] = ServerData.Str(ticket, "StatusCode"),
                    ["UsedCostMethod"] = ServerData.Str(ticket, "UsedCostMethod"),
                    ["ParentItem"] = ParentItem(companyCode, ticket),
                };
            }

            bool Open(JsonObject ticket, string wtClassFilter) =>
                !new[] { "COMPLETE", "CLOSED" }.Contains(ServerData.Str(ticket, "StatusCode").ToUpperInvariant())
                && (wtClassFilter == "" || wtClassFilter.Split(',').Any(c => Is(ticket, "WTClass", c.Trim())));

            #region Employee, work ticket and parent item (MakeToStock/...)

            GetForUser("/api/MakeToStock/{companyCode}/ValidateEmployeeNumber", (r, user) =>
            {
                var record = Q(r, "employeeRecord").Trim();
                var employee = Of("Employees", Co(r)).FirstOrDefault(e =>
                    ServerData.Same($"{ServerData.Str(e, "DepartmentNumber")}-{ServerData.Str(e, "EmployeeNumber")}", record)
                    || ServerData.Same(ServerData.Str(e, "DepartmentNumber") + ServerData.Str(e, "EmployeeNumber"), record));
                return Ok(employee == null
                    ? Lookup(Array.Empty<JsonNode>(), $"Employee {record} was not found in company {Co(r)}.")
                    : Lookup(new[] { employee.DeepClone() }));
            });

            GetForUser("/api/MakeToStock/ValidateWorkTicket", (r, user) =>
            {
                var companyCode = Q(r, "companyCode");
                var text = Q(r, "workTicket").Trim();
                // A scan may carry the step after a dash; the ticket itself is the part before it.
                var ticket = Ticket(companyCode, text)
                    ?? Of("WorkTickets", companyCode).FirstOrDefault(t => text.StartsWith(ServerData.Str(t, "WTNumber") + "-", StringComparison.OrdinalIgnoreCase));
                if (ticket == null)
                {
                    return Ok(Lookup(Array.Empty<JsonNode>()));
                }
                if (!Open(ticket, Q(r, "wtClassFilter")))
                {
                    return Ok(Lookup(Array.Empty<JsonNode>(), $"Work ticket {ServerData.Str(ticket, "WTNumber")} is {ServerData.Str(ticket, "StatusCode")} or not in class {Q(r, "wtClassFilter")}."));
                }
                return Ok(Lookup(new[] { TicketInfo(companyCode, ticket) }));
            });

            // The open tickets that make this parent item; an unknown item gives an empty list ("Item not found.").
            GetForUser("/api/MakeToStock/ValidateParentItem", (r, user) =>
            {
                var companyCode = Q(r, "companyCode");
                var rows = Of("WorkTickets", companyCode)
                    .Where(t => Is(t, "ParentItemCode", Q(r, "itemCode").Trim()) && Open(t, Q(r, "wtClassFilter")))
                    .Select(t => TicketInfo(companyCode, t));
                return Ok(Lookup(rows));
            });

            GetForUser("/api/MakeToStock/ValidateAltParentItem", (r, user) =>
            {
                var companyCode = Q(r, "companyCode");
                var item = Item(companyCode, Q(r, "itemCode").Trim());
                if (item == null || Is(item, "InactiveItem", "Y"))
                {
                    return Ok(Lookup(Array.Empty<JsonNode>()));
                }
                return Ok(Lookup(new JsonNode[]
                {
                    new JsonObject
                    {
                        ["CompanyCode"] = companyCode,
                        ["ItemCode"] = ServerData.Str(item, "ItemCode"),
                        ["ItemCodeDesc"] = ServerData.Str(item, "ItemDescription"),
                        ["Valuation"] = ServerData.Str(item, "Valuation"),
                        ["SalesUnitOfMeasure"] = ServerData.Str(item, "UOM"),
                        ["WarehouseCode"] = Q(r, "warehouseCode"),
                        ["CompleteTo"] = "I",
                    },
                }));
            });

            GetForUser("/api/MakeToStock/{companyCode}/ParentItemLookupPaged", (r, user) =>
            {
                var filter = Q(r, "filter").Trim();
                var rows = Of("WorkTickets", Co(r)).Where(t => Open(t, ""))
                    .Select(t => ServerData.Str(t, "ParentItemCode")).Distinct(StringComparer.OrdinalIgnoreCase)
                    .Select(code => Item(Co(r), code)).Where(i => i != null)
                    .Where(i => filter == "" || ServerData.Str(i, "ItemCode").Contains(filter, StringComparison.OrdinalIgnoreCase) || ServerData.Str(i, "ItemDescription").Contains(filter, StringComparison.OrdinalIgnoreCase))
                    .Select(i => (JsonNode)new JsonObject
                    {
                        ["ID"] = ServerData.Str(i, "ItemCode"),
                        ["ItemCode"] = ServerData.Str(i, "ItemCode"),
                        ["ItemDescription"] = ServerData.Str(i, "ItemDescription"),
                        ["CompanyCode"] = Co(r),
                        ["Valuation"] = ServerData.Str(i, "Valuation"),
                        ["UOM"] = ServerData.Str(i, "UOM"),
                    });
                return Ok(CompletionPage(rows, r));
            });

            GetForUser("/api/MakeToStock/{companyCode}/WorkTicketItemLookupPaged", (r, user) =>
            {
                var filter = Q(r, "filter").Trim();
                var rows = Of("WorkTickets", Co(r))
                    .Where(t => Open(t, Q(r, "wtClassFilter")) && (Q(r, "parentItem") == "" || Is(t, "ParentItemCode", Q(r, "parentItem"))))
                    .Where(t => filter == "" || ServerData.Str(t, "WTNumber").Contains(filter, StringComparison.OrdinalIgnoreCase))
                    .SelectMany(t => (t["Steps"]?.AsArray().OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>()).DefaultIfEmpty(null).Select(s => (JsonNode)new JsonObject
                    {
                        ["SalesOrderNo"] = ServerData.Str(t, "SalesOrderNo"),
                        ["WTNumber"] = ServerData.Str(t, "WTNumber"),
                        ["WTStep"] = ServerData.Str(s, "WTStep"),
                        ["ParentItemCode"] = ServerData.Str(t, "ParentItemCode"),
                    }));
                return Ok(CompletionPage(rows, r));
            });

            // The next free number after the highest lot/serial already used that starts with the ticket (dashes dropped).
            GetForUser("/api/MakeToStock/{companyCode}/GetSequenceSuffix", (r, user) =>
            {
                var prefix = Q(r, "workTicketNumber").Replace("-", "");
                var used = Of("LotSerials", Co(r)).Select(l => ServerData.Str(l, "LotSerialNo"))
                    .Concat(data.Rows("Users").SelectMany(u => Completions(Co(r), ServerData.Str(u, "UserCode"))).Select(p => ServerData.Str(p.Header, "Lotsn")))
                    .Where(l => l.Length > prefix.Length && l.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && l.Substring(prefix.Length).All(char.IsDigit))
                    .Select(l => decimal.Parse(l.Substring(prefix.Length)));
                return Ok(new ResponseSet { BooleanValue = true, DecimalValue = used.DefaultIfEmpty(0).Max() + 1 });
            });

            // BooleanValue false: the serial is already on hand or already collected for the item.
            GetForUser("/api/MakeToStock/ValidateSerialNumber", (r, user) =>
            {
                var companyCode = Q(r, "companyCode");
                var serial = Q(r, "serialNo").Trim();
                if (Item(companyCode, Q(r, "itemCode")) == null)
                {
                    return Done(false, $"Item {Q(r, "itemCode")} was not found in company {companyCode}.");
                }
                var onHand = Of("LotSerials", companyCode).Any(l => Is(l, "ItemCode", Q(r, "itemCode")) && Is(l, "LotSerialNo", serial) && Num(l, "QuantityOnHand") > 0);
                var collected = data.Rows("Users").SelectMany(u => Completions(companyCode, ServerData.Str(u, "UserCode")))
                    .Any(p => Is(p.Header, "ItemCode", Q(r, "itemCode")) && Is(p.Header, "Lotsn", serial));
                return Done(!onHand && !collected);
            });

            #endregion

            #region Bins and pallets

            GetForUser("/api/IMRcptBin/ValidateBin", (r, user) =>
                Done(Of("Bins", Q(r, "companyCode")).Any(b => Is(b, "WarehouseCode", Q(r, "warehouseCode")) && Is(b, "BinID", Q(r, "binID").Trim()))));

            GetForUser("/api/IMRcptBin/BinLookup", (r, user) =>
                Ok(Lookup(Of("Bins", Q(r, "companyCode")).Where(b => Is(b, "WarehouseCode", Q(r, "warehouseCode")) && ServerData.Str(b, "BinID") != "")
                    .GroupBy(b => ServerData.Str(b, "BinID"), StringComparer.OrdinalIgnoreCase).OrderBy(g => g.Key)
                    .Select(g => (JsonNode)new JsonObject { ["BinID"] = g.Key, ["QtyOnHand"] = g.Sum(b => Num(b, "QtyOnHand")), ["QtyAllocated"] = 0 }))));

            JsonNode PalletType(JsonObject t) => new JsonObject { ["PalletType"] = ServerData.Str(t, "PalletType"), ["PalletTypeDesc"] = ServerData.Str(t, "PalletTypeDesc") };

            GetForUser("/api/Pallet/PalletTypeLookup", (r, user) => Ok(Lookup(Of("PalletTypes", Q(r, "companyCode")).Select(PalletType))));

            GetForUser("/api/Pallet/ValidatePalletType", (r, user) =>
                Ok(Lookup(Of("PalletTypes", Q(r, "companyCode")).Where(t => Is(t, "PalletType", Q(r, "palletType").Trim())).Select(PalletType))));

            // The type's next number, padded to the room the company's pallet id length leaves after the type.
            GetForUser("/api/Pallet/GetNextPalletByType", (r, user) =>
            {
                var companyCode = Q(r, "companyCode");
                var type = Of("PalletTypes", companyCode).FirstOrDefault(t => Is(t, "PalletType", Q(r, "palletType")));
                if (type == null)
                {
                    return Done(false, $"Pallet type {Q(r, "palletType")} does not exist in company {companyCode}.");
                }
                var length = (int?)data.Company(companyCode)?["PalletSetup"]?["PalletLength"] ?? 10;
                var typeCode = ServerData.Str(type, "PalletType");
                var next = (int?)type["NextNumber"] ?? 1;
                while (Of("Pallets", companyCode).Any(p => Is(p, "PalletID", typeCode + next.ToString().PadLeft(length - typeCode.Length, '0'))))
                {
                    next++;
                }
                type["NextNumber"] = next + 1;
                return Done(true, "", next.ToString().PadLeft(length - typeCode.Length, '0'));
            });

            GetForUser("/api/MakeToStock/ValidatePallet", (r, user) =>
            {
                var pallet = Of("Pallets", Q(r, "companyCode")).FirstOrDefault(p => Is(p, "PalletID", Q(r, "palletID").Trim()));
                if (pallet == null)
                {
                    return Ok(Lookup(Array.Empty<JsonNode>()));
                }
                if (!Is(pallet, "WarehouseCode", Q(r, "warehouseCode")) || (Q(r, "binLocation") != "" && !Is(pallet, "BinLocation", Q(r, "binLocation"))))
                {
                    return Ok(Lookup(Array.Empty<JsonNode>(), $"Pallet {ServerData.Str(pallet, "PalletID")} is in warehouse {ServerData.Str(pallet, "WarehouseCode")} bin {ServerData.Str(pallet, "BinLocation")}."));
                }
                return Ok(Lookup(new JsonNode[]
                {
                    new JsonObject
                    {
                        ["PalletID"] = ServerData.Str(pallet, "PalletID"),
                        ["PalletType"] = ServerData.Str(pallet, "PalletType"),
                        ["WarehouseCode"] = ServerData.Str(pallet, "WarehouseCode"),
                        ["BinLocation"] = ServerData.Str(pallet, "BinLocation"),
                        ["PalletDesc"] = ServerData.Str(pallet, "PalletDesc"),
                    },
                }));
            });

            GetForUser("/api/MakeToStock/PalletLookup", (r, user) =>
                Ok(Lookup(Of("Pallets", Q(r, "companyCode"))
                    .Where(p => Is(p, "WarehouseCode", Q(r, "warehouseCode")) && (Q(r, "binLocation") == "" || Is(p, "BinLocation", Q(r, "binLocation"))))
                    .Select(p => (JsonNode)new JsonObject
                    {
                        ["PalletID"] = ServerData.Str(p, "PalletID"),
                        ["BinLocation"] = ServerData.Str(p, "BinLocation"),
                        ["WarehouseCode"] = ServerData.Str(p, "WarehouseCode"),
                        ["IsTopLevel"] = (bool?)p["IsTopLevel"] ?? true,
                        ["AllocatedOnSO"] = (bool?)p["AllocatedOnSO"] ?? false,
                    }))));

            #endregion

            #region Each completion as it is entered, and Send

            PostForUser("/api/Populate/PostPopulateMakeToStockTransaction", (r, body, user) =>
            {
                var companyCode = Q(r, "companyCode");
                var userCode = ServerData.Str(user, "UserCode");
                if (body is not JsonObject entry)
                {
                    return Done(false, "No completion was sent.");
                }
                if (!Is(entry, "CompanyCode", companyCode) || !Is(entry, "MasUserID", userCode))
                {
                    return Done(false, $"The completion is for user {ServerData.Str(entry, "MasUserID")} in company {ServerData.Str(entry, "CompanyCode")}, not {userCode} in {companyCode}.");
                }
                var ticket = Ticket(companyCode, ServerData.Str(entry, "WTNumber"));
                if (ticket == null || !Is(ticket, "ParentItemCode", ServerData.Str(entry, "ItemCode")))
                {
                    return Done(false, $"Work ticket {ServerData.Str(entry, "WTNumber")} for item {ServerData.Str(entry, "ItemCode")} does not exist in company {companyCode}.");
                }
                var alternate = (bool?)entry["IsAlternateItem"] ?? false;
                var item = Item(companyCode, alternate ? ServerData.Str(entry, "AlternateItemCode") : ServerData.Str(entry, "ItemCode"));
                var qty = Num(entry, "Qty");
                if (item == null || qty <= 0)
                {
                    return Done(false, item == null ? $"Item {ServerData.Str(entry, "AlternateItemCode")} does not exist in company {companyCode}." : "The quantity must be more than zero.");
                }
                var valuation = ServerData.Str(item, "Valuation");
                if ((valuation == "5" || valuation == "6") && ServerData.Str(entry, "Lotsn") == "")
                {
                    return Done(false, $"Item {ServerData.Str(item, "ItemCode")} needs a {(valuation == "5" ? "lot" : "serial")} number.");
                }
                if (valuation == "6" && (qty != 1 || Of("LotSerials", companyCode).Any(l => Is(l, "ItemCode", ServerData.Str(item, "ItemCode")) && Is(l, "LotSerialNo", ServerData.Str(entry, "Lotsn")) && Num(l, "QuantityOnHand") > 0)))
                {
                    return Done(false, $"Serial {ServerData.Str(entry, "Lotsn")} of item {ServerData.Str(item, "ItemCode")} is already on hand.");
                }
                var bin = ServerData.Str(entry, "BinLocation");
                if (bin != "" && !Of("Bins", companyCode).Any(b => Is(b, "WarehouseCode", ServerData.Str(entry, "WarehouseCode")) && Is(b, "BinID", bin)))
                {
                    return Done(false, $"Bin {bin} does not exist in warehouse {ServerData.Str(entry, "WarehouseCode")}.");
                }
                var completed = Completed(companyCode, ticket);
                if (!alternate && !((bool?)entry["AllowOverCompletion"] ?? false) && completed + qty > Num(ticket, "QuantityOrdered"))
                {
                    return Done(false, $"Work ticket {ServerData.Str(ticket, "WTNumber")} has {Num(ticket, "QuantityOrdered") - completed:0.##} left to complete.");
                }
                var employee = ServerData.Str(entry, "EmployeeNumber");
                entry["EmployeeNo"] = employee;
                entry["TransactionDate"] = DateTime.Now.ToString("s");
                data.Posts.Add(companyCode, userCode, CompletionCode, entry);
                return Ok(new ResponseSet { BooleanValue = true, DecimalValue = alternate ? qty : completed + qty });
            });

            // Send: each collected completion goes into stock (bin, lot/serial, pallet) and onto its ticket.
            Proceeds[CompletionCode] = (r, user) =>
            {
                var companyCode = Q(r, "companyCode");
                var posts = Completions(companyCode, ServerData.Str(user, "UserCode")).ToList();
                foreach (var post in posts)
                {
                    var e = post.Header;
                    var alternate = (bool?)e["IsAlternateItem"] ?? false;
                    var itemCode = alternate ? ServerData.Str(e, "AlternateItemCode") : ServerData.Str(e, "ItemCode");
                    var warehouse = ServerData.Str(e, "WarehouseCode");
                    var bin = ServerData.Str(e, "BinLocation");
                    var qty = Num(e, "Qty");
                    var stock = Of("Bins", companyCode).FirstOrDefault(b => Is(b, "WarehouseCode", warehouse) && Is(b, "BinID", bin) && Is(b, "ItemCode", itemCode));
                    if (stock == null)
                    {
                        data.AddRow("Bins", stock = new JsonObject { ["CompanyCode"] = companyCode, ["WarehouseCode"] = warehouse, ["BinID"] = bin, ["ItemCode"] = itemCode, ["QtyOnHand"] = 0 });
                    }
                    stock["QtyOnHand"] = Num(stock, "QtyOnHand") + qty;
                    var lotsn = ServerData.Str(e, "Lotsn");
                    if (lotsn != "")
                    {
                        var lot = Of("LotSerials", companyCode).FirstOrDefault(l => Is(l, "WarehouseCode", warehouse) && Is(l, "ItemCode", itemCode) && Is(l, "LotSerialNo", lotsn) && Is(l, "BinLocation", bin));
                        if (lot == null)
                        {
                            data.AddRow("LotSerials", lot = new JsonObject { ["CompanyCode"] = companyCode, ["WarehouseCode"] = warehouse, ["ItemCode"] = itemCode, ["LotSerialNo"] = lotsn, ["QuantityOnHand"] = 0, ["QuantityAllocated"] = 0, ["BinLocation"] = bin, ["ExpDate"] = "" });
                        }
                        lot["QuantityOnHand"] = Num(lot, "QuantityOnHand") + qty;
                    }
                    var palletId = ServerData.Str(e, "PalletID");
                    if (palletId != "")
                    {
                        var pallet = Of("Pallets", companyCode).FirstOrDefault(p => Is(p, "PalletID", palletId));
                        if (pallet == null)
                        {
                            data.AddRow("Pallets", pallet = new JsonObject { ["CompanyCode"] = companyCode, ["WarehouseCode"] = warehouse, ["PalletID"] = palletId, ["PalletType"] = ServerData.Str(e, "PalletType"), ["BinLocation"] = bin, ["IsTopLevel"] = true, ["AllocatedOnSO"] = false, ["Items"] = new JsonArray() });
                        }
                        pallet["Items"].AsArray().Add(new JsonObject { ["ItemCode"] = itemCode, ["LotSerialNo"] = lotsn, ["Quantity"] = qty });
                    }
                    var ticket = Ticket(companyCode, ServerData.Str(e, "WTNumber"));
                    if (ticket != null && !alternate)
                    {
                        ticket["QuantityCompleted"] = Num(ticket, "QuantityCompleted") + qty;
                    }
                    post.Status = "Sent";
                }
                return Ok(new ResponseSet { BooleanValue = true, Int32Value = posts.Count });
            };

            #endregion

            #region Review and deletes (Delete/{companyCode}/...)

            GetForUser("/api/Delete/{companyCode}/DeleteMakeToStockWorkTicketLookup", (r, user) =>
            {
                var rows = Completions(Co(r), Q(r, "userID"))
                    .Where(p => Q(r, "warehouseCode") == "" || Is(p.Header, "WarehouseCode", Q(r, "warehouseCode")))
                    .OrderBy(p => p.Id)
                    .Select(p =>
                    {
                        var e = p.Header;
                        var alternate = (bool?)e["IsAlternateItem"] ?? false;
                        var item = Item(p.CompanyCode, alternate ? ServerData.Str(e, "AlternateItemCode") : ServerData.Str(e, "ItemCode"));
                        var employee = Of("Employees", p.CompanyCode).FirstOrDefault(x => ServerData.Same($"{ServerData.Str(x, "DepartmentNumber")}-{ServerData.Str(x, "EmployeeNumber")}", p.EmployeeNo));
                        return (JsonNode)new JsonObject
                        {
                            ["ID"] = p.Id.ToString(),
                            ["UserId"] = p.UserCode,
                            ["HeaderKey"] = $"{p.CompanyCode}-{p.UserCode}-{CompletionCode}",
                            ["DetailKey"] = p.Id.ToString(),
                            ["CompanyCode"] = p.CompanyCode,
                            ["ItemCode"] = ServerData.Str(e, "ItemCode"),
                            ["AlternateItemCode"] = alternate ? ServerData.Str(e, "AlternateItemCode") : "",
                            ["ItemDescription"] = ServerData.Str(item, "ItemDescription"),
                            ["Valuation"] = ServerData.Str(item, "Valuation"),
                            ["TransactionQuantity"] = Num(e, "Qty"),
                            ["TransactionUnitOfMeasure"] = ServerData.Str(e, "UOM"),
                            ["TransactionDate"] = ServerData.Str(e, "TransactionDate"),
                            ["WarehouseCode"] = ServerData.Str(e, "WarehouseCode"),
                            ["BinLocation"] = ServerData.Str(e, "BinLocation"),
                            ["LotSerialNo"] = ServerData.Str(e, "Lotsn"),
                            ["PalletID"] = ServerData.Str(e, "PalletID"),
                            ["PalletType"] = ServerData.Str(e, "PalletType"),
                            ["SalesOrderNo"] = ServerData.Str(e, "SONumber"),
                            ["WorkTicketNo"] = ServerData.Str(e, "WTNumber"),
                            ["WorkTicketStep"] = ServerData.Str(e, "WTStep"),
                            ["IsCompleted"] = ((bool?)e["IsCompleted"] ?? false) ? "Y" : "N",
                            ["CostMethod"] = ServerData.Str(e, "CostingMethod"),
                            ["EmployeeNo"] = p.EmployeeNo,
                            ["EmployeeName"] = employee == null ? "" : $"{ServerData.Str(employee, "EmployeeLastName")}, {ServerData.Str(employee, "EmployeeFirstName")}",
                            ["IsScrap"] = ServerData.Str(e, "WTStep") != "",
                        };
                    });
                return Ok(Lookup(rows));
            });

            // Removes the user's collected completions the request names; false when none matched.
            IResult Remove(HttpRequest r, JsonObject user, Func<StoredPost, bool> match, string what)
            {
                if (!int.TryParse(Q(r, "tranCode"), out var code) || code != CompletionCode)
                {
                    return Done(false, $"Unknown transaction code {Q(r, "tranCode")}.");
                }
                var posts = Completions(Co(r), Q(r, "userId"))
                    .Where(p => ServerData.Same(p.UserCode, ServerData.Str(user, "UserCode")) && Is(p.Header, "WarehouseCode", Q(r, "warehouseCode")) && match(p)).ToList();
                foreach (var post in posts)
                {
                    data.Posts.Remove(post.Id);
                }
                return posts.Count > 0 ? Done(true) : Done(false, $"No collected {what} was found for user {Q(r, "userId")}.");
            }
            bool ForItem(StoredPost p, HttpRequest r) => Is(p.Header, "WTNumber", Q(r, "workTicket"))
                && (Is(p.Header, "ItemCode", Q(r, "itemCode")) || Is(p.Header, "AlternateItemCode", Q(r, "itemCode")));

            GetForUser("/api/Delete/{companyCode}/DeleteMFItem", (r, user) =>
                Remove(r, user, p => ForItem(p, r), $"completion of item {Q(r, "itemCode")} on {Q(r, "workTicket")}"));

            GetForUser("/api/Delete/{companyCode}/DeleteMFLotSerial", (r, user) =>
                Remove(r, user, p => ForItem(p, r) && Is(p.Header, "Lotsn", Q(r, "lotSn")), $"lot/serial {Q(r, "lotSn")} of item {Q(r, "itemCode")}"));

            GetForUser("/api/Delete/{companyCode}/DeleteMFItemEach", (r, user) =>
                Remove(r, user, p => p.Id.ToString() == Q(r, "detailKey") && ServerData.Same(p.EmployeeNo, Q(r, "employeeNo")), $"entry {Q(r, "detailKey")}"));

            #endregion

            #region Label printing

            GetForUser("/api/Print/GetPrintConfig", (r, user) =>
            {
                if (data.Root["PrintConfig"] is not JsonObject stored)
                {
                    return Ok(Lookup(Array.Empty<JsonNode>(), "No print configuration is set up."));
                }
                var config = stored.DeepClone().AsObject();
                config["LastUsedLabels"] = new JsonArray(data.Rows("LastUsedLabels").Where(l => Is(l, "UserID", ServerData.Str(user, "UserCode")))
                    .Select(l => (JsonNode)new JsonObject
                    {
                        ["ID"] = (int?)l["ID"] ?? 0,
                        ["PrintDirectorID"] = ServerData.Str(l, "PrintDirectorID"),
                        ["PrinterID"] = (int?)l["PrinterID"] ?? 0,
                        ["TranType"] = ServerData.Str(l, "TranType"),
                        ["LastUseLabelPattern"] = ServerData.Str(l, "LastUseLabelPattern"),
                    }).ToArray());
                return Ok(Lookup(new JsonNode[] { config }));
            });

            // Each label job is recorded (section LabelJobs); the printer must hold the label for INV.
            PostForUser("/api/Print/PostPrintMFLabel", (r, body, user) =>
            {
                if (body is not JsonObject job)
                {
                    return Done(false, "No label data was sent.");
                }
                var director = data.Root["PrintConfig"]?["PrintDirectors"]?.AsArray().OfType<JsonObject>().FirstOrDefault(d => Is(d, "ID", ServerData.Str(job, "PrintDirector")));
                var printer = director?["Printers"]?.AsArray().OfType<JsonObject>().FirstOrDefault(p => ServerData.Str(p, "ID") == ServerData.Str(job, "PrinterID"));
                if (printer == null)
                {
                    return Done(false, $"Printer {ServerData.Str(job, "PrinterID")} of print director {ServerData.Str(job, "PrintDirector")} does not exist.");
                }
                var label = printer["Labels"]?.AsArray().OfType<JsonObject>().FirstOrDefault(l => Is(l, "LabelPattern", ServerData.Str(job, "LabelFileName")) && new[] { "INV", "ANY", "ALL" }.Contains(ServerData.Str(l, "TranType")));
                if (label == null)
                {
                    return Done(false, $"Label {ServerData.Str(job, "LabelFileName")} is not set up for inventory labels on printer {ServerData.Str(printer, "Name")}.");
                }
                if (((int?)job["LabelsQty"] ?? 0) <= 0)
                {
                    return Done(false, "The number of labels must be more than zero.");
                }
                var userCode = ServerData.Str(user, "UserCode");
                var record = job.DeepClone().AsObject();
                record["UserCode"] = userCode;
                record["PrinterName"] = ServerData.Str(printer, "Name");
                record["Printed"] = DateTime.Now.ToString("s");
                data.AddRow("LabelJobs", record);
                Console.WriteLine($"Label job ({ServerData.Str(job, "CompanyCode")}, {userCode}): printer {ServerData.Str(printer, "Name")}, label {ServerData.Str(job, "LabelFileName")}, {job["LabelsQty"]} label(s) of item {ServerData.Str(job, "ItemCode")}"
                    + (ServerData.Str(job, "LotSerial") == "" ? "" : $" lot/serial {ServerData.Str(job, "LotSerial")}") + $" quantity {job["Quantity"]} {ServerData.Str(job, "UOM")}");
                if ((bool?)job["RememberLastUsedLabel"] ?? false)
                {
                    var last = data.Rows("LastUsedLabels").FirstOrDefault(l => Is(l, "UserID", userCode) && Is(l, "TranType", "INV"));
                    if (last == null)
                    {
                        data.AddRow("LastUsedLabels", last = new JsonObject { ["ID"] = data.Rows("LastUsedLabels").Count() + 1, ["UserID"] = userCode, ["TranType"] = "INV" });
                    }
                    last["PrintDirectorID"] = ServerData.Str(director, "ID");
                    last["PrinterID"] = (int?)printer["ID"] ?? 0;
                    last["LastUseLabelPattern"] = ServerData.Str(label, "LabelPattern");
                }
                return Done(true);
            });

            #endregion
        }

        // One page of a paged lookup (currentPage from 1, pageSize rows).
        static JsonObject CompletionPage(IEnumerable<JsonNode> rows, HttpRequest r)
        {
            var all = rows.ToList();
            var size = int.TryParse(Q(r, "pageSize"), out var s) && s > 0 ? s : 50;
            var page = int.TryParse(Q(r, "currentPage"), out var p) && p > 0 ? p : 1;
            var result = Lookup(all.Skip((page - 1) * size).Take(size));
            result["TotalCount"] = all.Count;
            result["CurrentPage"] = page;
            return result;
        }
    }
}
