/*
 * Answers master-data and warehouse lookups and validations for the sync layer by reading named
 * values from a NameValueCollection, running SQL with positional "?" placeholders through
 * _dataService, and wrapping the outcome in a ResponseSet or Lookup. Most methods catch exceptions
 * and report the message in ErrorDescription instead of throwing, so callers must check that field
 * as well as the value. Bin-from lookups also consult _deviceService for a mod key and subtract
 * quantities from GetBinFromQtyCollected. Lot validation reads company settings from
 * _currentService.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Data.SqlTypes;
using System.Collections.Generic;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Sync.Helpers;

namespace Evtetro.WMS.Sync.Services
{
    public partial class Offline100Mapper : IOffline100Mapper
    {
        /// <summary>
        /// Read only by ValidateLotInFreeze, where CurrentCompany.EnableItemSyncForWarehouse
        /// decides whether local lot stock is checked; that read sits outside the try block, so a
        /// failure there propagates to the caller.
        /// </summary>
        private Evtetro.WMS.Native.ICurrentService _currentService;

      


        #region Master Methods
        /// <summary>
        /// Finds the cost-of-goods-sold account for a product line by joining ProductLine to
        /// GLAccount on CostOfGoodsSoldAcctKey, returning its Account text in StringValue; on
        /// failure only ErrorDescription is filled.
        /// </summary>
        public async Task<ResponseSet> GetDefaultGLAccount(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var productLine = param["productLine"];

            var response = new ResponseSet();
            try
            {
                // The placeholders are bound by position, so companyCode must stay first and
                // productLine second to match the WHERE clause.
                response.StringValue = await _dataService.ExecuteStringAsync("select Account FROM ProductLine inner join GLAccount ON ProductLine.CostOfGoodsSoldAcctKey = GLAccount.AccountKey WHERE CompanyCode = ? and ProductLine = ?", companyCode, productLine).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                response.ErrorDescription = e.Message;
            }
            return response;
        }

        /// <summary>
        /// BooleanValue is true when at least one JobMaster row matches company and job; when the
        /// query throws, BooleanValue is left unset and the message goes to ErrorDescription.
        /// </summary>
        public async Task<ResponseSet> ValidateJob(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var jobNo = param["jobNo"];

            var response = new ResponseSet();
            try
            {
                var localCount = await _dataService.ExecuteIntAsync("select count(*) from JobMaster where CompanyCode = ? and JobNo = ? ", companyCode, jobNo).ConfigureAwait(false);
                response.BooleanValue = (localCount > 0);
            }
            catch (Exception e)
            {
                response.ErrorDescription = e.Message;
            }
            return response;
        }

        /// <summary>
        /// Returns the GLCostAcct stored for the cost code in StringValue, with the same error
        /// reporting as the other master lookups.
        /// </summary>
        public async Task<ResponseSet> GetDefaultGL4CostCode(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var costCode = param["costCode"];

            var response = new ResponseSet();
            try
            {
                response.StringValue = await _dataService.ExecuteStringAsync("select GLCostAcct FROM CostCodes where CompanyCode = ? and CostCode = ?",
                    companyCode, costCode).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                response.ErrorDescription = e.Message;
            }

            return response;
        }

        public async Task<ResponseSet> ValidateIMBatch(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var batchNo = param["batchNo"];

            var response = new ResponseSet();
            response.BooleanValue = true;

            return response;
        }

        #endregion



        #region Transactional Methods
        /// <summary>
        /// Lists distinct bins of one warehouse. Each exclude flag is true when its key is absent
        /// or empty, and otherwise only when the text is "true" in any case: "False" or "yes" turn
        /// the filter off, while a missing key turns it on.
        /// </summary>
        public async Task<Lookup<BinLookupMicro>> BinLookup(NameValueCollection param) 
        {
            var companyCode = param["companyCode"];
            var warehouseCode = param["WarehouseCode"];
            bool excludeOTWBins = param["excludeOTWBins"].IsNullOrEmpty() || param["excludeOTWBins"].NullToEmptyString().ToLower() == "true";
			bool excludePutAwayBins = param["excludePutAwayBins"].IsNullOrEmpty() || param["excludePutAwayBins"].NullToEmptyString().ToLower() == "true";
            var downloadBin1 = string.Empty;
            var response = new Lookup<BinLookupMicro>{RecordList=new List<BinLookupMicro>()};
            try
            {
                // The explicit IS NULL keeps bins with no LocationType, because in SQL a NULL
                // compared with <> 'W' is unknown and the row would otherwise drop out.
                string sCBinCriteria = excludeOTWBins ? " AND (LocationType <> 'W' OR LocationType IS NULL)" : string.Empty;
                string sCPutAwayBinCriteria = excludePutAwayBins ? " AND (DisablePutAway <> 'Y' OR DisablePutAway IS NULL )" : string.Empty;

                // The optional filter fragments are spliced in with string.Format, leaving the
                // warehouse code as the single bound parameter; GROUP BY collapses repeated
                // BinLocation rows into one BinID each.
                downloadBin1 = string.Format(@"SELECT BinLocation as BinID FROM MultiBin 
                                                        WHERE WarehouseCode = ? {0} {1} 
                                                        GROUP BY BinLocation ORDER BY BinLocation ASC", sCBinCriteria, sCPutAwayBinCriteria);
                // A null warehouse code is bound as an empty string rather than null.
                response.RecordList = await _dataService.QueryString<BinLookupMicro>(downloadBin1, warehouseCode.NullToEmptyString()).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                response.ErrorDescription = e.Message;
            }
            return response;
        }

        /// <summary>
        /// Counts matching MultiBin rows under the same flag rules as BinLookup; a count of zero
        /// gives false plus a message naming the bin and warehouse, while an exception leaves
        /// BooleanValue unset and reports the exception text instead.
        /// </summary>
        public async Task<ResponseSet> ValidateBin(NameValueCollection param) 
        {
            var warehouseCode = param["warehouseCode"];
            var binID = param["binID"];
            var companyCode = param["companyCode"];
            bool excludeOTWBins = param["excludeOTWBins"].IsNullOrEmpty() || param["excludeOTWBins"].NullToEmptyString().ToLower() == "true";
			bool excludePutAwayBins = param["excludePutAwayBins"].IsNullOrEmpty() || param["excludePutAwayBins"].NullToEmptyString().ToLower() == "true";
            var sqlValidateMultiBin = string.Empty;
            var response = new ResponseSet();

            try
            {
                string sCBinCriteria = excludeOTWBins ? " AND (LocationType <> 'W' OR LocationType IS NULL) " : string.Empty;
                string sValidPutAwayBin = excludePutAwayBins ? " AND (DisablePutAway <> 'Y' OR DisablePutAway IS NULL) " : string.Empty;
                sqlValidateMultiBin = string.Format("select Count(*) from MultiBin where CompanyCode = ? and WarehouseCode = ? AND BinLocation = ? {0} {1}", sCBinCriteria, sValidPutAwayBin);
                // Arguments are in placeholder order: company, warehouse, then bin; the splice
                // fragments add no parameters.
                response.BooleanValue = await _dataService.ExecuteIntAsync(sqlValidateMultiBin, companyCode, warehouseCode, binID).ConfigureAwait(false) > 0;
                if (!response.BooleanValue)
                {
                    response.ErrorDescription = string.Format("Bin {0} does not exists as a valid bin location in warehouse {1}.\nPlease tray again or use the lookup function.", binID, warehouseCode);
                }
            }
            catch (Exception e)
            {
                response.ErrorDescription = e.Message;
            }

            return response;

        }

        /// <summary>
        /// Resolves the item (alias included) via ValidateItem and, unless skipFreeze is set,
        /// checks that it is part of the freeze, passing the item record back with any error text.
        /// </summary>
        public async Task<Lookup<ItemInfoSet>> ValidateItemInFreeze(NameValueCollection param)
        { 
            var response = new Lookup<ItemInfoSet>();
            var itemCode = param["itemCode"];
            var companyCode = param["companyCode"];
            var aliasItemCode = param["aliasItemCode"];
            var warehouseCode = param["warehouseCode"];
            // Unlike the bin flags, these default to false: only a value of "true" in any case
            // turns them on.
            var useMultiBin = param["useMultiBin"].NullToEmptyString().ToLower() == "true";
            var skipFreeze = param["skipFreeze"].NullToEmptyString().ToLower() == "true";
            var DeviceId = param["DeviceId"].NullToEmptyString();

            try
            {
                // The item lookup is done as an Inventory transaction, and its result becomes the
                // response, so its records and error text pass straight through unless overwritten
                // below.
                var itemInfo = await ValidateItem(companyCode, warehouseCode, itemCode, (int)TransactionType.Inventory, aliasItemCode,false, DeviceId).ConfigureAwait(false);
                response = itemInfo;
                if (itemInfo.RecordList.Any())
                {
                    if (!skipFreeze) {
                        // Uses the ItemCode of the first resolved record rather than the entered
                        // code, so an alias entry is checked under the real item code.
                        var localCount = await _dataService.ExecuteIntAsync("select count(*) from FreezeItem where CompanyCode = ? and WarehouseCode = ? and ItemCode = ?", companyCode, warehouseCode, response.RecordList[0].ItemCode.NullToEmptyString());
                        if (localCount < 1)
                            response.ErrorDescription = "Item not found in Freeze.";
                        
                        // Counts PopulateMaster rows for this item under the Inventory transaction
                        // code and stores that count in QuantityCounted. A count above zero clears
                        // the freeze error: with 0 FreezeItem rows and 2 PopulateMaster rows the
                        // result carries no error and QuantityCounted 2.
                        localCount = await _dataService.ExecuteIntAsync("select count(*) from PopulateMaster where CompanyCode = ? and WarehouseCode = ? and ItemCode = ? and BCTransactionCode = ?", companyCode, warehouseCode, response.RecordList[0].ItemCode, (int)TransactionType.Inventory);
                        itemInfo.RecordList[0].QuantityCounted = localCount;
                        if (localCount > 0)
                            response.ErrorDescription = "";
                    }
                    
                }
                else
                {
                    // Reached when ValidateItem returned no records; the message names the code as
                    // entered, not a resolved one.
                    response.ErrorDescription = string.Format("Invalid Item entry.\nItem {0} not found in warehouse {1}", itemCode, warehouseCode);
                }
            }
            catch (Exception e)
            {
                response.ErrorDescription = e.Message;
            }

            return response;
        }

        /// <summary>
        /// Returns every FreezeItem row for the company and warehouse; there is no try block, so
        /// query errors reach the caller.
        /// </summary>
        public async Task<List<FreezeItem>> GetItemsInFreeze(NameValueCollection param)
        {
            var sqlQuery = string.Empty;
            var warehouseCode = param["warehouseCode"];
            var companyCode = param["companyCode"];

            return await _dataService.QueryString<FreezeItem>("select * from FreezeItem where CompanyCode = ? and WarehouseCode = ?", companyCode, warehouseCode).ConfigureAwait(false);
        }

        /// <summary>
        /// A missing currentPage becomes 0 and a missing pageSize becomes -1 before delegating to
        /// GetFreezeItemLookupPagedAsync; only a missing key triggers these defaults.
        /// </summary>
        public async Task<Lookup<FreezeItem>> GetFreezeItemLookupPaged(NameValueCollection param)
        {
            var filterText = param["filterText"];
            var filterField = param["filterField"];
            var warehouseCode = param["warehouseCode"];
            var companyCode = param["companyCode"];
            var currentPage = param["currentPage"] == null ? 0 : param["currentPage"].ToInt();
            var pageSize = param["pageSize"] == null ? -1 : param["pageSize"].ToInt();
            
            return await GetFreezeItemLookupPagedAsync(companyCode, filterText, filterField, warehouseCode, currentPage, pageSize).ConfigureAwait(false);

        }

        /// <summary>
        /// Validates a transfer destination. Within one warehouse the target must exist and differ
        /// from the source bin; across warehouses it only has to exist in the destination
        /// warehouse.
        /// </summary>
        public async Task<ResponseSet> ValidateBinTo(NameValueCollection param)
        {
            var warehouseTo = param["warehouseTo"];
            var warehouseFrom = param["warehouseFrom"];
            var binFrom = param["binFrom"];
            var binTo = param["binTo"];
            var companyCode = param["companyCode"];
            var sqlValidateMultiBin = string.Empty;
            var response = new ResponseSet();
            
            try
            {
                // Null and empty warehouse codes compare equal here, and the comparison is
                // case-sensitive. Example: from "01"/"A1" to "01"/"A1" needs BinLocation <> 'A1'
                // and = 'A1' at once, so the count is 0 and the result is false.
                if (warehouseFrom.NullToEmptyString().Equals(warehouseTo.NullToEmptyString()))
                {
                    sqlValidateMultiBin = "select Count(*) from Multibin where CompanyCode = ? and WarehouseCode = ? and BinLocation <> ? and BinLocation = ?";
                    response.BooleanValue = await _dataService.ExecuteIntAsync(sqlValidateMultiBin, companyCode, warehouseFrom, binFrom, binTo).ConfigureAwait(false) > 0;
                }
                else
                {
                    sqlValidateMultiBin = "select count(*) from MultiBin where CompanyCode = ? and WarehouseCode = ? and BinLocation = ?";
                    response.BooleanValue = await _dataService.ExecuteIntAsync(sqlValidateMultiBin, companyCode, warehouseTo, binTo).ConfigureAwait(false) > 0;
                }

                if (!response.BooleanValue)
                {
                    response.ErrorDescription = string.Format("Bin {0} does not exists as a valid bin location in warehouse {1}.\nPlease tray again or use the lookup function.", binTo, warehouseTo);
                }
            
            }
            catch (Exception e)
            {
                response.ErrorDescription = e.Message;
            }

            return response;
        }

        /// <summary>
        /// Lists destination bins; warehouseTo falls back to the WarehouseCode key. There is no try
        /// block, so query errors propagate to the caller.
        /// </summary>
        public async Task<Lookup<BinLookup>> BinToLookup(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var warehouseTo = param["warehouseTo"] ?? param["WarehouseCode"];
            var warehouseFrom = param["warehouseFrom"];
            var binFrom = param["binFrom"];
            var query = string.Empty;
            // Starts with the two parameters both queries share; the same-warehouse branch appends
            // the source bin so it matches the third placeholder.
            var queryParams = new List<object> { companyCode, warehouseTo };
            var response = new Lookup<BinLookup> { RecordList = new List<BinLookup>() };
            
            if (warehouseFrom.NullToEmptyString().Equals(warehouseTo.NullToEmptyString()))
            {
                query = "select BinLocation as BinID from Multibin where CompanyCode = ? and WarehouseCode = ? and BinLocation <> ? order by BinLocation ASC";
                queryParams.Add(binFrom.NullToEmptyString());
            }
            else
            {
                query = string.Format("select BinLocation as BinID from MultiBin where CompanyCode = ? and WarehouseCode = ?");
            }
            
            response.RecordList = await _dataService.QueryString<BinLookup>(query, queryParams.ToArray()).ConfigureAwait(false);
            return response;

        }

        /// <summary>
        /// Lists bins holding the item with their available quantity, per bin, after adjusting for
        /// allocations, the mod key and quantities already collected. warehouseFrom falls back to
        /// the warehouseCode key.
        /// </summary>
        public async Task<Lookup<BinLookupMicro>> BinFromLookup(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var warehouseFrom = param["warehouseFrom"] ?? param["warehouseCode"];
            var tranCode = param["tranCode"].NullToZeroInt(0);
            var itemCode = param["itemCode"];
            var skipAllocations = param["skipAllocations"].NullToEmptyString().ToLower() == "true";
            var query = string.Empty;
            var response = new Lookup<BinLookupMicro> { RecordList = new List<BinLookupMicro>() };
           
            try
            {
                // Per bin, QtyOnHand is the sum of on-hand minus allocated and QtyAllocated the
                // sum of allocated, joined to MultiBin so bins of LocationType 'W' are left out.
                query = string.Format(@"select ItemLotSerial.BinLocation as BinID, SUM(ItemLotSerial.QuantityOnHand - ItemLotSerial.QuantityAllocated) AS QtyOnHand, SUM(ItemLotSerial.QuantityAllocated) AS QtyAllocated
                                                FROM ItemLotSerial INNER JOIN MultiBin ON ItemLotSerial.CompanyCode = MultiBin.CompanyCode and ItemLotSerial.BinLocation = MultiBin.BinLocation AND ItemLotSerial.WarehouseCode = MultiBin.WarehouseCode
                                                WHERE ItemLotSerial.CompanyCode =? and MultiBin.LocationType <> 'W' AND ItemLotSerial.WarehouseCode = ? AND ItemLotSerial.ItemCode = ? GROUP BY ItemLotSerial.BinLocation 
                                                ORDER BY ItemLotSerial.BinLocation ASC");

                // Adjustments use the same query restricted to stock not on a pallet (PalletID
                // null or empty).
                if (tranCode == (int)TransactionType.Adjustment)
                {
                    query = string.Format(@"SELECT ItemLotSerial.BinLocation as BinID, SUM(ItemLotSerial.QuantityOnHand - ItemLotSerial.QuantityAllocated) AS QtyOnHand, SUM(ItemLotSerial.QuantityAllocated) as QtyAllocated
                                                 FROM  ItemLotSerial INNER JOIN MultiBin ON ItemLotSerial.CompanyCOde = MultiBin.CompanyCode and ItemLotSerial.BinLocation = MultiBin.BinLocation AND ItemLotSerial.WarehouseCode = MultiBin.WarehouseCode
                                                 WHERE ItemLotSerial.CompanyCode = ? and MultiBin.LocationType <> 'W' AND ItemLotSerial.WarehouseCode = ? AND ItemLotSerial.ItemCode = ? 
                                                 AND (ItemLotSerial.PalletID IS NULL OR ItemLotSerial.PalletID = '') GROUP BY ItemLotSerial.BinLocation ORDER BY ItemLotSerial.BinLocation ASC");
                }

                var list = await _dataService.QueryString<BinLookupMicro>(query, companyCode, warehouseFrom, itemCode).ConfigureAwait(false);

                if (list.Any())
                {
                    // With skipAllocations the allocated amount is added back: on-hand 10 with 3
                    // allocated comes back as 7 and becomes 10 again.
                    await list.ForEachAsync(async l =>
                    {
                        l.QtyOnHand = l.QtyOnHand + (skipAllocations ? l.QtyAllocated : decimal.Zero);
                    });

                    // Unless the device has the WH_IGNORE_INV_QTY mod key, bins with zero or
                    // negative quantity are dropped at this point.
                    if (!_deviceService.HasModKey("WH_IGNORE_INV_QTY"))
                    {
                        list.RemoveAll(l => l.QtyOnHand <= decimal.Zero);
                    }

                    if (list.Count > 0)
                    {
                        // Quantities already collected for this company, warehouse, item and
                        // transaction code are subtracted per bin, e.g. 7 available minus 2
                        // collected leaves 5. This runs after the zero filter, so a bin can be
                        // listed with zero or less.
                        var oBinFromQtyCollected = await GetBinFromQtyCollected(companyCode, warehouseFrom, itemCode, tranCode);
                        if (oBinFromQtyCollected.Count > 0)
                        {
                            list.ForEach(bin =>
                            {
                                if (oBinFromQtyCollected.Any(fb => fb.BinID == bin.BinID))
                                {
                                    // If several collected entries share a BinID, only the first
                                    // is subtracted.
                                    bin.QtyOnHand = bin.QtyOnHand - oBinFromQtyCollected.FirstOrDefault(q => q.BinID == bin.BinID).QtyOnHand;
                                }
                            });
                        }
                    }

                    // When the query returns no rows, RecordList stays the empty list created
                    // above.
                    response.RecordList = list;
                }
            }
            catch (Exception e)
            {
                response.ErrorDescription = e.Message;
            }


            return response;
        }

        /// <summary>
        /// Same steps as BinFromLookup, but palletised stock is always excluded whatever the
        /// transaction code, and warehouseFrom has no fallback key; tranCode only selects which
        /// collected quantities are subtracted.
        /// </summary>
        public async Task<Lookup<BinLookupMicro>> BinFromWithAllocationsLookup(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var warehouseFrom = param["warehouseFrom"];
            var tranCode = param["tranCode"].NullToZeroInt(0);
            var itemCode = param["itemCode"];
            var skipAllocations = param["skipAllocations"].NullToEmptyString().ToLower() == "true";
            var query = string.Empty;
            var response = new Lookup<BinLookupMicro>() { RecordList = new List<BinLookupMicro>() };

            try
            {
                query = string.Format(@"select ItemLotSerial.BinLocation as BinID, SUM(ItemLotSerial.QuantityOnHand - ItemLotSerial.QuantityAllocated) AS QtyOnHand, 
                                             sum(ItemLotSerial.QuantityAllocated) as QtyAllocated
                                       from ItemLotSerial INNER JOIN MultiBin ON ItemLotSerial.CompanyCode=MultiBin.CompanyCode and ItemLotSerial.BinLocation = MultiBin.BinLocation 
                                              AND ItemLotSerial.WarehouseCode = MultiBin.WarehouseCode 
                                      WHERE ItemLotSerial.CompanyCode = ? and MultiBin.LocationType <> 'W' AND ItemLotSerial.WarehouseCode = ? AND ItemLotSerial.ItemCode = ? 
                                            AND (ItemLotSerial.PalletID IS NULL OR ItemLotSerial.PalletID = '') 
                                      GROUP BY ItemLotSerial.BinLocation
                                      ORDER BY ItemLotSerial.BinLocation ASC");

                var list = await _dataService.QueryString<BinLookupMicro>(query, companyCode, warehouseFrom, itemCode).ConfigureAwait(false);

                if (list.Any())
                {
                    await list.ForEachAsync(async l =>
                    {
                        l.QtyOnHand = l.QtyOnHand + (skipAllocations ? l.QtyAllocated : decimal.Zero);
                    });

                    if (!_deviceService.HasModKey("WH_IGNORE_INV_QTY"))
                    {
                        list.RemoveAll(l => l.QtyOnHand <= decimal.Zero);
                    }

                    if (list.Count > 0)
                    {
                        var oBinFromQtyCollected = await GetBinFromQtyCollected(companyCode, warehouseFrom, itemCode, tranCode);
                        if (oBinFromQtyCollected.Count > 0)
                        {
                            list.ForEach(bin =>
                            {
                                if (oBinFromQtyCollected.Any(fb => fb.BinID == bin.BinID))
                                {
                                    bin.QtyOnHand = bin.QtyOnHand - oBinFromQtyCollected.FirstOrDefault(q => q.BinID == bin.BinID).QtyOnHand;
                                }
                            });
                        }
                    }

                    response.RecordList = list;
                }
            }
            catch (Exception e)
            {
                response.ErrorDescription = e.Message;
            }


            return response;
        }

        /// <summary>
        /// BooleanValue starts true and is never changed, so a missing lot is signalled only
        /// through ErrorDescription.
        /// </summary>
        public async Task<ResponseSet> ValidateLotInFreeze(NameValueCollection param) 
        {
            var itemCode = param["itemCode"];
            var companyCode = param["companyCode"];
            var lotNo = param["lotNo"];
            var warehouseCode = param["warehouseCode"];
            var binCode = param["binCode"];
            var response = new ResponseSet() { BooleanValue = true };

            if (!_currentService.CurrentCompany.EnableItemSyncForWarehouse)
            {
                //No need to validate local lot stocks if item sync is not enabled for warehouse
                return response;            
            }
            var strBinCondition = string.Empty;
            // Parameter order mirrors the WHERE clause; a bin code, when given, is appended last
            // to match the condition spliced at the end.
            var queryParams = new List<object> { lotNo, companyCode, warehouseCode, itemCode };
            if (!string.IsNullOrEmpty(binCode))
            {
                strBinCondition = " and BinLocation = ?";
                queryParams.Add(binCode);
            }
            try
            {
                // Without a bin code the lot only has to exist somewhere in the warehouse for this
                // item.
                var localCount = await _dataService.ExecuteIntAsync(string.Format("select count (*) from ItemLotSerial where LotSerialNo = ? and CompanyCode = ? and WarehouseCode = ? and ItemCode = ? {0}", strBinCondition),
                                queryParams.ToArray()).ConfigureAwait(false);
                if (localCount == 0)
                    response.ErrorDescription = "Lot was not found in the local database.";
            }
            catch (Exception e)
            {
                response.ErrorDescription = e.Message;
            }
            return response;
        }

        /// <summary>
        /// Reads the parameters and delegates to the typed overload.
        /// </summary>
        public async Task<ResponseSet> ValidateSN4Duplicates(NameValueCollection param)
        {
            var itemCode = param["itemCode"];
            var companyCode = param["companyCode"];
            var warehouseCode = param["warehouseCode"];
            var serialNo = param["serialNo"];
            var tranCode = param["tranCode"].NullToZeroInt(0);
            return await ValidateSN4Duplicates(companyCode, itemCode, serialNo, tranCode, warehouseCode).ConfigureAwait(false);
        }

        /// <summary>
        /// Lists pallet IDs in one bin; on an empty result RecordList keeps whatever the new Lookup
        /// holds, and ErrorDescription is set to an empty string on success.
        /// </summary>
        public async Task<Lookup<PalletLookup>> PalletLookup(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var warehouseCode = param["warehouseCode"];
            var binCode = param["binCode"];
            var response = new Lookup<PalletLookup>();
            
            try
            {
                var list = await _dataService.QueryString<PalletLookup>("select PalletId from Pallet where CompanyCode = ? and WarehouseCode = ? and BinLocation = ?", companyCode, warehouseCode, binCode).ConfigureAwait(false);
                if (list.Any())
                    response.RecordList = list;
                response.ErrorDescription = "";
            }
            catch (Exception e)
            {
                response.ErrorDescription = e.Message;
            }

            return response;
        }

        /// <summary>
        /// Sums on-hand quantity per item and pallet within one bin; the left join keeps stock
        /// whose item has no Item row, with a null description.
        /// </summary>
        public async Task<Lookup<ItemInfoSet>> PalletItemLookup(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var warehouseCode = param["warehouseCode"];
            var binCode = param["binCode"];
            var palletID = param["palletID"];
            var response = new Lookup<ItemInfoSet>();

            try
            {
                var list = await _dataService.QueryString<ItemInfoSet>("select ItemLotSerial.ItemCode, Item.ItemCodeDesc, ItemLotSerial.PalletID, sum(ItemLotSerial.QuantityOnHand) as QuantityOnHand from ItemLotSerial left join Item on ItemLotSerial.ItemCode = Item.ItemCode and ItemLotSerial.CompanyCode = Item.CompanyCode where ItemLotSerial.CompanyCode = ? and ItemLotSerial.WarehouseCode = ? and ItemLotSerial.BinLocation = ? and ItemLotSerial.PalletId = ? group by ItemLotSerial.ItemCode, Item.ItemCodeDesc, ItemLotSerial.PalletID ", companyCode, warehouseCode, binCode, palletID).ConfigureAwait(false);
                if (list.Any())
                    response.RecordList = list;
                // Success is marked by an empty ErrorDescription whether or not any rows were
                // found.
                response.ErrorDescription = "";
            }
            catch (Exception e)
            {
                response.ErrorDescription = e.Message;
            }

            return response;
        }
        #endregion
    }
}
