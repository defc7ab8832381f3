/*
 * Serves the device's sales-order shipping and item-alias screens from the local database. Each
 * public method reads its arguments from a NameValueCollection and runs SQL through `_dataService`
 * or a sibling lookup helper. Results come back in a Lookup or ResponseSet wrapper. A thrown
 * exception usually becomes ErrorDescription instead of propagating. Sales-order rows are matched
 * on the composite "orderNo||companyCode" value. PopulateMaster acts as the shared staging table:
 * PostLines4SOItem writes to it, and the bill-complete, batch, alias and import-status methods
 * read or update its rows filtered by Processing.
 */
using Newtonsoft.Json;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Native;
using Evtetro.WMS.Sync.Helpers;
using Evtetro.WMS.Sync.Model;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using static Evtetro.WMS.Sync.Helpers.ExtensionMethods;

namespace Evtetro.WMS.Sync.Services
{
    public partial class Offline100Mapper : IOffline100Mapper
    {

        /// <summary>
        /// Converts the posted content into a PopulateMaster by round-tripping it through JSON,
        /// then fills in shipping-specific fields. It looks up the order lines matching the scanned
        /// item. It saves the line only when exactly one eligible line is found. DecimalValue then
        /// reports the quantity shipped plus the quantity already collected for that item.
        /// </summary>
        public async Task<ResponseRecordList<SOItemLines>> PostLines4SOItem(NameValueCollection param, object content, TransactionCode tranCode)
        {
            var companyCode = param["companyCode"];
            string json = JsonConvert.SerializeObject(content);
            PopulateMaster populateLine = JsonConvert.DeserializeObject<PopulateMaster>(json);
            // A company code in the posted body takes precedence; the query-string value is used
            // only when the body has none.
            populateLine.CompanyCode = populateLine.CompanyCode ?? companyCode;
            populateLine.PopulateItemType = "PopulateShippingItem";
            populateLine.MethodName = "PostPopulateShippingTransaction";
            populateLine.BCTransactionCode = (int)tranCode;
            populateLine.TransactionDate = DateTime.Now;
            populateLine.Date = DateTime.Now;
            // The line's comment is copied from BatchComment, so whatever the client sent in
            // Comment is replaced.
            populateLine.Comment = populateLine.BatchComment;
            populateLine.Processing = 1;
            var response = new ResponseRecordList<SOItemLines>();
            try
            {
                // UDF_10 from the posted line is passed as the alias item code, and an empty
                // warehouse code is sent to the line lookup.
                var param2 = new NameValueCollection
                {
                    { "companyCode", companyCode },
                    { "salesOrderNo", populateLine.OrderNo },
                    { "itemCode", populateLine.ItemCode },
                    { "aliasItemCode", populateLine.UDF_10 },
                    { "warehouseCode", string.Empty },
                    { "tranCode", populateLine.BCTransactionCode.ToString() }
                };
                var rsLines = await GetLines4SOItem(param2);
                // Every matching line is returned to the caller, even when no save happens, so the
                // client can choose among several lines itself.
                response.RecordList.AddRange(rsLines.RecordList);

                // When the device holds the "WH_MOSS" module key, nothing is saved here and only
                // the candidate lines are returned.
                if (!_deviceService.HasModKey("WH_MOSS"))
                {
                    // Auto-save requires a single unambiguous line with no lookup error, a
                    // valuation below 5 and multi-bin disabled. Any other case leaves BooleanValue
                    // and DecimalValue at their defaults.
                    if (rsLines.ErrorDescription.IsNullOrEmpty() && rsLines.RecordList.Any() && rsLines.RecordList.Count == 1 && rsLines.RecordList[0].Valuation.ToInt32() < 5 && rsLines.RecordList[0].MultiBinDisabled == true)
                    {
                        SOItemLines soLine = rsLines.RecordList[0];
                        populateLine.ItemCode = soLine.ItemCode;
                        populateLine.ItemCodeDesc = soLine.ItemCodeDesc;
                        // Alias quantities are converted to stock units, for example 2 scanned
                        // cases with AliasQty 12 become Qty 24. A zero or negative AliasQty leaves
                        // Qty unchanged.
                        if (soLine.AliasQty > 0)
                        {
                            populateLine.Qty = populateLine.Qty * soLine.AliasQty;
                        }

                        populateLine.BinLocation = soLine.WhseBinLocation;
                        populateLine.LineKey = soLine.LineKey;
                        populateLine.Valuation = soLine.Valuation;
                        populateLine.WarehouseCode = soLine.WarehouseCode;
                        populateLine.UOM = soLine.StandardUnitOfMeasure;

                        int saveCount = await _dataService.SaveItem(populateLine).ConfigureAwait(false);
                        response.BooleanValue = (saveCount > 0);
                        // SalesOrderItem stores the order number as "orderNo||companyCode", so the
                        // lookup builds that composite key rather than using OrderNo alone.
                        var soShippedQty = await _dataService.ExecuteDecimalAsync(
                            "select QuantityShipped from SalesOrderItem where CompanyCode = ? and SalesOrderNo = ? and LineKey = ?",
                            new object[] { companyCode, $"{populateLine.OrderNo}||{companyCode}", populateLine.LineKey }).ConfigureAwait(false);

                        // The reported total is the quantity already shipped on the order line
                        // plus what has been collected for this item under the same method name
                        // and transaction code.
                        response.DecimalValue = (soShippedQty + await GetQtyCollected4Item(populateLine.OrderNo, populateLine.ItemCode, populateLine.CompanyCode, populateLine.MethodName, tranCode).ConfigureAwait(false));
                    }
                }
            }
            catch (Exception ex)
            {
                // Lines added before the failure stay in RecordList alongside the error text.
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Lists pallets for a sales order by calling the shared overload with an empty pallet ID.
        /// The flags come from the "allocatedOnly", "limitBySalesorder" and "notTopLevelOnly" keys,
        /// each converted by NullToBool.
        /// </summary>
        public async Task<Lookup<PalletLookup>> ShippingPalletLookup(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var salesOrderNo = param["salesOrderNo"];
            var allocatedOnly = NullToBool(param["allocatedOnly"]);
            var limitBySO = NullToBool(param["limitBySalesorder"]);
            var notTopLevelOnly = NullToBool(param["notTopLevelOnly"]);
            var response = new Lookup<PalletLookup>();
            try
            {
                return await ShippingPalletLookup(companyCode, salesOrderNo, "", allocatedOnly, limitBySO, notTopLevelOnly);
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Checks a single scanned pallet through the same overload used for the pallet list,
        /// passing the "palletID" value. Here the sales-order limit is read from the "limitBySO"
        /// key.
        /// </summary>
        public async Task<Lookup<PalletLookup>> ValidateShippingPallet(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var salesOrderNo = param["salesOrderNo"];
            var palletId = param["palletID"];
            var limitBySO = NullToBool(param["limitBySO"]);
            var allocatedOnly = NullToBool(param["allocatedOnly"]);
            var notTopLevelOnly = NullToBool(param["notTopLevelOnly"]);
            var response = new Lookup<PalletLookup>();
            try
            {
                // On success, the overload's response replaces the locally created one entirely.
                response = await ShippingPalletLookup(companyCode, salesOrderNo, palletId, allocatedOnly, limitBySO, notTopLevelOnly).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;

        }

        /// <summary>
        /// Sets BillComplete on this user's shipping-advice rows for the order. BooleanValue is
        /// true when at least one row changed.
        /// </summary>
        public async Task<ResponseSet> UpdateBillComplete(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var salesOrderNo = param["salesOrderNo"];
            var userId = param["userID"];
            var billComplete = param["billComplete"];
            var tranCode = (int)TransactionCode.ShippingShippingAdvice;
            var response = new ResponseSet();
            try
            {
                // Only rows with Processing above zero and not equal to 2 are updated. Rows at 0
                // or 2 keep their BillComplete value.
                int rc = await _dataService.ExecuteQuery(
                    "update PopulateMaster set BillComplete = ? where CompanyCode = ? and OrderNo = ? and MasUserId = ? and BCTransactionCode = ? and (Processing > 0 and Processing <> 2)",
                    new object[] { billComplete, companyCode, salesOrderNo, userId, tranCode }).ConfigureAwait(false);
                response.BooleanValue = (rc > 0);
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Accepts any batch number: BooleanValue is always true and no query is made.
        /// </summary>
        public async Task<ResponseSet> ValidateSOBatchNumber(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var batchNo = param["batchNo"];
            var response = new ResponseSet
            {
                BooleanValue = true
            };
            return response;
        }

        /// <summary>
        /// Like the sales-order batch check, this always reports true without consulting the
        /// database.
        /// </summary>
        public async Task<ResponseSet> ValidateInvoicingBatchNumber(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var batchNo = param["batchNo"];
            var response = new ResponseSet
            {
                BooleanValue = true
            };
            return response;
        }

        /// <summary>
        /// Returns the lowest BatchNo among PopulateMaster rows for the order with Processing above
        /// zero. The order number is matched as given, not in the composite form.
        /// </summary>
        public async Task<string> GetSOStartedBatch(string companyCode, string salesOrderNo, int tranCode)
        {
            var response = string.Empty;
            try
            {
                // Any exception is swallowed, so callers get the initial empty string both when no
                // batch exists and when the query fails.
                response = await _dataService.ExecuteStringAsync("select BatchNo from PopulateMaster where companyCode = ? and SalesOrderNo = ? and Processing > 0 order by BatchNo limit 1",
                       new[] { companyCode, salesOrderNo }).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
            return response;
        }

        /// <summary>
        /// Builds the list of lots and serials available to ship for an item in a warehouse,
        /// optionally limited to one bin. On-hand quantity is reduced by what has already been
        /// collected and by what is allocated to other orders. Allocations for this order are
        /// attached so the client sees them.
        /// </summary>
        public async Task<Lookup<UtilLotSnLookup>> SOLotSnLookup(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var salesOrderNo = param["salesOrderNo"];
            var itemCode = param["itemCode"];
            var binLocation = param["binCode"];
            var warehouseCode = param["warehouseCode"];
            int tranCode = param["tranCode"].NullToZeroInt();
            var response = new Lookup<UtilLotSnLookup>();
            try
            {
                var sqlBin = string.Empty;
                var sqlArgs = new List<object> { companyCode, warehouseCode, itemCode };
                // A blank bin code drops the bin filter, so on-hand quantity is summed across
                // every bin of the warehouse.
                if (!binLocation.IsNullOrEmpty())
                {
                    sqlBin = "and BinLocation = ?";
                    sqlArgs.Add(binLocation);
                }
                // Only lots with a positive summed on-hand quantity are returned. If there are
                // none, the method skips all further work and RecordList stays as constructed.
                var oLotSN = await _dataService.QueryString<UtilLotSnLookup>(
                    $"select LotSerialNo, sum(QuantityOnHand) as QtyOnHand from ItemLotSerial where CompanyCode = ? and WarehouseCode = ? and ItemCode = ? {sqlBin} group by LotSerialNo having sum(QuantityOnHand) > 0 order by LotSerialNo asc",
                    sqlArgs.ToArray()).ConfigureAwait(false);

                if (oLotSN.Any())
                {
                    var oAllocatedThisSoLotSerialQty = await GetLotSnQtyAllocated4SO(companyCode, warehouseCode, salesOrderNo, binLocation, itemCode).ConfigureAwait(false);
                    //get collected in lot serial tran
                    var oCollectedLotSerialQty = await GetLotSerialQtyCollected(companyCode, warehouseCode, itemCode, binLocation, (int)TransactionCode.ShippingShippingAdvice, salesOrderNo).ConfigureAwait(false);
                    //get total lotserial qty all allocated
                    var oAllocatedLotSerialQty = await GetLotSnQtyAllocated4DiffSO(companyCode, warehouseCode, salesOrderNo, binLocation, itemCode).ConfigureAwait(false);

                    // Available quantity equals on hand minus (collected + allocated elsewhere).
                    // For example, 10 on hand with 3 collected and 2 allocated to another order
                    // leaves 5. A lot missing from either list contributes 0 for that part.
                    oLotSN.ForEach(rec =>
                    {
                        var qtyCollected = oCollectedLotSerialQty.Find(ls => ls.LotSerialNo.Equals(rec.LotSerialNo)) == null ? 0 : (decimal)oCollectedLotSerialQty.Find(ls => ls.LotSerialNo.Equals(rec.LotSerialNo)).QtyOnHand;
                        var qtyAllocated = oAllocatedLotSerialQty.Find(als => als.LotSerialNo.Equals(rec.LotSerialNo)) == null ? 0 : (decimal)oAllocatedLotSerialQty.Find(als => als.LotSerialNo.Equals(rec.LotSerialNo)).QtyOnHand;
                        rec.QtyOnHand = rec.QtyOnHand - (qtyCollected + qtyAllocated);
                    });


                    // This order's allocations are added only after the subtraction, so they are
                    // shown as QtyAllocated and not removed from availability.
                    if (oAllocatedThisSoLotSerialQty.Any())
                    {
                        oLotSN.ForEach(rec =>
                        {
                            var qtyAllocated = oAllocatedThisSoLotSerialQty.ToList().Find(als => als.LotSerialNo.Equals(rec.LotSerialNo)) == null ? 0 : (decimal)oAllocatedThisSoLotSerialQty.ToList()
                            .FirstOrDefault(als => als.LotSerialNo.Equals(rec.LotSerialNo)).QtyAllocated;
                            rec.QtyAllocated = qtyAllocated;
                        });
                        //Add any allocated Lot/Sn that might not be in location
                        var diffNoBin = oLotSN.Select(b => b.LotSerialNo).ToList();
                        // Lots allocated to this order but absent from the on-hand list are
                        // appended so they are not lost from the display.
                        var idiffNoBin = oAllocatedThisSoLotSerialQty.Where(b => !diffNoBin.Contains(b.LotSerialNo)).ToList();
                        if (idiffNoBin.Any())
                        {
                            oLotSN.AddRange(idiffNoBin);
                        }
                    }
                    // The final filter drops any record whose adjusted or appended QtyOnHand is
                    // zero or negative, including lots fully consumed by collections and
                    // allocations.
                    response.RecordList = oLotSN.Where(l => l.QtyOnHand > 0).ToList();
                }
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Lists the distinct items on a sales order, excluding the "/C" and "/M" codes, ordered by
        /// LineKey by default.
        /// </summary>
        public async Task<Lookup<ItemLookup>> SOItemLookup(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var salesOrderNo = param["salesOrderNo"];
            var sortColumn = param["sortColumn"];
            var response = new Lookup<ItemLookup>();
            var sqlString = string.Empty;
            try
            {
                sqlString = $@"select DISTINCT ItemCode, ItemCodeDesc, LineKey FROM SalesOrderItem WHERE CompanyCode = ? and SalesOrderNo = ?
                                                    AND  ItemCode <> '/C' AND ItemCode <> '/M' GROUP BY ItemCode, ItemCodeDesc, LineKey ORDER BY LineKey ASC";
                // A sort column is placed into the SQL text only when UDFFieldExists reports it as
                // a field of Item. That query joins Item so the column can be referenced. Any
                // other value keeps the LineKey ordering.
                if (!string.IsNullOrEmpty(sortColumn))
                {
                    if (await _dataService.UDFFieldExists(sortColumn, "Item"))
                    {
                        sqlString = $@"SELECT DISTINCT SalesOrderItem.ItemCode, SalesOrderItem.ItemCodeDesc, LineKey from SalesOrderItem LEFT JOIN Item ON SalesOrderItem.ItemCode = Item.ItemCode WHERE SalesOrderItem.CompanyCode = ? and SalesOrderNo = ? 
                                                    AND  SalesOrderItem.ItemCode <> '/C' AND SalesOrderItem.ItemCode <> '/M' group by SalesOrderItem.ItemCode, SalesOrderItem.ItemCodeDesc, LineKey order by {sortColumn} asc";
                    }
                }

                // Both query shapes take the company code and the composite "orderNo||companyCode"
                // order key, in that order.
                var lookupDS = await _dataService.QueryString<ItemLookup>(sqlString,
                    new[] { companyCode, $"{salesOrderNo}||{companyCode}" }).ConfigureAwait(false);

                if (lookupDS.Any())
                {
                    response.RecordList = lookupDS;
                }
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Resolves the entered code, possibly an alias, to an item and returns its description,
        /// valuation, unit of measure, and the warehouse bin and quantity.
        /// </summary>
        public async Task<Lookup<ItemInfoSet>> SOEValidateItem(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var warehouseCode = param["warehouseCode"];
            var aliasItemCode = param["aliasItemCode"];
            var itemCode = param["itemCode"];
            var strAliasItemCode = string.Empty;
            var sqlString = string.Empty;
            var response = new Lookup<ItemInfoSet>();

            // When no distinct alias is supplied, the entered item code is treated as an alias and
            // swapped for the real item code. For example, alias empty and item "ABC" gives
            // strAliasItemCode "ABC" and itemCode set to the result of GetItem4Alias("ABC"). If a
            // different alias is supplied, strAliasItemCode stays empty.
            if (aliasItemCode.IsNullOrEmpty() || string.Equals(aliasItemCode, itemCode, StringComparison.OrdinalIgnoreCase))
            {
                strAliasItemCode = itemCode;
                itemCode = await GetItem4Alias(strAliasItemCode, companyCode).ConfigureAwait(false);
            }
            await GetAlias4UOMItem(companyCode, itemCode, strAliasItemCode).ConfigureAwait(false);
            try
            {
                sqlString = @"SELECT Item.ItemCode, Item.ItemCodeDesc, Item.Valuation, Item.StandardUnitOfMeasure, 
                                                              ItemWarehouse.BinLocation as WhseBinLocation,  ItemWarehouse.QuantityOnHand 
                                                        FROM ItemWarehouse inner join Item on 
                                                         ItemWarehouse.ItemCode = Item.ItemCode AND ItemWarehouse.CompanyCode = Item.CompanyCode where ItemWarehouse.CompanyCode = ? AND ItemWarehouse.WarehouseCode = ?  
                                                        AND ItemWarehouse.ItemCode = ?";
                var sqlArgs = new[] { companyCode, warehouseCode, itemCode };
                // Codes starting with "/" are looked up in Item alone and given a blank bin and
                // zero on-hand quantity, since no ItemWarehouse row is required. This branch is
                // reached only when the alias swap above set strAliasItemCode.
                if (strAliasItemCode.StartsWith("/", StringComparison.OrdinalIgnoreCase))
                {
                    sqlString = @"SELECT ItemCode, ItemCodeDesc, Valuation, StandardUnitOfMeasure, '' AS WhseBinLocation, 0.0 AS QuantityOnHand 
                                                        FROM Item WHERE CompanyCode = ? AND ItemCode = ?";
                    sqlArgs = new[] { companyCode, itemCode };
                }

                var lookupDS = await _dataService.QueryString<ItemInfoSet>(sqlString, sqlArgs);

                if (lookupDS.Any())
                {
                    // ToList forces the Select to run, which gives each record with a null
                    // Valuation the value "1".
                    lookupDS.Select(i => i.Valuation = i.Valuation ?? "1").ToList();
                    response.RecordList = lookupDS;
                }
                else
                {
                    // An unknown code starting with "*" is accepted as a placeholder item with
                    // valuation "1" and zero quantity. Any other unknown code produces the
                    // not-found message.
                    if (itemCode.StartsWith("*", StringComparison.OrdinalIgnoreCase))
                    {
                        response.RecordList.Add(new ItemInfoSet
                        {
                            ItemCode = itemCode,
                            Valuation = "1",
                            QuantityOnHand = 0
                        });
                    }
                    else
                    {
                        response.ErrorDescription = $"Item {itemCode} was not found in the database, not even as an alias item.  Please check you itemcode or use the Lookup function.";
                    }
                }
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Confirms that the code exists as an item for the company, excluding item types 3, 4 and
        /// 5. An empty result becomes an error message, not an empty list.
        /// </summary>
        public async Task<Lookup<ItemInfoSet>> AliasValidateItem(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            string aliasItemCode = param["itemCode"];
            var response = new Lookup<ItemInfoSet>();
            try
            {
                var lookupDs = await _dataService.QueryString<ItemInfoSet>(
                    "select ItemCode, ItemCodeDesc from Item where CompanyCode = ? and ItemCode = ? AND ItemType NOT IN ('3', '4', '5')",
                    new[] { companyCode, aliasItemCode }).ConfigureAwait(false);

                if (lookupDs.Any())
                {
                    response.RecordList = lookupDs;
                }
                else
                {
                    response.ErrorDescription = $"The item {aliasItemCode} was not found in the database.  Please check you itemcode or use the Lookup function.";
                }
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Returns every item for the company except types 3, 4 and 5, sorted by ItemCode. This is
        /// the same filter used when validating an alias target.
        /// </summary>
        public async Task<Lookup<ItemLookup>> AliasItemLookup(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var sqlString = string.Empty;
            var response = new Lookup<ItemLookup>();
            try
            {
                sqlString = "SELECT ItemCode, ItemCodeDesc FROM Item WHERE ItemType NOT IN ('3', '4', '5') and CompanyCode = ? ORDER BY ItemCode ASC";
                var lookupDS = await _dataService.QueryString<ItemLookup>(sqlString, new[] { companyCode }).ConfigureAwait(false);
                if (lookupDS.Any())
                {
                    response.RecordList = lookupDS;
                }
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// An alias is accepted only if it is neither in AliasItem nor pending in PopulateMaster
        /// with Processing above zero. Both rejections return the same message and leave
        /// ErrorDescription empty.
        /// </summary>
        public async Task<ResponseSet> ValidateAlias(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var itemAlias = param["itemAlias"];
            var response = new ResponseSet();
            try
            {
                var count = await _dataService.ExecuteIntAsync("select count(*) from AliasItem where CompanyCode = ? and AliasItemNo = ?",
                    new[] { companyCode, itemAlias }).ConfigureAwait(false);

                if (count > 0)
                {
                    response.BooleanValue = false;
                    response.StringValue = "Alias already exists.";
                    return response;
                }

                // This second check catches aliases created on the device but not yet stored in
                // AliasItem.
                count = await _dataService.ExecuteIntAsync("select count(*) from PopulateMaster where CompanyCode= ? and AliasItem = ? and Processing > 0",
                    new[] { companyCode, itemAlias }).ConfigureAwait(false);
                if (count > 0)
                {
                    response.BooleanValue = false;
                    response.StringValue = "Alias already exists.";
                    return response;
                }
                response.BooleanValue = true;
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Int32Value counts the user's PopulateMaster rows with Processing in the range [0, 2).
        /// Int64Value is fixed at 0, and BooleanValue is true whenever the query succeeds.
        /// </summary>
        public async Task<ResponseSet> GetUserImportStatus(NameValueCollection param)
        {
            var userId = param["userId"];
            var response = new ResponseSet();
            try
            {
                response.Int32Value = await _dataService.ExecuteIntAsync("SELECT count(*) FROM PopulateMaster WHERE UserID = ? and (Processing >= 0 AND Processing < 2)",
                    new[] { userId });
                response.Int64Value = 0;
                response.BooleanValue = true;
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Same count as GetUserImportStatus, restricted to one transaction code. A missing or
        /// non-numeric "tranCode" becomes 0 through NullToZeroInt.
        /// </summary>
        public async Task<ResponseSet> GetUserTranImportStatus(NameValueCollection param)
        {
            var userId = param["userId"];
            var tranCode = param["tranCode"].NullToZeroInt();

            var response = new ResponseSet();
            try
            {
                response.Int32Value = await _dataService.ExecuteIntAsync("SELECT count(*) FROM PopulateMaster WHERE UserID = ? and BCTransactionCode = ? and (Processing >= 0 AND Processing < 2)",
                    new object[] { userId, tranCode });
                response.Int64Value = 0;
                response.BooleanValue = true;

            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Passes the company, order and transaction code from the query string to the typed
        /// overload, which does the lookup.
        /// </summary>
        public async Task<Lookup<ItemWithAlias>> GetItemsWithAlias(NameValueCollection param)
        {

            var companyCode = param["companyCode"];
            var orderNo = param["orderNo"];
            var tranCode = param["tranCode"].NullToZeroInt();
            return await GetItemsWithAlias(companyCode, orderNo, tranCode);
        }

        /// <summary>
        /// Reads the company from the "companyCode1" key and passes an empty order number and
        /// transaction code 0 to the same overload.
        /// </summary>
        public async Task<Lookup<ItemWithAlias>> GetAllItemsWithAlias(NameValueCollection param)
        {
            var companyCode = param["companyCode1"];
            return await GetItemsWithAlias(companyCode, "", 0);
        }
    }
}
