/*
 * Validates warehouse stock scans and records count, receipt, shipping and invoicing lines in the
 * local database for offline use. The NameValueCollection overloads pull out their string keys,
 * then either run parameterised SQL through the data service or pass the values to typed
 * overloads. Bin checks work on free quantity, meaning on hand less allocated, and then subtract
 * what GetBinFromQtyCollected reports as already collected for the same item and transaction. The
 * Post methods copy the incoming object into a PopulateMaster row through a JSON round trip, set
 * its method name, transaction code, dates and Processing flag, and save it. Most methods catch
 * exceptions inside a try block and return the message in ErrorDescription instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Native;
using Evtetro.WMS.Sync.Helpers;
using Evtetro.WMS.Sync.Model;
using XLabs.Ioc;
using static Evtetro.WMS.Sync.Helpers.ExtensionMethods;

namespace Evtetro.WMS.Sync.Services
{
    public partial class Offline100Mapper : IOffline100Mapper
    {
        /// <summary>
        /// Data service that runs every SQL query and row save in these methods; it is resolved
        /// once in the constructor.
        /// </summary>
        private IDataAsyncService _dataService;
        /// <summary>
        /// Device service; these methods use it to test the WH_IGNORE_INV_QTY mod key, which lets a
        /// bin check pass whatever quantity is left.
        /// </summary>
        private IDeviceService _deviceService;

        /// <summary>
        /// Resolves the services from the XLabs IoC container when the mapper is built, so they
        /// must be registered before any instance is created.
        /// </summary>
        public Offline100Mapper()
        {
            _dataService = Resolver.Resolve<IDataAsyncService>();
            _deviceService = Resolver.Resolve<IDeviceService>();
            _currentService = Resolver.Resolve<ICurrentService>();
        }

        /// <param name="param">
        ///     1)  NameValueCollection has 4 sets of [key, value]:
        ///         A.    ["companyCode"] and [value]
        ///         B.    ["warehouseCode"] and [value]
        ///         C.    ["binCode"] and [value]
        ///         D.    ["palletID"] and [value]
        /// 
        /// </param>
        public async Task<Lookup<PalletInfoSet>> ValidatePallet(NameValueCollection param)
        {
            // A missing key reads as null from the NameValueCollection and is passed on as null to
            // the typed overload.
            string companyCode = param["companyCode"];
            string warehouseCode = param["warehouseCode"];
            string binCode = param["binCode"];
            string palletID = param["palletID"];
            var response = new Lookup<PalletInfoSet>();
            // If the typed overload throws, response is still the empty Lookup created above, so
            // the caller gets an empty lookup that carries only the exception message.
            try
            {
                response = await ValidatePallet(companyCode, warehouseCode, binCode, palletID).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Lists the lot/serial numbers of an item that still have quantity on hand, with on-hand
        /// and allocated quantities summed per LotSerialNo; the bin, pallet and lot filters are
        /// added only when their values are given.
        /// </summary>
        public async Task<Lookup<UtilLotSnLookup>> InquireLotSnLookup(NameValueCollection param)
        {
            string companyCode = param["companyCode"];
            string palletId = param["palletID"];
            string itemCode = param["itemCode"];
            string binCode = param["binCode"];
            string warehouseCode = param["warehouseCode"];
            string lotSerialNo = param["lotSerialNo"];
            var response = new Lookup<UtilLotSnLookup>();
            try
            {
                var wherePalletId = string.Empty;
                // palletID is tested with Equals against an empty string, while lot and bin use
                // IsNullOrEmpty; an empty value leaves its filter fragment out of the SQL.
                if (!palletId.Equals(string.Empty)) wherePalletId = " and ItemLotSerial.PalletID = ?";
                var whereLotSrialNo = string.Empty;
                if (!lotSerialNo.IsNullOrEmpty()) whereLotSrialNo = " and LotSerialNo = ?";
                var whereBinLocation = string.Empty;
                if (!binCode.IsNullOrEmpty()) whereBinLocation = " and BinLocation = ?";
                var sSqlSelect = $@"select ItemLotSerial.LotSerialNo, sum(ItemLotSerial.QuantityOnHand) AS QtyOnHand,
                                                    sum(ItemLotSerial.QuantityAllocated) AS QtyAllocated 
                                                    from ItemLotSerial 
                                                    where CompanyCode = ? and ItemLotSerial.WarehouseCode = ? 
                                                    and ItemLotSerial.ItemCode = ? {whereBinLocation} 
                                                    AND ItemLotSerial.QuantityOnHand > 0 {wherePalletId} {whereLotSrialNo}
                                                    group by ItemLotSerial.LotSerialNo 
                                                    order by ItemLotSerial.LotSerialNo ASC";
                // Arguments must follow the order of the ? placeholders: company, warehouse and
                // item, then bin, pallet and lot in the order their fragments appear in the SQL.
                // For example, with bin B1 and lot L7 but no pallet, the array is [company,
                // warehouse, item, B1, L7].
                var args = new List<object> { companyCode, warehouseCode, itemCode };
                if (whereBinLocation.Length > 0) args.Add(binCode);
                if (wherePalletId.Length > 0) args.Add(palletId);
                if (whereLotSrialNo.Length > 0) args.Add(lotSerialNo);
                var result = await _dataService.QueryString<UtilLotSnLookup>(sSqlSelect, args.ToArray()).ConfigureAwait(false);
                // RecordList is assigned only when rows come back, so with no matching lots it
                // keeps whatever value Lookup starts with.
                if (result.Any()) response.RecordList = result;
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Validates a source bin for a move. When the bin's free stock is used up, it also checks
        /// whether allocated stock is left that can still be picked under allocation.
        /// </summary>
        public async Task<ResponseSet> ValidateBinFromWithAllocations(NameValueCollection param)
        {
            string companyCode = param["companyCode"];
            string warehouseFrom = param["warehouseFrom"];
            int tranCode = param["tranCode"].NullToZeroInt();
            string itemCode = param["itemCode"];
            string binFrom = param["binFrom"];
            string sSqlWhere = string.Empty;
            var response = new ResponseSet();
            try
            {
                // Sums free quantity (on hand less allocated) and allocated quantity for the one
                // bin. Only unpalletised rows count, and bins whose MultiBin LocationType is 'W'
                // are skipped; the GROUP BY gives at most one row.
                sSqlWhere = $@"select ItemLotSerial.BinLocation as BinID, SUM(ItemLotSerial.QuantityOnHand - ItemLotSerial.QuantityAllocated) AS QtyOnHand, 
                                             sum(ItemLotSerial.QuantityAllocated) as QtyAllocated
                                       from ItemLotSerial INNER JOIN MultiBin ON ItemLotSerial.CompanyCode=MultiBin.CompanyCode and ItemLotSerial.BinLocation = MultiBin.BinLocation 
                                              AND ItemLotSerial.WarehouseCode = MultiBin.WarehouseCode 
                                      WHERE ItemLotSerial.CompanyCode = ? and MultiBin.LocationType <> 'W' AND ItemLotSerial.WarehouseCode = ? AND ItemLotSerial.ItemCode = ? 
                                            AND (ItemLotSerial.PalletID IS NULL OR ItemLotSerial.PalletID = '') and ItemLotSerial.BinLocation = ?
                                      GROUP BY ItemLotSerial.BinLocation
                                      ORDER BY ItemLotSerial.BinLocation ASC";
                var result = await _dataService.QueryString<BinLookupMicro>(sSqlWhere, companyCode, warehouseFrom, itemCode, binFrom).ConfigureAwait(false);
                if (result.Any())
                {
                    decimal qtyCollected = 0;
                    // GetBinFromQtyCollected returns quantities per bin that are already collected
                    // for this item and transaction. The amount for binFrom is subtracted from
                    // free stock, or zero if binFrom is not listed.
                    var findBinFromQtyCollected =
                        await GetBinFromQtyCollected(companyCode, warehouseFrom, itemCode, tranCode).ConfigureAwait(false);
                    if (findBinFromQtyCollected.Any(fb => fb.BinID == binFrom))
                        qtyCollected = findBinFromQtyCollected.FirstOrDefault(q => q.BinID == binFrom).QtyOnHand;

                    // result[0] is the single grouped row for binFrom, so its QtyOnHand becomes
                    // free stock less collected stock.
                    result[0].QtyOnHand = result[0].QtyOnHand - qtyCollected;
                    response.DecimalValue = result[0].QtyOnHand;
                    // The bin passes when free stock is left after collections, or when the device
                    // has the WH_IGNORE_INV_QTY mod key.
                    if (response.DecimalValue > 0 || _deviceService.HasModKey("WH_IGNORE_INV_QTY"))
                    {
                        response.BooleanValue = true;
                    }
                    else // Quantity on hand is 0, check if this is before or during ALLOCATION
                    {
                        var iQtyAllocated = result[0].QtyAllocated;
                        if (iQtyAllocated > 0)  //Qty Allocated is greater than 0
                        {
                            // Subtracts from the allocated total the quantity already recorded in
                            // PopulateMaster for this bin under inventory allocation with
                            // MD_Dist_S5 'A'. For example, 10 allocated less 4 recorded leaves 6,
                            // so the bin passes with StringValue ALLOCATION and DecimalValue 6.
                            var populateMasterQty = await _dataService.ExecuteDecimalAsync($"select sum(qty) from PopulateMaster where CompanyCode = ? and ItemCode = ? and BCTransactionCode = ? and WarehouseCode = ? and BinLocation = ? and MD_Dist_S5 = ? group by BinLocation", companyCode, itemCode, (int)ProcessType.InventoryAllocation, warehouseFrom, binFrom, "A").ConfigureAwait(false);
                            response.DecimalValue = iQtyAllocated - populateMasterQty;
                            if (response.DecimalValue > 0)
                            {
                                response.BooleanValue = true;
                                response.StringValue = "ALLOCATION";
                                // Int32Value becomes the number of palletised rows in this bin
                                // that still have free quantity, excluding bins of LocationType
                                // 'W'.
                                response.Int32Value = await _dataService.ExecuteIntAsync($@"select COUNT(*) from ItemLotSerial inner join MultiBin 
											ON ItemLotSerial.CompanyCode = Multibin.CompanyCode AND ItemLotSerial.BinLocation = Multibin.BinLocation 
												AND ItemLotSerial.WarehouseCode = Multibin.WarehouseCode 
									where ItemLotSerial.CompanyCode = ? and MultiBin.LocationType <> 'W' and ItemLotSerial.WarehouseCode = ? 
									and ItemLotSerial.ItemCode = ? and ItemLotSerial.BinLocation = ?
									and (ItemLotSerial.QuantityOnHand - ItemLotSerial.QuantityAllocated > 0)
									and (ItemLotSerial.PalletID IS NOT NULL AND ItemLotSerial.PalletID <> '')", companyCode, warehouseFrom, itemCode, binFrom).ConfigureAwait(false);
                            }
                        }
                    }
                }
                else
                {
                    // No row means the item has no stock records in that bin under these filters,
                    // and this is reported as an incorrect bin.
                    response.ErrorDescription = $@"Bin {binFrom} is incorrect";
                    response.BooleanValue = false;
                }
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Validates a source bin against free stock. It accepts either the warehouseFrom/binFrom
        /// keys or the warehouseCode/binCode keys, with the From keys winning when both are
        /// present.
        /// </summary>
        public async Task<ResponseSet> ValidateBinFrom(NameValueCollection param)
        {
            string companyCode = param["companyCode"];
            string warehouseFrom = param["warehouseFrom"] ?? param["warehouseCode"];
            int tranCode = param["tranCode"].NullToZeroInt();
            string itemCode = param["itemCode"];
            string binFrom = param["binFrom"] ?? param["binCode"];
            string sSqlWhere = string.Empty;
            var response = new ResponseSet();
            try
            {
                // The default query counts every row of the item in the bin, whether palletised or
                // not, and still excludes bins of LocationType 'W'.
                sSqlWhere =
                    $@"select SUM(ItemLotSerial.QuantityOnHand - ItemLotSerial.QuantityAllocated) AS QtyOnHand, SUM(ItemLotSerial.QuantityAllocated) AS QtyAllocated
                                                FROM ItemLotSerial INNER JOIN MultiBin ON ItemLotSerial.CompanyCode = MultiBin.CompanyCode and ItemLotSerial.BinLocation = MultiBin.BinLocation AND ItemLotSerial.WarehouseCode = MultiBin.WarehouseCode
                                                WHERE ItemLotSerial.CompanyCode =? and MultiBin.LocationType <> 'W' AND ItemLotSerial.WarehouseCode = ? AND ItemLotSerial.ItemCode = ? and ITemLotSerial.BinLocation = ? GROUP BY ItemLotSerial.BinLocation ";
                // For inventory allocation only unpalletised stock counts, so rows with a PalletID
                // are filtered out.
                if (tranCode == (int)ProcessType.InventoryAllocation)
                {
                    sSqlWhere =
                        $@"select SUM(ItemLotSerial.QuantityOnHand - ItemLotSerial.QuantityAllocated) AS QtyOnHand, SUM(ItemLotSerial.QuantityAllocated) as QtyAllocated
                                                 FROM  ItemLotSerial INNER JOIN MultiBin ON ItemLotSerial.CompanyCOde = MultiBin.CompanyCode and ItemLotSerial.BinLocation = MultiBin.BinLocation AND ItemLotSerial.WarehouseCode = Multibin.WarehouseCode 
                                                 WHERE ItemLotSerial.CompanyCode = ? and MultiBin.LocationType <> 'W' AND ItemLotSerial.WarehouseCode = ? AND ItemLotSerial.ItemCode = ? and ItemLotSerial.BinLocation = ?
                                                 AND (ItemLotSerial.PalletID IS NULL OR ItemLotSerial.PalletID = '') GROUP BY ItemLotSerial.BinLocation ORDER BY ItemLotSerial.BinLocation ASC";
                }
                var result = await _dataService.QueryString<BinLookupMicro>(sSqlWhere, companyCode, warehouseFrom, itemCode, binFrom).ConfigureAwait(false);
                if (result.Any())
                {
                    decimal qtyCollected = 0;
                    var findBinFromQtyCollected =
                        await GetBinFromQtyCollected(companyCode, warehouseFrom, itemCode, tranCode).ConfigureAwait(false);
                    // Same collected-quantity lookup as in ValidateBinFromWithAllocations; if
                    // binFrom is missing from the list, qtyCollected stays at zero.
                    if (findBinFromQtyCollected.Any(fb => fb.BinID == binFrom))
                        qtyCollected = findBinFromQtyCollected.FirstOrDefault(q => q.BinID == binFrom).QtyOnHand;

                    // Here the collected quantity is taken off the free quantity. For example, 6
                    // free less 2 collected gives 4.
                    result[0].QtyOnHand = result[0].QtyOnHand - qtyCollected;
                    response.DecimalValue = result[0].QtyOnHand;
                    // Unlike ValidateBinFromWithAllocations, a zero or negative result here is a
                    // plain failure, with a message naming the bin and the item.
                    if (response.DecimalValue > 0 || _deviceService.HasModKey("WH_IGNORE_INV_QTY"))
                    {
                        response.BooleanValue = true;
                    }
                    else
                    {
                        response.BooleanValue = false;
                        response.ErrorDescription = $@"Bin {binFrom} does not have sufficient quantity of item {itemCode}";
                    }
                }
                else
                {
                    response.ErrorDescription = $@"Bin {binFrom} is incorrect";
                    response.BooleanValue = false;
                }
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Reads the keys and hands them to the typed overload, with tranCode parsed by
        /// NullToZeroInt and qty by ToDecimal. This wrapper has no try block, so any exception
        /// reaches the caller.
        /// </summary>
        public async Task<ResponseSet> TubeTainerValidateBarcode4Duplicates(NameValueCollection param)
        {
            string itemCode = param["itemCode"];
            string companyCode = param["companyCode"];
            string warehouseCode = param["warehouseCode"];
            string lotNo = param["lotNo"];
            int tranCode = param["tranCode"].NullToZeroInt();
            decimal qty = param["qty"].ToDecimal();
            return await TubeTainerValidateBarcode4Duplicates(companyCode, itemCode, lotNo, tranCode, warehouseCode, qty).ConfigureAwait(false);
        }

        /// <summary>
        /// Thin wrapper that has no try block of its own; error handling happens in the typed
        /// overload.
        /// </summary>
        public async Task<ResponseSet> ValidateCountCardNumber(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var countCardNo = param["countCardNo"];
            return await ValidateCountCardNumber(companyCode, countCardNo).ConfigureAwait(false);
        }

        /// <summary>
        /// Reports whether a count card can be used. Int32Value carries a CountCardStatus, and
        /// BooleanValue ends true only for Available.
        /// </summary>
        public async Task<ResponseSet> ValidateCountCardNumber(string companyCode, string countCardNo)
        {
            var response = new ResponseSet();
            var sSqlAssignment = string.Empty;
            try
            {
                sSqlAssignment = $@"select count(*) from CountCardHeader where CompanyCode = ? and CountCardNo = ?";
                // A CountCardHeader count above one marks the card as AlreadyAssigned, and the
                // flag is then reset to false so the check fails.
                response.BooleanValue = await _dataService.ExecuteIntAsync(sSqlAssignment, companyCode, countCardNo).ConfigureAwait(false) > 1;
                if (response.BooleanValue)
                {
                    response.Int32Value = (int)CountCardStatus.AlreadyAssigned;
                    response.BooleanValue = false;
                }
                else
                {
                    // Otherwise the card's PopulateMaster row decides, using the Processing value
                    // of the count-card transaction whose MD_Hdr_S1 is the card number.
                    sSqlAssignment =
                        $@"select Processing from PopulateMaster where CompanyCode = ? and BCTransactionCode = ? and MD_Hdr_S1 = ?";
                    var findPopulateProc = await _dataService
                        .ExecuteIntAsync(sSqlAssignment, companyCode, (int)ProcessType.CountCard,
                            countCardNo.NullToEmptyString())
                        .ConfigureAwait(false);

                    // Processing 0 maps to Available, 1 to PendingReconcile, and any other value
                    // to Unknown.
                    switch (findPopulateProc)
                    {
                        case 0:
                            response.BooleanValue = true;
                            response.Int32Value = (int)CountCardStatus.Available;
                            break;
                        case 1:
                            response.BooleanValue = false;
                            response.Int32Value = (int)CountCardStatus.PendingReconcile;
                            break;
                        default:
                            response.BooleanValue = false;
                            response.Int32Value = (int)CountCardStatus.Unknown;
                            break;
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
        /// Records one scanned item in a physical count once ValidateItemInFreeze accepts it. The
        /// item list returned by validation is copied into RecordList whether or not a line is
        /// saved.
        /// </summary>
        public async Task<ResponseRecordList<ItemInfoSet>> PostPhysCountScanEachItem(NameValueCollection param, object content, bool suppressMB = false)
        {
            var companyCode = param["companyCode"];
            // The JSON round trip copies the loosely typed content into a PopulateMaster by
            // matching property names. The fields set next mark it as a pending physical-count
            // line dated with the local time.
            var populateRecord = JsonConvert.SerializeObject(content);
            var populateLine = JsonConvert.DeserializeObject<PopulateMaster>(populateRecord);
            populateLine.PopulateItemType = "PopulateItem";
            populateLine.MethodName = "PostPopulatePhysCountTransaction";
            populateLine.BCTransactionCode = (int)ProcessType.PhysicalCount;
            populateLine.TransactionDate = DateTime.Now;
            populateLine.Date = DateTime.Now;
            populateLine.Processing = 1;
            var response = new ResponseRecordList<ItemInfoSet>();
            try
            {
                var itemParam = new NameValueCollection();
                itemParam.Add("itemCode", populateLine.ItemCode);
                itemParam.Add("companyCode", companyCode);
                itemParam.Add("aliasItemCode", populateLine.UDF_2);
                itemParam.Add("warehouseCode", populateLine.WarehouseCode);
                itemParam.Add("useMultBin", "true");
                // skipFreeze is the string "True" only when UDF_1 is exactly Y; a null UDF_1
                // counts as empty and gives "False".
                itemParam.Add("skipFreeze", populateLine.UDF_1.NullToEmptyString().Equals("Y").ToString());
                itemParam.Add("DeviceId", populateLine.MD_Dist_S1);
                var itemList = await ValidateItemInFreeze(itemParam).ConfigureAwait(false);
                response.RecordList.AddRange(itemList.RecordList);
                if (itemList.ErrorDescription.IsNullOrEmpty())
                {
                    //Disable Multi bin in case of scanning
                    if (suppressMB)
                    {
                        // In scanning mode the first item is marked multi-bin disabled and pinned
                        // to the posted bin, which lets the save branch below run for it.
                        itemList.RecordList[0].MultiBinDisabled = true;
                        itemList.RecordList[0].WhseBinLocation = populateLine.BinLocation;
                    }
                    // A line is saved only when validation returns exactly one item whose
                    // valuation is below 5 and whose multi-bin is disabled; otherwise the response
                    // holds the item list and no save happens.
                    if (itemList.RecordList.Count == 1 && itemList.RecordList[0].Valuation.ToInt32() < 5 && itemList.RecordList[0].MultiBinDisabled)
                    {
                        var item = itemList.RecordList[0];
                        populateLine.ItemCode = item.ItemCode;
                        populateLine.ItemCodeDesc = item.ItemCodeDesc;
                        // A positive AliasQty converts the scanned count to base units. For
                        // example, 3 scanned of an alias with AliasQty 12 saves 36.
                        if (item.AliasQty > 0)
                            populateLine.Qty = populateLine.Qty * item.AliasQty;
                        populateLine.BinLocation = item.WhseBinLocation;
                        populateLine.Valuation = item.Valuation;
                        var resultPopulateCount = await this._dataService.SaveItem(populateLine).ConfigureAwait(false);
                        response.BooleanValue = resultPopulateCount > 0;

                        response.DecimalValue = await GetQtyCollected4Item(populateLine.OrderNo, populateLine.ItemCode, populateLine.CompanyCode, 
                            populateLine.MethodName, TransactionCode.PhysicalCount).ConfigureAwait(false);  //Qty Collected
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
        /// Saves a physical-count line as posted, without the item validation that
        /// PostPhysCountScanEachItem performs.
        /// </summary>
        public async Task<ResponseSet> PostPopulatePhysCountTransaction(NameValueCollection param, object content)
        {
            var companyCode = param["companyCode"];
            var populateRecord = JsonConvert.SerializeObject(content);
            var populateLine = JsonConvert.DeserializeObject<PopulateMaster>(populateRecord);
            populateLine.PopulateItemType = "PopulateItem";
            populateLine.MethodName = "PostPopulatePhysCountTransaction";
            populateLine.BCTransactionCode = (int)ProcessType.PhysicalCount;
            populateLine.TransactionDate = DateTime.Now;
            populateLine.Date = DateTime.Now;
            populateLine.Processing = 1;
            // Valuation is looked up only when the posted line has none. This await runs before
            // the try block, so an exception here reaches the caller rather than ErrorDescription.
            populateLine.Valuation = populateLine.Valuation ?? await GetItemValuation(populateLine.CompanyCode, populateLine.ItemCode);
            var response = new ResponseSet();
            try
            {
                var resultPopulateCount = await _dataService.SaveItem(populateLine).ConfigureAwait(false);
                response.BooleanValue = resultPopulateCount > 0;
                response.DecimalValue = await GetQtyCollected4Item(populateLine.OrderNo, populateLine.ItemCode, populateLine.CompanyCode,
                    populateLine.MethodName, TransactionCode.PhysicalCount).ConfigureAwait(false);  //Qty Collected
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Saves a pallet count line under the physical-count transaction code but with its own
        /// method name, and reports only whether a row was saved, with no collected quantity.
        /// </summary>
        public async Task<ResponseSet> PostPopulatePalletCountTransaction(NameValueCollection param, object content)
        {
            var companyCode = param["companyCode"];
            var populateRecord = JsonConvert.SerializeObject(content);
            var populateLine = JsonConvert.DeserializeObject<PopulateMaster>(populateRecord);
            populateLine.PopulateItemType = "PopulateItem";
            populateLine.MethodName = "PostPopulatePalletCountTransaction";
            populateLine.BCTransactionCode = (int)ProcessType.PhysicalCount;
            populateLine.TransactionDate = DateTime.Now;
            populateLine.Date = DateTime.Now;
            populateLine.Processing = 1;
            var response = new ResponseSet();
            try
            {
                int resultPopulateCount = await _dataService.SaveItem(populateLine).ConfigureAwait(false);
                response.BooleanValue = resultPopulateCount > 0;
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Records a received item line under the RPO receipt code; the batch comment becomes the
        /// line comment.
        /// </summary>
        public async Task<ResponseSet> PostPopulateRcptTransaction(NameValueCollection param, object content)
        {
            var companyCode = param["companyCode"];
            var populateRecord = JsonConvert.SerializeObject(content);
            var populateLine = JsonConvert.DeserializeObject<PopulateMaster>(populateRecord);
            populateLine.PopulateItemType = "PopulateItem";
            populateLine.MethodName = "PostPopulateRcptTransaction";
            populateLine.BCTransactionCode = (int)ProcessType.RPOItemReceived;
            populateLine.TransactionDate = DateTime.Now;
            populateLine.Date = DateTime.Now;
            populateLine.Comment = populateLine.BatchComment;
            populateLine.Processing = 1;
            // As in the physical-count post, this valuation lookup sits outside the try block and
            // runs only when Valuation is null.
            populateLine.Valuation = populateLine.Valuation ?? await GetItemValuation(populateLine.CompanyCode, populateLine.ItemCode);
            var response = new ResponseSet();
            try
            {
                int resultPopulateCount = await _dataService.SaveItem(populateLine).ConfigureAwait(false);
                response.BooleanValue = resultPopulateCount > 0;
                response.DecimalValue = await GetQtyCollected4Item(populateLine.OrderNo, populateLine.ItemCode, populateLine.CompanyCode,
                    populateLine.MethodName, TransactionCode.InventoryReceipts).ConfigureAwait(false);  //Qty Collected
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Records a shipped item line, falling back to the companyCode key when the posted line
        /// has no company of its own.
        /// </summary>
        public async Task<ResponseSet> PostPopulateShippingTransaction(NameValueCollection param, object content)
        {
            var companyCode = param["companyCode"];
            var populateRecord = JsonConvert.SerializeObject(content);
            var populateLine = JsonConvert.DeserializeObject<PopulateMaster>(populateRecord);
            populateLine.CompanyCode = populateLine.CompanyCode ?? companyCode;
            populateLine.PopulateItemType = "PopulateShippingItem";
            populateLine.MethodName = "PostPopulateShippingTransaction";
            populateLine.BCTransactionCode = (int)ProcessType.ShippingItemShipped;
            populateLine.TransactionDate = DateTime.Now;
            populateLine.Date = DateTime.Now;
            populateLine.Comment = populateLine.BatchComment;
            populateLine.Processing = 1;
            populateLine.Valuation = populateLine.Valuation ?? await GetItemValuation(populateLine.CompanyCode, populateLine.ItemCode);
            var response = new ResponseSet();
            try
            {
                var resultPopulateCount = await _dataService.SaveItem(populateLine).ConfigureAwait(false);
                response.BooleanValue = resultPopulateCount > 0;
                // The SalesOrderNo is looked up as the order number followed by || and the company
                // code. DecimalValue adds the quantity already shipped on the order to what has
                // been collected, so 5 shipped plus 3 collected gives 8.
                var findSalesOrderQty =
                    await _dataService.ExecuteDecimalAsync(
                            $"select Quantityshipped from SalesOrderItem where CompanyCode = ? and SalesOrderNo = ?", companyCode,
                            $"{populateLine.OrderNo}||{companyCode}")
                        .ConfigureAwait(false);
                response.DecimalValue = findSalesOrderQty + await GetQtyCollected4Item(populateLine.OrderNo, populateLine.ItemCode, populateLine.CompanyCode,
                    populateLine.MethodName, TransactionCode.Shipping).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Records an invoiced item line with the same row type and the same order-total logic as
        /// shipping; only the method name and the transaction codes differ.
        /// </summary>
        public async Task<ResponseSet> PostPopulateInvoicingTransaction(NameValueCollection param, object content)
        {
            var companyCode = param["companyCode"];
            var populateRecord = JsonConvert.SerializeObject(content);
            var populateLine = JsonConvert.DeserializeObject<PopulateMaster>(populateRecord);
            populateLine.CompanyCode = populateLine.CompanyCode ?? companyCode;
            populateLine.PopulateItemType = "PopulateShippingItem";
            populateLine.MethodName = "PostPopulateInvoicingTransaction";
            populateLine.BCTransactionCode = (int)ProcessType.InvoicingItemInvoiced;
            populateLine.TransactionDate = DateTime.Now;
            populateLine.Date = DateTime.Now;
            populateLine.Processing = 1;
            populateLine.Valuation = populateLine.Valuation ?? await GetItemValuation(populateLine.CompanyCode, populateLine.ItemCode);
            populateLine.Comment = populateLine.BatchComment;
            var response = new ResponseSet();
            try
            {
                var resultPopulateCount = await _dataService.SaveItem(populateLine).ConfigureAwait(false);
                response.BooleanValue = resultPopulateCount > 0;
                var findSalesOrderQty =
                    await _dataService.ExecuteDecimalAsync(
                            $"select Quantityshipped from SalesOrderItem where CompanyCode = ? and SalesOrderNo = ?", companyCode,
                            $"{populateLine.OrderNo}||{companyCode}")
                        .ConfigureAwait(false);
                response.DecimalValue = findSalesOrderQty + await GetQtyCollected4Item(populateLine.OrderNo, populateLine.ItemCode, populateLine.CompanyCode,
                    populateLine.MethodName, TransactionCode.Invoicing).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }
    }
}
