/*
 * Queries shipping pallets against sales orders through _dataService, using positional "?"
 * parameters. Sales order numbers are passed as salesOrderNo + "||" + companyCode wherever a
 * table's SalesOrderNo column is matched. ShippingPalletLookup builds the pallet candidates for an
 * order: it reduces each pallet row's on-hand by PopulateMaster quantities, adds the result of
 * GetTrueChildPalletCount, and sets what OrderTierDist allocates to this order and to other
 * orders. ValidateSOPalletQty applies the same kinds of sums to check one requested quantity. Most
 * methods catch exceptions and return an ErrorDescription, zero, false or an empty string instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Sync.Data;
using Evtetro.WMS.Sync.Helpers;
using Evtetro.WMS.Sync.Services;

namespace Evtetro.WMS.Sync.Services
{

    public partial class Offline100Mapper : IOffline100Mapper
    {

        /// <summary>
        /// Returns pallets grouped from ItemLotSerial rows with stock for the order's items. The
        /// order of pallets is: those allocated to this order first, then by PalletID. An empty
        /// unresolved-line list or an exception leaves RecordList unset and fills ErrorDescription.
        /// </summary>
        public async Task<Lookup<PalletLookup>> ShippingPalletLookup(string companyCode,
                                                                     string salesOrderNo,
                                                                     string palletID,
                                                                     bool allocatedOnly,
                                                                     bool limitBySalesorder,
                                                                     bool notTopLevelOnly)
        {
            var response = new Lookup<PalletLookup>();
            try
            {
                // When notTopLevelOnly is false, only pallets with no ToPalletIDLink (null or
                // empty) are kept.
                var topLevelQry = notTopLevelOnly ? string.Empty : " AND (Pallet.ToPalletIDLink IS NULL OR Pallet.ToPalletIDLink = '')";
                var inClause = string.Empty;
                var palCondition = string.Empty;
                // The argument order must match the placeholders in the final SQL:
                // Pallet.CompanyCode, the OrderTierDist sales order in the main WHERE, then the
                // one placeholder inside inClause. An optional palletID comes last.
                var queryArgs = new List<object> { companyCode, salesOrderNo + "||" + companyCode, salesOrderNo + "||" + companyCode };
                if (!palletID.IsNullOrEmpty())
                {
                    // palCondition is placed at the end of inClause, after its sales-order
                    // placeholder, so palletID is appended after the third argument.
                    palCondition = " and PalletId = ?";
                    queryArgs.Add(palletID);
                }
                if (allocatedOnly)
                {
                    // Combined with the main query's "SalesOrderNo is null or = ?" test, this
                    // keeps only rows whose OrderTierDist entry belongs to this order.
                    inClause = string.Format(" and OrderTierDist.SalesOrderNo = ? {0}", palCondition);

                }
                else
                {
                    // Otherwise any pallet is a candidate if it holds stock of an item that
                    // appears on the order's SalesOrderItem lines.
                    inClause = string.Format("AND ItemLotSerial.PalletId IN (SELECT DISTINCT PalletId from ItemLotSerial WHERE QuantityOnHand > 0 AND Itemcode in (SELECT ItemCode FROM SalesOrderItem WHERE SalesOrderNo = ? {0}))",
                                                                                palCondition);
                }
                // The unresolved lines drive the later filters: item membership and warehouse
                // membership are both checked against this list.
                var unresolved = await GetUnresolvedLines(companyCode, salesOrderNo, (int)RecordStatusFlags.Active).ConfigureAwait(false);
                var salesOrderItems = unresolved.RecordList;

                if (!salesOrderItems.Any())
                {
                    response.ErrorDescription = string.Format("No more unresolved lines left for sales order {0}", salesOrderNo);
                    return response;
                }

                // The left join can give several rows per pallet and item, one per matching
                // OrderTierDist entry. Each row carries that entry's SalesOrderNo, or null when
                // there is none.
                var palletItems = await _dataService.QueryString<PalletItemLookup>(string.Format("select distinct ItemLotSerial.PalletId as PalletId, ItemLotSerial.ItemCode, ItemLotSerial.QuantityOnHand, ItemLotSerial.QuantityAllocated, " +
                                                                 "Pallet.ToPalletIDLink, ItemLotSerial.WarehouseCode, OrderTierDist.SalesOrderNo, ItemLotSerial.LotSerialNo, ItemLotSerial.BinLocation from Pallet " +
                                                                 "inner join ItemLotSerial ON Pallet.PalletId = ItemLotSerial.PalletId and ItemLotSerial.WarehouseCode=Pallet.WarehouseCode " +
                                                                 "left join OrderTierDist ON ItemLotSerial.PalletId=OrderTierDist.PalletId " +
                                                                 "where ItemLotSerial.QuantityOnHand > 0 and Pallet.CompanyCode = ? and (OrderTierDist.SalesOrderNo is null or OrderTierDist.SalesOrderNo = ?) {0} {1}", topLevelQry, inClause),
                                                                 queryArgs.ToArray()).ConfigureAwait(false);
                  
                if (palletItems.Any())
                {
                    await palletItems.ForEachAsync(async l =>
                    {
                        // On-hand is reduced by PopulateMaster quantities whose Processing is
                        // above zero but not 2, and the child-pallet figure is then added. For
                        // example, 10 on hand less 3 in PopulateMaster plus 4 from children gives
                        // 11.
                        var qtyOnHand = l.QuantityOnHand - await _dataService.ExecuteDecimalAsync("select sum(Qty) from PopulateMaster where CompanyCode= ? and PalletId = ? and ItemCode = ? and (Processing > 0 and Processing <> 2)", companyCode, l.PalletId,l.ItemCode).ConfigureAwait(false);

                        var qtyOnHandFromChilds = await GetTrueChildPalletCount(companyCode, l.PalletId, l.ItemCode, l.WarehouseCode).ConfigureAwait(false);
                        l.QuantityOnHand = qtyOnHand + qtyOnHandFromChilds;
                        l.IsOnSalesOrder = salesOrderItems.Any(s => s.ItemCode.Equals(l.ItemCode));
                        // Both allocation sums use the row's own SalesOrderNo, not the requested
                        // order, so they depend on which OrderTierDist entry the row came from.
                        l.QuantityAllocatedOther = await _dataService.ExecuteDecimalAsync("select sum(QuantityOrdered) from OrderTierDist where Companycode= ? and SalesOrderNo <> ? and ItemCode = ? and WarehouseCode = ? and PalletId = ?", companyCode, l.SalesOrderNo, l.ItemCode, l.WarehouseCode, l.PalletId).ConfigureAwait(false);
                        l.QuantityAllocated = await _dataService.ExecuteDecimalAsync("select sum(QuantityOrdered) from OrderTierDist where CompanyCode= ? and SalesOrderNo = ? and ItemCode = ? and WarehouseCode = ? and PalletId = ?", companyCode, l.SalesOrderNo, l.ItemCode, l.WarehouseCode, l.PalletId).ConfigureAwait(false);
                    });
                }

                // excludedItems and availpals are deferred LINQ queries. They are evaluated when
                // killpals is built with ToList, so they see the quantities already adjusted
                // above.
                var excludedItems = palletItems
                    .Where(p => !salesOrderItems.Any(s => s.ItemCode.Equals(p.ItemCode))); // This list contains all the items that are not in sales order

                //items in SO present on the pallet with quantity still available
                var availpals = palletItems.Where(p => salesOrderItems.Any(s => s.ItemCode.Equals(p.ItemCode))
                                                       && p.QuantityOnHand - p.QuantityAllocatedOther > 0);
                //excluded items on pallets that hold no available sales order item
                var killpals = excludedItems
                    .Where(p => availpals.All(a => a.PalletId != p.PalletId)).ToList();
                // killpals is materialised before RemoveAll changes palletItems. For example, a
                // pallet with order item A (2 free) and a foreign item X keeps both rows, while a
                // pallet holding only X loses all its rows.
                palletItems.RemoveAll(p => killpals.Any(k => k.PalletId == p.PalletId)); // remove them from the palletItem

                // A pallet that still holds any item not on the order is removed entirely, unless
                // at least one of its rows is allocated to this order.
                if (limitBySalesorder)
                {
                    var unavailable = palletItems.Where(p => !salesOrderItems.Any(s => s.ItemCode.Equals(p.ItemCode))).ToList();
                    var palletId = palletItems.Where(p => p.SalesOrderNo == string.Format("{0}||{1}", salesOrderNo, companyCode)).ToList();
                    palletItems.RemoveAll(p => unavailable.Any(x => x.PalletId == p.PalletId) && palletId.All(y => y.PalletId != p.PalletId));

                }
                    
                var pals = new List<PalletLookup>();
                foreach (var item in palletItems)
                {
                    // Rows with nothing free after other orders' allocations never reach the
                    // result.
                    if (item.QuantityOnHand - item.QuantityAllocatedOther <= 0) continue;
                    // Rows allocated to this order bypass both tests. Other rows are dropped when
                    // their warehouse matches no order line, or, under limitBySalesorder, when
                    // their item is not on the order.
                    if (item.SalesOrderNo != string.Format("{0}||{1}", salesOrderNo, companyCode) && 
                        (!salesOrderItems.Any(s => s.WarehouseCode.Equals(item.WarehouseCode)) ||
                         limitBySalesorder && !salesOrderItems.Any(s => s.ItemCode.Equals(item.ItemCode)))) continue;
                    // Rows are grouped by pallet. The first surviving row of a pallet decides
                    // IsTopLevel and AllocatedOnSO for the whole group.
                    var palletLookup = pals.FirstOrDefault(p => p.PalletID == item.PalletId);
                    if (palletLookup == null)
                    {
                        //if the pallet is allocated but the sales order number is the same as the sales order number requested then include it !!!
                        pals.Add(new PalletLookup
                                      {
                                          PalletID = item.PalletId,
                                          IsTopLevel = string.IsNullOrEmpty(item.ToPalletIDLink),
                                          Items = new List<PalletItemLookup> { item },
                                          AllocatedOnSO =
                                              string.Equals(salesOrderNo + "||" + companyCode,
                                                            item.SalesOrderNo.NullToEmptyString(), StringComparison.OrdinalIgnoreCase)
                                      });
                    }
                    else
                    {
                        palletLookup.Items.Add(item);
                    }
                }
                // The bool sort puts pallets allocated to this order (true) ahead of the rest.
                response.RecordList = pals.OrderByDescending(p => p.AllocatedOnSO).ThenBy(p => p.PalletID).ToList();
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }
       

        /// <summary>
        /// Returns sales-order line detail for one item on one pallet. Bin and lot filters apply
        /// only when non-empty. No rows leaves RecordList unset with no error.
        /// </summary>
        public async Task<Lookup<SOItemLinesDist>> GetPalletSOLines(bool palletAllocated,
                                                                    string companyCode, string salesOrderNo, string itemCode,
                                                                    string palletID, string binlocation, string lotserialno)
        {
            var response = new Lookup<SOItemLinesDist>();
            var _mySQLString = string.Empty;
            // The four base arguments fill the base placeholders in order. Bin and lot are
            // appended in the same order as their clauses are added.
            var queryArgs = new List<object> { companyCode, salesOrderNo + "||" + companyCode, itemCode, palletID };
            try
            {
                if (palletAllocated)
                {
                    // For allocated pallets, rows come from OrderTierDist, and QuantityOnHand
                    // reports the allocated QuantityOrdered, not the stock level.
                    _mySQLString = @"SELECT td.ItemCode, so.ItemCodeDesc, so.Valuation, so.UnitOfMeasure, td.LineKey, td.QuantityOrdered, td.QuantityOrdered AS QuantityOnHand, so.QuantityShipped, td.WarehouseCode, BinLocation, LotSerialNo 
                                                    FROM OrderTierDist td inner join SalesOrderItem so on so.SalesOrderNo = td.SalesOrderNo AND so.LineKey = td.LineKey
                                                    where td.CompanyCode = ? and td.SalesOrderNo = ? AND td.ItemCode = ? AND PalletID = ? ";

                    if (!string.IsNullOrEmpty(binlocation))
                    {
                        _mySQLString += " AND td.BinLocation = ?";
                        queryArgs.Add(binlocation);
                    }
                    if (!string.IsNullOrEmpty(lotserialno))
                    {
                        _mySQLString += " AND td.LotSerialNo = ?";
                        queryArgs.Add(lotserialno);
                    }
                }
                else
                {
                    // For unallocated pallets, the order line is joined to ItemLotSerial by item
                    // code, and QuantityOnHand is the actual stock on the pallet.
                    _mySQLString = @"SELECT so.ItemCode, so.ItemCodeDesc, so.Valuation, UnitOfMeasure, LineKey, QuantityOrdered, QuantityShipped, so.WarehouseCode, im.BinLocation, im.LotSerialNo, im.QuantityOnHand
                                                FROM SalesOrderItem so inner join ItemLotSerial im on so.ItemCode = im.ItemCode 
                                                where so.CompanyCode = ? and SalesOrderNo = ? AND so.ItemCode = ? AND PalletID = ?";

                    if (!string.IsNullOrEmpty(binlocation))
                    {
                        _mySQLString += " AND im.BinLocation = ?";
                        queryArgs.Add(binlocation);
                    }
                    if (!string.IsNullOrEmpty(lotserialno))
                    {
                        _mySQLString += " AND im.LotSerialNo = ?";
                        queryArgs.Add(lotserialno);
                    }
                }

                var records = await _dataService.QueryString<SOItemLinesDist>(_mySQLString,
                                                                              queryArgs.ToArray()).ConfigureAwait(false);
                if (records.Any())
                {
                    response.RecordList = records;
                }
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// The checks run in a fixed order: remaining quantity on the line, then the
        /// allowExceedQtyOnhand shortcut, then the free quantity on the pallet. A failed check sets
        /// StringValue and returns early.
        /// </summary>
        public async Task<ResponseSet> ValidateSOPalletQty(string companyCode,
                                                           string warehouseCode,
                                                           string salesOrderNo,
                                                           string lineKey,
                                                           string itemCode,
                                                           decimal qty,
                                                           bool allowOverShip,string palletID, bool allowExceedQtyOnhand = false)
        {
            var response = new ResponseSet();
            try
            {
               var getItemValuationCode = GetItemValuation(companyCode, itemCode).ConfigureAwait(false);
                await getItemValuationCode;
                var qtyLeft2ShipTask = GetQtyLeft2Ship(companyCode, salesOrderNo, itemCode, lineKey);
                var qtyLeft2Ship = await qtyLeft2ShipTask;
                var qtyCollectedLinekeyTask = GetQtyCollected4Line(companyCode, salesOrderNo, itemCode, lineKey, (int)RecordStatusFlags.Active);
                var qtyCollectedLinekey = await qtyCollectedLinekeyTask;
                var qtyCollected = qtyCollectedLinekey;
                // DecimalValue holds the quantity already collected for the line on every path
                // past this point, including rejections.
                response.DecimalValue = qtyCollected;
                // For example, 10 left to ship with 6 collected leaves 4, so a qty of 5 is
                // rejected unless allowOverShip is true. On this path BooleanValue is not set.
                if (!allowOverShip && qty > (qtyLeft2Ship - qtyCollected))
                {
                    response.StringValue = "Quantity entered exceeds quantity left to ship.";
                    return response;
                }
               
                // When exceeding on-hand is allowed, the pallet stock checks below are skipped
                // entirely.
                if(allowExceedQtyOnhand)
                {
                    response.BooleanValue = true;
                    return response;
                }

                 // Unlike ShippingPalletLookup, this sum has no company filter and counts every
                 // Processing value above zero, including 2.
                 var qtyCollectedBinTask = _dataService.ExecuteDecimalAsync("select sum(Qty) from PopulateMaster WHERE ItemCode = ? AND PalletID = ? and Processing > 0", itemCode, palletID).ConfigureAwait(false);
                var qtyCollectedBin = await qtyCollectedBinTask;

                var qtyOnHand = await _dataService.ExecuteDecimalAsync("select sum(QuantityOnHand) from ItemLotSerial WHERE CompanyCOde= ? and ItemCode = ? and WarehouseCode = ? AND PalletId = ?",companyCode,itemCode, warehouseCode,  palletID).ConfigureAwait(false);

                var qtyOnhandFromChildTask = GetTrueChildPalletCount(companyCode, palletID, itemCode, warehouseCode).ConfigureAwait(false);
                var qtyOnHandFromChild = await qtyOnhandFromChildTask;

                qtyOnHand += qtyOnHandFromChild;

                // Only allocations to other orders count against the pallet, because quantity
                // allocated to this order is what is being shipped.
                var qtyAllocatedOnPalletTask = _dataService.ExecuteDecimalAsync("select sum(QuantityOrdered) from OrderTierDist where CompanyCode = ? and SalesOrderNo <> ? AND ItemCode = ? and WarehouseCode = ? AND PalletID = ?", companyCode, salesOrderNo + "||" + companyCode, itemCode, warehouseCode, palletID).ConfigureAwait(false);
                var qtyAllocatedOnPallet = await qtyAllocatedOnPalletTask;
                // Rejects a qty above what is free on the pallet. On-hand 12, collected 5 and
                // allocated elsewhere 5 leaves 2, so a qty of 3 is rejected.
                if (qty > (qtyOnHand - qtyCollectedBin - qtyAllocatedOnPallet))
                {
                    // Placeholder {4} is the requested qty, even though it is the last argument.
                    // It is printed first in the message.
                    response.StringValue = string.Format("Quantity exceeds available quantity on this pallet '{0}'.\nQty requested: {4:#0.###}\nQty on pallet:    {1:#0.###}\nQty collected:   {2:#0.###}\nQty allocated:   {3:#0.###}", palletID, qtyOnHand, qtyCollectedBin, qtyAllocatedOnPallet, qty);
                    response.BooleanValue = false;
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
        /// Returns QuantityOrdered minus QuantityShipped for the line. An exception is written to
        /// the console and gives 0.
        /// </summary>
        public async Task<decimal> GetQtyLeft2Ship(string companyCode, string salesOrderNo, string itemCode, string lineKey)
        {
            var response = 0m;
            try
            {
                response = await _dataService.ExecuteDecimalAsync("select (QuantityOrdered - QuantityShipped) AS QtyLeftToShip FROM SalesOrderItem where CompanyCode = ? and SalesOrderNo = ? AND LineKey = ?", companyCode, salesOrderNo + "||" + companyCode, lineKey).ConfigureAwait(false);

            }
            catch (Exception e)
            {
                Console.WriteLine("Error in GetQtyLeft2Ship : {0}", e.Message);
            }
            return response;
        }

        /// <summary>
        /// A root pallet is summed from Pallet.TotalQuantity, and any other pallet from its
        /// ItemLotSerial QuantityOnHand rows. Only the fixed table and column names are formatted
        /// into the SQL; values stay parameterized.
        /// </summary>
        public async Task<decimal> GetItemPalletTotalQty(string companyCode, string warehouseCode, string palletID, bool isRootPallet)
        {
            var response = 0m;
            var itemTable = "ItemLotSerial";
            var itemQty = "QuantityOnHand";

            if (isRootPallet)
            {
                itemTable = "Pallet";
                itemQty = "TotalQuantity";
            }

            try
            {
                response = await _dataService.ExecuteDecimalAsync(string.Format("select sum({0}) as TotalItemQuantity from {1} where CompanyCode = ? and WarehouseCode = ? and PalletID = ?", itemQty, itemTable), companyCode, warehouseCode, palletID).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: {0}", ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Reports whether any pallet in the warehouse has its ToPalletIDLink pointing at palletID.
        /// Any exception is swallowed and yields false.
        /// </summary>
        public async Task<bool> HasNestedPallets(string companyCode, string warehouseCode, string palletID)
        {
            var response = 0m;
            try
            {
                var result = await _dataService.ExecuteIntAsync("select count(*) from Pallet where CompanyCode = ? and WarehouseCode = ? and ToPalletIDLink = ? ",companyCode,warehouseCode, palletID).ConfigureAwait(false);
                response = result;
            }
            catch (Exception)
            { }

            return response > 0;
        }

        /// <summary>
        /// Returns the Pallet row's type and bin. On success, ErrorDescription is set to an empty
        /// string whether or not a row was found.
        /// </summary>
        public async Task<Lookup<PalletInfoSet>> ValidatePallet(string companyCode, string warehouseCode, string binCode, string palletID)
        {
            var response = new Lookup<PalletInfoSet>();
            try
            {
                var records = await _dataService.QueryString<PalletInfoSet>("select PalletId, PalletType, BinLocation from Pallet where CompanyCode = ? and WarehouseCode = ? and PalletID = ?", companyCode, warehouseCode, palletID).ConfigureAwait(false);
                if (records.Any())
                {
                    response.RecordList = records;
                }
                response.ErrorDescription = "";
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;

        }

        /// <summary>
        /// Gives three outcomes: stock rows from ItemLotSerial; "NOITEMS" for an existing pallet
        /// with no stock but with nested pallets; or "Pallet is not valid!" for anything else.
        /// </summary>
        public async Task<Lookup<PalletInfoSet>> ValidatePalletAsync(string companyCode, string palletID, string warehouseCode)
        {
            var response = new Lookup<PalletInfoSet>();
            try
            {
               var resTask = _dataService.ExecuteIntAsync("select count(*) as myCount from Pallet where CompanyCode = ? and WarehouseCode = ? and PalletID = ? ", companyCode, warehouseCode, palletID).ConfigureAwait(false);
                var res = await resTask;
                if (res > 0)
                {
                    var records = await _dataService.QueryString<PalletInfoSet>("select distinct PalletID, BinLocation from ItemLotSerial where CompanyCode = ? and WarehouseCode= ? and PalletId = ? and QuantityOnHand > 0", companyCode, warehouseCode, palletID).ConfigureAwait(false);
                    if (records.Any())
                    {
                        response.RecordList = records;
                        return response;
                    }

                    // "NOITEMS" is a fixed marker string in ErrorDescription, so callers can tell
                    // an empty parent pallet from an unknown one.
                    if (await HasNestedPallets(companyCode, warehouseCode, palletID))
                    {
                        response.ErrorDescription = "NOITEMS";
                        return response;
                    }
                    response.ErrorDescription = "Pallet is not valid!";
                    return response;
                }

                response.ErrorDescription = "Pallet is not valid!";
                return response;
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// A null primary bin or an exception both come back as an empty string. Exceptions are
        /// also logged to the console.
        /// </summary>
        public async Task<string> GetPrimaryBin(string companyCode, string itemCode, string warehouseCode)
        {
            try
            {
                var  response = (await _dataService.ExecuteStringAsync("select BinLocationPrimary1 from ItemWarehouse where CompanyCode = ?  and ItemCode = ? and WarehouseCode = ?", companyCode, itemCode, warehouseCode).ConfigureAwait(false)).NullToEmptyString();
                return response;
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetPrimaryBin for {0} in {1} error:{2}", itemCode.NullToEmptyString(), warehouseCode.NullToEmptyString(), ex.Message);
            }

            return string.Empty;
        }

        /// <summary>
        /// The warehouse code is matched against the Warehouse table's ErpCode column. A null
        /// result or an exception gives an empty string.
        /// </summary>
        public async Task<string> GetPOReceivingBin(string companyCode,string warehouseCode)
        {
            try
            {
                return (await _dataService.ExecuteStringAsync("select POBinLocation from Warehouse where CompanyCode = ? and ErpCode = ? ",companyCode,warehouseCode).ConfigureAwait(false)).NullToEmptyString();
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetPOReceivingBin for {0} error:{1}", warehouseCode.NullToEmptyString(), ex.Message);
            }

           return string.Empty;
        }
    }
}
