/*
 * Implements the sales-order, bin and lot/serial operations of the offline mapper against the
 * local database reached through _dataService. Most of these methods build parameterised SQL from
 * a request's NameValueCollection. Optional clauses are spliced in with string.Format, and the
 * positional arguments are appended in the same order as the ? placeholders they fill. The Delete*
 * methods remove or sum collected rows in PopulateMaster. The SO* methods and GetLines4SOItem
 * combine ItemLotSerial stock, allocations and collected quantities to report what is still
 * available or outstanding. Failures are caught and returned in ErrorDescription rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Native;
using Evtetro.WMS.Sync.Helpers;

namespace Evtetro.WMS.Sync.Services
{
    public partial class Offline100Mapper : IOffline100Mapper
    {

        /// <summary>
        /// Deletes the PopulateMaster rows a user collected for one item in one bin under one
        /// transaction code. BooleanValue is set to true whenever the statement runs, even if no
        /// row matched.
        /// </summary>
        public async Task<ResponseSet> DeleteItemInBinRecord(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var userId = param["userId"];
            var warehouseCode = param["warehouseCode"];
            var itemCode = param["itemCode"];
            var tranCode = param["tranCode"].NullToZeroInt();
            var altBin = param["altbin"].NullToEmptyString();
            var bin = param["bin"].NullToEmptyString();
            var strAltBin = string.Empty;

            var response = new ResponseSet();

            try
            {
                // Warehouse filter used by default. A warehouse transfer switches it to the
                // destination column ToWarehouseCode.
                var strWHCode = " AND WarehouseCode = ? ";
                if (!string.IsNullOrEmpty(altBin))
                    strAltBin = " AND AltBinLocation = ?";

                if (tranCode == (int)TransactionCodes.WarehouseTransfer)
                {
                    strWHCode = " and ToWarehouseCode = ?";
                }

                // Arguments follow the placeholder order of the final SQL: company, user,
                // transaction, item, bin, then the optional alternate bin, then the warehouse. A
                // null warehouseCode is sent as an empty string, so it only matches empty stored
                // values.
                var args = new List<object> { companyCode, userId, tranCode, itemCode, bin };
                if (!string.IsNullOrEmpty(altBin))
                    args.Add(altBin);
                args.Add(warehouseCode ?? string.Empty);

                // {0} (alternate bin) comes before {1} (warehouse) so the clause order matches the
                // argument list built above.
                await _dataService.ExecuteQuery(string.Format("delete from PopulateMaster where CompanyCode = ? and MasUserId = ? and BCTransactionCode = ? and ItemCode = ? and BinLocation = ? {0} {1}", strAltBin, strWHCode), args.ToArray()).ConfigureAwait(false);
                response.BooleanValue = true;
            }
            catch (Exception e)
            {
                response.ErrorDescription = e.Message;
                response.BooleanValue = false;
            }

            return response;
        }

        /// <summary>
        /// Deletes a user's collected rows for one lot/serial number of an item. The filter depends
        /// on the transaction code. Unlike DeleteItemInBinRecord, success here means at least one
        /// row was actually deleted.
        /// </summary>
        public async Task<ResponseSet> DeleteLotSerialRecord(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var userId = param["userId"];
            var warehouseCode = param["warehouseCode"];
            var orderNo = param["orderNo"];
            var tranCode = param["tranCode"].NullToZeroInt();
            var lotSn = param["lotSn"];
            var itemCode = param["itemCode"];
            var strExtraColumn = string.Empty;

            var response = new ResponseSet();

            try
            {
                var strWHCode = " AND WarehouseCode = ? ";
                var extraArgs = new List<object>();
                // Warehouse argument kept in its own list so the cases below can drop it together
                // with its clause.
                var whArgs = new List<object> { warehouseCode ?? string.Empty };

                switch (tranCode)
                {
                    // Purchase receipts are matched on the purchase order number instead of the
                    // warehouse.
                    case (int)TransactionCodes.PurchaseReceipt:
                        strWHCode = string.Empty;
                        whArgs.Clear();
                        strExtraColumn = " AND PurchaseOrderNo = ? ";
                        extraArgs.Add(orderNo ?? string.Empty);
                        break;

                    case (int)TransactionCodes.WarehouseTransfer:
                        strWHCode = " and ToWarehouseCode = ?";
                        break;

                    // The three stock issue codes share one filter: match on OrderNo and ignore
                    // the warehouse.
                    case (int)TransactionCodes.StockIssue:
                    case (int)TransactionCodes.StockIssueConversion:
                    case (int)TransactionCodes.StockIssueCount:
                        strWHCode = string.Empty;
                        whArgs.Clear();
                        strExtraColumn = " AND OrderNo = ? ";
                        extraArgs.Add(orderNo ?? string.Empty);
                        break;
                }

                // Argument order is base filters, then extraArgs for {0}, then whArgs for {1},
                // matching the SQL string below. A code not listed in the switch keeps the
                // WarehouseCode filter and adds no order filter.
                var args = new List<object> { companyCode, userId, tranCode, itemCode, lotSn };
                args.AddRange(extraArgs);
                args.AddRange(whArgs);

                var iRowsAffected = await _dataService.ExecuteQuery(string.Format("delete from PopulateMaster where CompanyCode = ? and MasUserId = ? and BCTransactionCode = ? and ItemCode =?  and LotSn = ? {0} {1}", strExtraColumn, strWHCode), args.ToArray()).ConfigureAwait(false);
                // Zero rows affected (nothing matched) reports false without an ErrorDescription.
                // This lets a caller tell "not found" apart from an exception.
                response.BooleanValue = iRowsAffected > 0;
            }
            catch (Exception e)
            {
                response.ErrorDescription = e.Message;
                response.BooleanValue = false;
            }

            return response;
        }

        public async Task<ResponseSet> MIDWAY_DeleteReviewItem(NameValueCollection param)
        {
            var response = new ResponseSet();

            return response;
        }

        public async Task<List<DelItemLookupFull>> JalnoRo_DeleteItemLookupFull(NameValueCollection param)
        {
            return new List<DelItemLookupFull>();
        }

        /// <summary>
        /// Queries the collected lot/serial quantities of an item from PopulateMaster.
        /// </summary>
        /// <param name="param">param["tranCode"]</param>
        /// <returns>Lookup </returns>
        public async Task<Lookup<LotSnLookup>> DeleteLotSnLookup(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var warehouseCode = param["warehouseCode"];
            var itemCode = param["itemCode"];
            var binLocation = param["binLocation"];
            var userId = param["userId"];
            // A missing tranCode becomes an empty string before ToInt is applied.
            var tranCode = param["tranCode"].NullToEmptyString().ToInt();
            // orderNo is normalised to an empty string, so the overload never receives null for
            // it.
            var orderNo = param["orderNo"].NullToEmptyString();

            return await DeleteLotSnLookup(companyCode, warehouseCode, itemCode, binLocation, userId, tranCode, orderNo).ConfigureAwait(false);
        }

        /// <summary>
        /// Queries the collected lot/serial quantities of an item from PopulateMaster.
        /// </summary>
        /// <returns>Lookup </returns>
        public async Task<Lookup<LotSnLookup>> DeleteLotSnLookup(string companyCode, string warehouseCode, string itemCode, string binLocation, string userID, int tranCode, string orderNo = "")
        {
            // Returns one LotSnLookup per LotSN with the summed Qty of the matching collected
            // rows, where Processing is at least 0. If the query throws, RecordList stays unset
            // and only ErrorDescription is filled.
            var response = new Lookup<LotSnLookup>();
            var strQuery = string.Empty;
            var strExtraColumn1 = string.Empty;
            var strExtraColumn2 = string.Empty;
            var extraArgs1 = new List<object>();
            var extraArgs2 = new List<object>();

            try
            {
                // {0} sits right after CompanyCode in the SQL, so extraArgs1 is placed directly
                // after companyCode in the argument list.
                strExtraColumn1 = "and WarehouseCode = ?";
                extraArgs1.Add(warehouseCode ?? string.Empty);

                switch (tranCode)
                {
                    case (int)TransactionCodes.PurchaseReceipt:
                        strExtraColumn2 = " and PurchaseOrderNo = ? ";
                        extraArgs2.Add(orderNo ?? string.Empty);
                        break;
                    case (int)TransactionCodes.WarehouseTransfer:
                        strExtraColumn1 = "and ToWarehouseCode = ?";
                        break;
                    // A stock issue count sums across all warehouses. The clause and its argument
                    // are removed together so the placeholder count stays right.
                    case (int)TransactionCodes.StockIssueCount:
                        strExtraColumn1 = string.Empty;
                        extraArgs1.Clear();
                        break;
                    // RMA receipts filter on the RMA number. Purchase receipts use the same slot
                    // for the purchase order number.
                    case (int)TransactionCodes.RMAReceipt:
                        strExtraColumn2 = " and RMANo = ? ";
                        extraArgs2.Add(orderNo ?? string.Empty);
                        break;
                }

                var args = new List<object> { companyCode };
                args.AddRange(extraArgs1);
                args.Add(userID);
                args.Add(tranCode);
                args.Add(itemCode);

                // Only an exact empty string skips the bin filter. A null binLocation takes the
                // else branch and filters on BinLocation = '' through the ?? below.
                if (binLocation == string.Empty)
                {
                    strQuery =
                        string.Format(
                            "select LotSN, SUM(Qty) from PopulateMaster where Processing >= 0 and CompanyCode = ? {0} and MasUserID = ? AND BCTransactionCode = ? AND ItemCode = ? {1} GROUP BY LotSN",
                            strExtraColumn1, strExtraColumn2);
                }
                else
                {
                    strQuery = string.Format("select LotSN, SUM(Qty) from PopulateMaster where Processing >= 0 and CompanyCode = ? {0} and MasUserID = ? and BCTransactionCode = ? AND ItemCode = ?" +
                                             " AND BinLocation = ? {1} GROUP BY LotSN",
                                             strExtraColumn1, strExtraColumn2);
                    args.Add(binLocation ?? string.Empty);
                }

                // extraArgs2 is added last because {1} follows ItemCode, and follows BinLocation
                // when that filter is present. For example, a purchase receipt with bin "A1" sends
                // company, warehouse, user, tranCode, item, "A1", orderNo.
                args.AddRange(extraArgs2);

                response.RecordList = await _dataService.QueryString<LotSnLookup>(strQuery, args.ToArray()).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                response.ErrorDescription = e.Message;
            }

            return response;
        }

        /// <summary>
        /// Queries the collected bin quantities of an item from PopulateMaster.
        /// </summary>
        /// <param name="param">param["tranCode"]</param>
        /// <returns>Lookup </returns>
        public async Task<Lookup<LotSnLookup>> DeleteBinLookup(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var warehouseCode = param["warehouseCode"];
            var itemCode = param["itemCode"];
            var userId = param["userId"];
            var tranCode = param["tranCode"].NullToEmptyString().ToInt();
            var orderNo = param["orderNo"].NullToEmptyString();

            return await DeleteBinLookup(companyCode, warehouseCode, itemCode, userId, tranCode, orderNo).ConfigureAwait(false);
        }

        /// <summary>
        /// Queries the collected bin quantities of an item from PopulateMaster.
        /// </summary>
        /// <returns>Lookup </returns>
        public async Task<Lookup<LotSnLookup>> DeleteBinLookup(string companyCode, string warehouseCode, string itemCode, string userID, int tranCode, string orderNo = "")
        {
            // Same aggregation as DeleteLotSnLookup but grouped by BinLocation, so each record's
            // LotSN-mapped column carries a bin code. There is no bin filter and no
            // StockIssueCount or RMA case.
            var response = new Lookup<LotSnLookup>();
            var strQuery = string.Empty;
            var strExtraColumn1 = string.Empty;
            var strExtraColumn2 = string.Empty;
            var extraArgs2 = new List<object>();

            try
            {
                // This clause is always present (WarehouseCode or ToWarehouseCode), so the
                // warehouse value is always the second argument below.
                strExtraColumn1 = "and WarehouseCode = ?";

                switch (tranCode)
                {
                    case (int)TransactionCodes.PurchaseReceipt:
                        strExtraColumn2 = " and PurchaseOrderNo = ? ";
                        extraArgs2.Add(orderNo ?? string.Empty);
                        break;
                    case (int)TransactionCodes.WarehouseTransfer:
                        strExtraColumn1 = "and ToWarehouseCode = ?";
                        break;
                }

                strQuery =
                    string.Format(
                        "select BinLocation, SUM(Qty) from PopulateMaster where Processing >= 0 and CompanyCode = ? {0} and MasUserID = ? AND BCTransactionCode = ? AND ItemCode = ? {1} GROUP BY BinLocation",
                        strExtraColumn1, strExtraColumn2);

                // A null warehouseCode is bound as an empty string. The order number goes last
                // because {1} follows ItemCode.
                var args = new List<object> { companyCode, warehouseCode ?? string.Empty, userID, tranCode, itemCode };
                args.AddRange(extraArgs2);

                response.RecordList = await _dataService.QueryString<LotSnLookup>(strQuery, args.ToArray()).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                response.ErrorDescription = e.Message;
            }

            return response;
        }

        /// <summary>
        /// Gets the transaction box number (PackageNo)
        /// </summary>
        /// <param name="param">companyCode, salesOrderNo, masUserID</param>
        /// <returns></returns>
        public async Task<ResponseSet> GetNextBox(NameValueCollection param)
        {
            // Builds the next package (box) number for a user's sales order from the highest
            // PackageNo already in PopulateMaster.
            var companyCode = param["companyCode"];
            var salesOrderNo = param["salesOrderNo"];
            var userId = param["masUserID"];
            var response = new ResponseSet();


            const char paddingChar = '0';

            try
            {
                // Takes the single row whose PackageNo sorts highest for this company, user and
                // order.
                var strBoxNo = await _dataService.ExecuteStringAsync(
                    "select PackageNo from PopulateMaster where CompanyCode = ? and MasUserId = ? and OrderNo = ? order by PackageNo desc limit 1", companyCode, userId, salesOrderNo).ConfigureAwait(false);
                // With no existing package the first box number is "00001".
                if (strBoxNo.IsNullOrEmpty())
                {
                    response.StringValue = "00001";
                    response.BooleanValue = true;
                }
                else
                {
                    // A value above 9999 restarts the count, so the result becomes "0001".
                    if (Convert.ToInt32(strBoxNo) > 9999)
                        strBoxNo = "0";

                    // Example: stored "0007" gives 7 + 1 = 8, padded to "0008". A non-numeric
                    // PackageNo makes Convert.ToInt32 throw, and the catch then reports failure.
                    response.StringValue = (Convert.ToInt32(strBoxNo) + 1).ToString().PadLeft(4, paddingChar);
                    response.BooleanValue = true;
                }
            }
            catch (Exception e)
            {
                response.ErrorDescription = e.Message;
                response.BooleanValue = false;
            }
            return response;
        }

        /// <summary>
        /// Get List of bins and allocated quantity, this will filter out bins where the qty on hand has been allocated.
        /// </summary>
        /// <param name="companyCode"></param>
        /// <param name="warehouseCode"></param>
        /// <param name="itemCode"></param>
        /// <param name="salesOrderNo"></param>
        /// <returns></returns>
        public async Task<Lookup<BinQtyAllocated>> SOBinLookup(NameValueCollection param)
        {
            // Lists the bins that still have free stock of an item for this sales order. The free
            // quantity is computed through the adjustments below.
            var companyCode = param["companyCode"];
            var warehouseCode = param["warehouseCode"];
            var itemCode = param["itemCode"];
            var salesOrderNo = param["salesOrderNo"];
            var response = new Lookup<BinQtyAllocated>();

            try
            {
                // Sums QuantityOnHand minus QuantityAllocated per bin and keeps positive totals
                // only. Because the WHERE tests MultiBin.LocationType, rows with no matching
                // MultiBin row drop out (NULL <> 'W' is not true), so this left join behaves like
                // an inner join.
                var bins = await _dataService.QueryString<BinQtyAllocated>("select ItemLotSerial.BinLocation as BinID, sum(QuantityOnHand-QuantityAllocated) as QtyOnHand, MultiBin.BinLocationDesc as BinDescription from ItemLotSerial left join MultiBin on ItemLotSerial.CompanyCode=MultiBin.CompanyCode and ItemLotSerial.BinLocation=MultiBin.BinLocation and ItemLotSerial.WarehouseCode=MultiBin.WarehouseCode where ItemLotSerial.CompanyCode = ? and ItemLotSerial.ItemCode = ? and ItemLotSerial.WarehouseCode = ? and MultiBin.LocationType <> 'W' group by ItemLotSerial.BinLocation, BinLocationDesc having sum(QuantityOnHand-QuantityAllocated) > 0 order by ItemLotSerial.BinLocation asc", companyCode, itemCode, warehouseCode).ConfigureAwait(false);

                // With no bin in stock the method returns without RecordList, and the allocations
                // for this order are not listed either.
                if (bins.Any())
                {
                    // The three adjustment lists are fetched once, before the synchronous per-bin
                    // loop that matches them by BinID.
                    var oAllocBinQty = await GetBinQtyAllocated4DiffSO(companyCode, warehouseCode, salesOrderNo, itemCode);
                    var oAllocSoBinQty = await GetBinQtyAllocated4SO(companyCode, warehouseCode, salesOrderNo, itemCode);
                    var oBinCollected = await GetBinsFromQtyCollected(companyCode, warehouseCode, itemCode);

                    // Example for one bin: base 10, allocated to other orders 3 gives 7. Adding
                    // this order's allocation of 2 gives 9. Subtracting 4 already collected leaves
                    // 5.
                    bins.ForEach(bin =>
                    {
                        var oItemQty = oAllocBinQty.FirstOrDefault(ab => ab.BinID == bin.BinID);
                        if (oItemQty != null)
                            bin.QtyOnHand = bin.QtyOnHand - oItemQty.QtyOnHand;

                        var item = oAllocSoBinQty.FirstOrDefault(ab => ab.BinID == bin.BinID);
                        if (item != null)
                        {
                            // Quantity reserved for this same order is added back, and its
                            // allocated amount is copied onto the bin.
                            bin.QtyOnHand = bin.QtyOnHand + item.QtyOnHand;
                            bin.QtyAllocated = item.QtyAllocated;
                        }

                        var itemx = oBinCollected.FirstOrDefault(ab => ab.BinID == bin.BinID);
                        if (itemx != null)
                        {
                            bin.QtyOnHand = bin.QtyOnHand - itemx.QtyOnHand;
                        }
                    });

                    // Bins allocated to this order but missing from the stock query are appended
                    // as they come from GetBinQtyAllocated4SO, with no stock or collected
                    // adjustment.
                    if (oAllocSoBinQty.Any())
                    {
                        var notList = bins.Select(b => b.BinID).ToList();
                        var lst = oAllocSoBinQty.Where(b => !notList.Contains(b.BinID)).ToList();

                        bins.AddRange(lst);
                    }

                    // Drops every bin whose adjusted quantity is zero or negative, including
                    // appended ones.
                    bins.RemoveAll(b => b.QtyOnHand <= 0);

                    response.RecordList = bins;
                }
            }
            catch (Exception e)
            {
                response.ErrorDescription = e.Message;
            }

            return response;
        }

        /// <summary>
        /// Check Bin to ensure it exist and has qty in stock
        /// </summary>
        /// <param name="companyCode"></param>
        /// <param name="warehouseCode"></param>
        /// <param name="itemCode"></param>
        /// <param name="salesOrderNo"></param>
        /// <returns></returns>
        public async Task<ResponseSet> SOValidateBin(NameValueCollection param)
        {
            // Reports whether a bin still has stock of the item once allocations to other sales
            // orders are taken off. DecimalValue carries the remaining quantity.
            var companyCode = param["companyCode"];
            var warehouseCode = param["warehouseCode"];
            var itemCode = param["itemCode"];
            var binCode = param["binCode"];
            var salesOrder = param["salesOrderNo"].NullToEmptyString();

            var response = new ResponseSet();

            try
            {
                // Here an inner join to MultiBin excludes bins of location type 'W', matching the
                // filter used by SOBinLookup.
                response.DecimalValue = await _dataService.ExecuteDecimalAsync("select sum(QuantityOnHand) " +
                        "from ItemLotSerial inner join MultiBin on ItemLotSerial.CompanyCode = MultiBin.CompanyCode and ItemLotSerial.WarehouseCode = MultiBin.WarehouseCode and ItemLotSerial.BinLocation=MultiBin.BinLocation  " +
                        "where MultiBin.LocationType <> 'W' and ItemLotSerial.CompanyCode = ? and ItemLotSerial.ItemCode = ? and  ItemLotSerial.BinLocation = ? and ItemLotSerial.WarehouseCode = ? ", companyCode, itemCode, binCode, warehouseCode).ConfigureAwait(false);

                // Example: 12 on hand with 5 allocated to other orders leaves 7, so BooleanValue
                // is true. If the helper throws, BooleanValue keeps its default and only
                // ErrorDescription is set.
                response.DecimalValue = response.DecimalValue - await GetBinQtyAllocated4DiffSO(companyCode, warehouseCode, salesOrder, itemCode, binCode).ConfigureAwait(false);

                response.BooleanValue = response.DecimalValue > 0;
            }
            catch (Exception e)
            {
                response.ErrorDescription = e.Message;
            }

            return response;
        }

        /// <summary>
        /// Get unresolved lines, this will filteres out qty collected.
        /// </summary>
        /// <param name="companyCode"></param>
        /// <param name="warehouseCode"></param>
        /// <param name="itemCode"></param>
        /// <param name="salesOrder"></param>
        /// <returns></returns>
        public async Task<Lookup<UnresolvedLine>> GetUnresolvedLines(NameValueCollection param)
        {
            // Request wrapper. Note that the overload takes tranCode before sortColumn.
            var companyCode = param["companyCode"];
            var salesOrderNo = param["salesOrderNo"];
            var sortColumn = param["sortColumn"];
            var tranCode = param["tranCode"].NullToZeroInt();

            return await GetUnresolvedLines(companyCode, salesOrderNo, tranCode, sortColumn).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the sales order lines for an item as per SO Number
        /// </summary>
        /// <param name="companyCode"></param>
        /// <param name="salesOrderNo"></param>
        /// <param name="aliasItemCode"></param>
        /// <param name="itemCode"></param>
        /// <param name="tranCode"></param>
        /// <param name="warehouseCode"></param>
        /// <returns></returns>
        public async Task<Lookup<SOItemLines>> GetLines4SOItem(NameValueCollection param)
        {
            // Returns the order lines for an item, each with its shipped quantity raised by what
            // is already collected. If no item code can be resolved, or no line matches,
            // RecordList stays unset.
            var companyCode = param["companyCode"];
            var salesOrderNo = param["salesOrderNo"];
            var aliasItemCode = param["aliasItemCode"];
            var itemCode = param["itemCode"];
            var tranCode = param["tranCode"].NullToZeroInt();
            var warehouseCode = param["warehouseCode"];

            string strAliasItemCode;
            var strQuery = string.Empty;

            var response = new Lookup<SOItemLines>();

            try
            {
                var strWTGetParent = " , '' AS WTPArent ";

                // When the device has the WH_JOB_OPS module key and the transaction is a stock
                // issue conversion, the scanned code is resolved to an item through
                // GetItemBySmartPartNumber. The JT158_WTParent column is then selected as WTPArent
                // instead of an empty string.
                if (_deviceService.HasModKey("WH_JOB_OPS") && tranCode == (int) TransactionCodes.StockIssueConversion)
                {
                    var smItem = await GetItemBySmartPartNumber(companyCode, salesOrderNo, itemCode).ConfigureAwait(false);

                    itemCode = smItem;
                    strWTGetParent = " , JT158_WTParent AS WTPArent ";
                }

                strAliasItemCode = string.Empty;

                // If a different alias code is supplied, the two codes trade places: the given
                // item code becomes the one used in the query filter. Otherwise the alias is
                // looked up from itemCode.
                if (!(aliasItemCode.IsNullOrEmpty() || string.Equals(aliasItemCode, itemCode, StringComparison.InvariantCultureIgnoreCase)))
                {
                    strAliasItemCode = itemCode;
                    itemCode = aliasItemCode;
                }
                else
                {
                    strAliasItemCode = await GetItem4Alias(itemCode, companyCode);
                }

                // From here on strAliasItemCode is the code matched against
                // SalesOrderItem.ItemCode.
                if (!string.IsNullOrEmpty(strAliasItemCode))
                {
                    await GetAliasUOM4Item(companyCode, itemCode, strAliasItemCode);

                    // The warehouse filter and its argument are added only when a warehouse is
                    // given, keeping the placeholder count and argument count equal.
                    var extraClause = " AND SalesOrderItem.WarehouseCode = ? ";
                    if (warehouseCode.IsNullOrEmpty())
                        extraClause = string.Empty;

                    strQuery = string.Format(@"SELECT Item.ItemCode, Item.ItemCodeDesc, Item.Valuation, StandardUnitOfMeasure, UnitOfMeasure AS SalesUnitOfMeasure, UnitOfMeasureConvFactor as SalesUMConvFctr, LineKey, QuantityOrdered, QuantityBackordered, QuantityShipped, SalesOrderItem.WarehouseCode, Item.ProductType {0}
                                                       FROM SalesOrderItem inner join Item on SalesOrderItem.ItemCode = Item.ItemCode where Item.CompanyCode = ? and SalesOrderNo = ? 
                                                       AND SalesOrderItem.ItemCode = ? {1}", strWTGetParent, extraClause);

                    // Codes beginning with "*" are read from SalesOrderItem alone without joining
                    // Item. The sales unit is reused as the standard unit, and ProductType is
                    // returned as empty.
                    if (itemCode.StartsWith("*", StringComparison.CurrentCultureIgnoreCase))
                        strQuery = string.Format(@"SELECT ItemCode, ItemCodeDesc, Valuation, UnitOfMeasure AS StandardUnitOfMeasure, UnitOfMeasure AS SalesUnitOfMeasure, UnitOfMeasureConvFactor as SalesUMConvFctr, LineKey, QuantityOrdered, QuantityBackordered, QuantityShipped, WarehouseCode, '' AS ProductType {0}
                                                        FROM SalesOrderItem WHERE CompanyCode = ? and SalesOrderNo = ? AND ItemCode = ? {1}", strWTGetParent, extraClause);

                    // SalesOrderNo is matched on a composite key of order number and company. For
                    // example, order "S100" in company "ABC" becomes "S100||ABC".
                    var strSalesOrderNo = string.Format("{0}||{1}", salesOrderNo, companyCode);
                    var queryArgs = new List<object> { companyCode, strSalesOrderNo, strAliasItemCode };
                    if (!warehouseCode.IsNullOrEmpty())
                        queryArgs.Add(warehouseCode);

                    var lstLines = await _dataService.QueryString<SOItemLines>(strQuery, queryArgs.ToArray()).ConfigureAwait(false);

                    if (lstLines.Any())
                    {
                        await lstLines.ForEachAsync(async (item) =>
                        {
                            // Missing unit of measure, conversion factor and valuation get
                            // defaults, so a factor of 0 is treated as 1.
                            item.SalesUnitOfMeasure = item.SalesUnitOfMeasure ?? item.StandardUnitOfMeasure;

                            if (item.SalesUMConvFctr == 0)
                                item.SalesUMConvFctr = 1;

                            item.Valuation = item.Valuation ?? string.Empty;

                            // Example: 2 already shipped plus 3 collected gives 6 for a stock
                            // issue count with 1 allocated to this order line. For other codes the
                            // allocation adds nothing, giving 5.
                            item.QuantityShipped = item.QuantityShipped +
                                                   (await GetQtyCollected4Line(companyCode, salesOrderNo,
                                                       strAliasItemCode,
                                                       item.LineKey, tranCode, false)) +
                                                   (tranCode == (int) TransactionCodes.StockIssueCount
                                                       ? (await GetItemQtyAllocated4SO(companyCode,
                                                           item.WarehouseCode, salesOrderNo, item.ItemCode,
                                                           item.LineKey))
                                                       : 0);

                            item.WhseBinLocation = await GetDefaultBinLocationForWarehouseItem(companyCode, item.ItemCode, item.WarehouseCode).ConfigureAwait(false);

                            // Multi-bin status is checked against the request's warehouseCode,
                            // while the default bin uses the line's own warehouse.
                            item.MultiBinDisabled = await IsMultiBinDisabledForItem(companyCode, item.ItemCode, warehouseCode).ConfigureAwait(false);
                        });

                        response.RecordList = lstLines;
                    }
                }
            }
            catch (Exception e)
            {
                response.ErrorDescription = e.Message;
            }

            return response;
        }

        /// <summary>
        /// Check Serial No exist and has qty in stock.
        /// </summary>
        /// <param name="companyCode"></param>
        /// <param name="warehouseCode"></param>
        /// <param name="itemCode"></param>
        /// <param name="tranCode"></param>
        /// <param name="lotserialno"></param>
        /// <returns></returns>
        public async Task<ResponseSet> SOValidateLotSerial(NameValueCollection param)
        {
            // Validates a scanned lot/serial number against stock in the warehouse, and in the bin
            // when one is given. Collected and allocated quantities are subtracted where the
            // valuation path applies.
            var companyCode = param["companyCode"];
            var salesOrderNo = param["salesOrderNo"];
            var binCode = param["binCode"];
            var lotSerialNo = param["lotserialno"];
            var itemCode = param["itemCode"];
            var warehouseCode = param["warehouseCode"];
            var tranCode = param["tranCode"].NullToZeroInt();

            var response = new ResponseSet();
            decimal iCollectedLotSerialQty = 0;
            try
            {
                var strBinClause = string.Empty;
                // The bin value is appended only together with its clause, so it lines up with the
                // ? it introduces.
                var queryArgs = new List<object> { companyCode, itemCode, warehouseCode, lotSerialNo };
                if (!binCode.IsNullOrEmpty())
                {
                    strBinClause = " and BinLocation = ?";
                    queryArgs.Add(binCode);
                }
                var iQtyOnHand = await _dataService.ExecuteDecimalAsync(string.Format("select sum(QuantityOnHand) as QtyOnHand from ItemLotSerial where CompanyCode = ? and ItemCode = ? and WarehouseCode = ? and LotSerialNo = ? {0}", strBinClause), queryArgs.ToArray()).ConfigureAwait(false);

                // Items whose valuation is "6" take the duplicate-check path. This path never sets
                // DecimalValue.
                if (await GetItemValuation(companyCode, itemCode) == "6")
                {
                    // The duplicate check is always run with the stock issue conversion code,
                    // whatever tranCode the request carries.
                    response.BooleanValue = (await ValidateSN4Duplicates(companyCode, itemCode, lotSerialNo,
                                                (int) TransactionCodes.StockIssueConversion, warehouseCode)
                                            .ConfigureAwait(false))
                        .BooleanValue;
                    if (!response.BooleanValue)
                        response.ErrorDescription = "duplicated";

                    // No stock overrides the duplicate result with a failure and a message that
                    // replaces "duplicated".
                    if (iQtyOnHand == 0)
                    {
                        response.ErrorDescription = string.Format("There is no quantity available in the warehouse for the serial number {0}.", lotSerialNo);
                        response.BooleanValue = false;
                    }
                }
                else
                {
                    if (iQtyOnHand <= 0)
                    {
                        response.ErrorDescription = string.Format("There is no quantity available in the warehouse for serial number {0}", lotSerialNo);
                        response.BooleanValue = false;
                    }
                    else
                    {
                        // Allocation for other sales orders and the user's collected quantities
                        // are fetched only after positive stock is confirmed.
                        var iQtyAllocated = await GetLotSnQtyAllocated4DiffSO(companyCode, warehouseCode, salesOrderNo, binCode, itemCode, lotSerialNo);
                        var lstLotCollectedQty = await GetLotSerialQtyCollected(companyCode, warehouseCode, itemCode, binCode, tranCode, salesOrderNo);
                        // Only the collected quantity of this exact lot/serial number is used. If
                        // none exists it stays 0.
                        if (lstLotCollectedQty.Any(c => c.LotSerialNo == lotSerialNo))
                        {
                            iCollectedLotSerialQty = lstLotCollectedQty.FirstOrDefault(q => q.LotSerialNo == lotSerialNo) == null ? 0 : lstLotCollectedQty.FirstOrDefault(q => q.LotSerialNo == lotSerialNo).QtyOnHand;
                        }

                        // This message can be set here, but BooleanValue still comes from the
                        // remaining quantity computed below.
                        if (iQtyOnHand > 0 && iQtyOnHand < (iQtyAllocated - iCollectedLotSerialQty))
                        {
                            response.ErrorDescription = string.Format("All quantity of lot {0} have been allocated or collected for this item in this warehouse and bin.", lotSerialNo);
                        }

                        // Example: 10 on hand, 4 allocated elsewhere, 3 collected gives 3
                        // remaining, so BooleanValue is true. With 5 on hand, 4 allocated and 3
                        // collected the result is -2, so it is false.
                        response.DecimalValue = iQtyOnHand = iQtyOnHand - iQtyAllocated - iCollectedLotSerialQty;

                        response.BooleanValue = response.DecimalValue > 0;

                    }
                }
            }
            catch (Exception e)
            {
                // On an exception BooleanValue keeps its default and only ErrorDescription is
                // filled.
                response.ErrorDescription = e.Message;
            }
            

            return response;
        }
    }
}
