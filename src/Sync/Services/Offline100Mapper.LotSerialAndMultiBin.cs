/*
 * Offline lot/serial and multi-bin lookups run against local tables. Available quantity is stock
 * from ItemLotSerial (on hand minus allocated) less whatever PopulateMaster already holds as
 * collected, meaning rows with Processing > 0 for the same transaction code. ValidateLotSerial
 * checks that a lot exists and then calls GetItemQtyAvailable, which in turn uses
 * IsMultiEnabled4Item, GetItemValuation and GetIMQtyCollected. The multi-bin checks look at the
 * warehouse setting first and then at the MultiBinDisabled flag of the item's product line. Most
 * failures are caught and come back as a default result or an ErrorDescription rather than an
 * exception.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtetro.WMS.Native;
using Evtetro.WMS.Desktop.DataAccess;
using System.Collections.Specialized;
using Evtetro.WMS.Sync.Helpers;

namespace Evtetro.WMS.Sync.Services
{
    public partial class Offline100Mapper : IOffline100Mapper
    {

        /// <summary>
        /// Sums collected Qty per BinLocation from PopulateMaster rows still in processing. The
        /// caller gets an empty list when nothing matches, and also when the query throws; in that
        /// case the error is only written to the console.
        /// </summary>
        public async Task<List<BinLookupMicro>> GetBinFromQtyCollected(string companyCode, string warehouseCode, string itemCode, int tranCode)
        {
            var response = new List<BinLookupMicro>();
            try
            {
                var list = await _dataService.QueryString<BinLookupMicro>(@"select BinLocation as BinID, SUM(Qty) AS QtyOnHand FROM PopulateMaster  
                                                where CompanyCode = ? and Itemcode = ? AND BCTransactionCode =? and WarehouseCode = ? and Processing > 0 
                                                group by BinLocation", companyCode, itemCode, tranCode, warehouseCode);
                if (list.Any())
                {
                    response = list;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in GetBinQtyCollected : {0}", ex.Message);
            }

            return response;
        }

        public async Task<Lookup<LotSnLookup>> LotSnLookup(NameValueCollection param)
        {
            // Falls back to the "companyCode1" key when "companyCode" is absent.
            var companyCode = param["companyCode"] ?? param["companyCode1"];
            var itemCode = param["itemCode"];
            var warehouseCode = param["warehouseCode"];
            var tranCode = param["tranCode"].NullToZeroInt();
            var binCode = param["binCode"];
            var sql = string.Empty;
            var response = new Lookup<LotSnLookup>();
            try
            {
                // The BinLocation filter and its placeholder are added only when binCode is given,
                // so the argument array built below must follow the same condition. HAVING drops
                // lots that have nothing left after allocation.
                sql = $@"select LotSerialNo, SUM(QuantityOnHand - QuantityAllocated) AS QtyOnHand FROM ItemLotSerial 
                                                   where CompanyCode = ? and WarehouseCode = ? AND ItemCode = ? {(binCode.IsNullOrEmpty() ? string.Empty : " AND BinLocation = ?")} GROUP BY LotSerialNo
                                                   HAVING SUM(QuantityOnHand - QuantityAllocated) > 0 ORDER BY LotSerialNo ASC";
                // For transaction code 11 the query also skips rows that carry a PalletID, so
                // palletised stock is not offered.
                if (tranCode == 11)
                {
                    sql = $@"select LotSerialNo, SUM(QuantityOnHand - QuantityAllocated) AS QtyOnHand FROM ItemLotSerial 
                                                   where CompanyCode = ? and WarehouseCode = ? AND ItemCode = ? {(binCode.IsNullOrEmpty() ? string.Empty : " AND BinLocation = ?")} AND (ItemLotSerial.PalletID IS NULL OR ItemLotSerial.PalletID = '') GROUP BY LotSerialNo
                                                   HAVING SUM(QuantityOnHand - QuantityAllocated) > 0 ORDER BY LotSerialNo ASC";
                }

                var sqlArgs = binCode.IsNullOrEmpty()
                    ? new object[] { companyCode, warehouseCode, itemCode }
                    : new object[] { companyCode, warehouseCode, itemCode, binCode };
                var lotSerialList = await _dataService.QueryString<LotSnLookup>(sql, sqlArgs).ConfigureAwait(false);
                var list = lotSerialList;
                if (list.Any())
                {
                    // Reuses the lotSerialList variable for the collected quantities, while list
                    // still refers to the stock rows from the first query. Example: lot A has 10
                    // available and 4 collected, so it shows 6; with 10 collected it drops to 0
                    // and is removed below.
                    lotSerialList = await GetLotSerialQtyCollected(companyCode, warehouseCode, itemCode, binCode, tranCode, string.Empty).ConfigureAwait(false);
                    var oLotSnQtyCollected = lotSerialList;
                    if (oLotSnQtyCollected.Count > 0)
                    {
                        list.ForEach(bin =>
                        {
                            if (oLotSnQtyCollected.Any(fb => fb.LotSerialNo == bin.LotSerialNo))
                            {
                                // FirstOrDefault cannot return null here because Any just matched.
                                // Only the first collected entry for a lot is subtracted.
                                bin.QtyOnHand -= oLotSnQtyCollected.FirstOrDefault(q => q.LotSerialNo == bin.LotSerialNo).QtyOnHand;
                            }
                        });
                    }

                    list.RemoveAll(ls => ls.QtyOnHand <= 0);
                    // RecordList is set only when the stock query returned rows; otherwise the
                    // response keeps its freshly constructed state.
                    response.RecordList = list;
                }
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }

            return response;
        }

        public async Task<ResponseSet> ValidateLotSerial(NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var itemCode = param["itemCode"];
            var warehouseCode = param["warehouseCode"];
            var tranCode = param["tranCode"].NullToZeroInt();
            var binCode = param["binCode"];
            var lotSerialNo = param["lotserialno"];
            var sql = string.Empty;
            var strUseQtyOnHandCondition = " AND QuantityOnHand > 0";
            // Awaited before the try block, so a failure in GetItemValuation reaches the caller
            // instead of being stored in ErrorDescription.
            var strValuation = await GetItemValuation(companyCode, itemCode).ConfigureAwait(false);
            var valuation = strValuation.NullToZeroInt();
            var response = new ResponseSet();
            try
            {
                // With the WH_IGNORE_INV_QTY mod key, a lot is accepted even when its
                // QuantityOnHand is zero or less.
                if (_deviceService.HasModKey("WH_IGNORE_INV_QTY")) strUseQtyOnHandCondition = string.Empty;

                // COUNT is mapped into the QtyOnHand property, so a value above 0 below means "at
                // least one matching row", not a quantity.
                sql = $@"SELECT COUNT(LotSerialNo) AS QtyOnHand FROM ItemLotSerial
                                            WHERE CompanyCode = ? AND WarehouseCode = ? AND ItemCode = ? 
                                            AND LotSerialNo = ? {(binCode.IsNullOrEmpty() ? string.Empty : " AND BinLocation = ?")} {strUseQtyOnHandCondition}";
                var sqlArgs = binCode.IsNullOrEmpty()
                    ? new object[] { companyCode, warehouseCode, itemCode, lotSerialNo }
                    : new object[] { companyCode, warehouseCode, itemCode, lotSerialNo, binCode };
                var listQty = await _dataService.QueryString<LotSerialQty>(sql, sqlArgs).ConfigureAwait(false);
                if (listQty != null && listQty.Count() > 0 && listQty[0].QtyOnHand > 0)
                {
                    // Valuation 6 takes the serial path. The duplicate check's BooleanValue
                    // becomes the result, and the available quantity is filled in even when the
                    // serial is flagged "duplicated".
                    if (valuation == 6)
                    {
                        response.BooleanValue = (await ValidateSN4Duplicates(companyCode, itemCode, lotSerialNo, tranCode, companyCode)
                            .ConfigureAwait(false)).BooleanValue;
                        if (!response.BooleanValue) response.ErrorDescription = "duplicated";
                        response.DecimalValue = (await GetItemQtyAvailable(companyCode, warehouseCode, itemCode, binCode, lotSerialNo, tranCode).ConfigureAwait(false)).DecimalValue;
                    }
                    else
                    {
                        response.BooleanValue = true;
                        response.DecimalValue = (await GetItemQtyAvailable(companyCode, warehouseCode, itemCode, binCode, lotSerialNo, tranCode).ConfigureAwait(false)).DecimalValue;
                    }
                }
                else
                {
                    // The message names serial or lot from the same valuation test, so for any
                    // valuation other than 6 it is reported as a lot.
                    response.ErrorDescription = valuation == 6 ? "Invalid Serial number." : "Invalid Lot number.";
                }
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }

            return response;
        }

        public async Task<ResponseSet> GetItemQtyAvailable(string companyCode, string warehouseCode, string itemCode, string binCode, string lotSerialNo, int tranCode)
        {
            var response = new ResponseSet();
            var sql = string.Empty;
            try
            {
                // The multi-bin flag is only passed through to GetIMQtyCollected.
                var bUseMultiBin = await IsMultiEnabled4Item(companyCode, itemCode, warehouseCode).ConfigureAwait(false);
                var strValuation = await GetItemValuation(companyCode, itemCode).ConfigureAwait(false);
                var iValuation = strValuation.NullToZeroInt();
                var iQtyCollected = await GetIMQtyCollected(companyCode, bUseMultiBin, warehouseCode, itemCode, binCode, lotSerialNo, tranCode, iValuation);
                var sqlArgs = new object[] { companyCode, itemCode, warehouseCode, binCode };
                // Valuations below 5 sum every lot in the bin; higher ones restrict to a single
                // LotSerialNo. BinLocation = binCode is always part of the filter.
                if (iValuation < 5)
                {
                    sql = @"select SUM(QuantityOnHand - QuantityAllocated) AS QtyAvail FROM ItemLotSerial
                                                      where CompanyCode = ? and ItemCode = ? AND WarehouseCode = ? AND BinLocation = ?";
                }
                else
                {
                    sql = @"select SUM(QuantityOnHand - QuantityAllocated) AS QtyAvail FROM ItemLotSerial
                                                      where CompanyCode = ? and ItemCode = ? AND WarehouseCode = ? AND BinLocation = ? AND LotSerialNo = ?";
                    sqlArgs = new object[] { companyCode, itemCode, warehouseCode, binCode, lotSerialNo };
                }

                response.DecimalValue = await _dataService.ExecuteDecimalAsync(sql, sqlArgs).ConfigureAwait(false);
                // Example: on hand 20, allocated 5, collected 3 gives 12. The result goes negative
                // when more has been collected than is available.
                response.DecimalValue -= iQtyCollected;
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Uses the same valuation split at 5 as GetItemQtyAvailable, so the collected amount is
        /// subtracted at the same granularity as the stock sum. Any exception is swallowed and 0 is
        /// returned.
        /// </summary>
        public async Task<decimal> GetIMQtyCollected(string companyCode, bool bUseMultiBin, string warehouseCode, string itemCode, string binCode, string lotSerialNo, int tranCode, int valuation)
        {
            var response = default(decimal);
            try
            {
                if (valuation < 5)
                {
                    response = await _dataService.ExecuteDecimalAsync(@"select sum(Qty) AS QtyCollected FROM PopulateMaster  
                                                WHERE CompanyCode = ? and Itemcode = ? AND BCTransactionCode = ? and WarehouseCode = ? and BinLocation = ? AND Processing > 0", companyCode, itemCode, tranCode, warehouseCode, binCode).ConfigureAwait(false);
                }
                else
                {
                    response = await _dataService.ExecuteDecimalAsync(@"select SUM(Qty) AS QtyCollected from PopulateMaster  
                                                    WHERE CompanyCode = ? and ItemCode = ? AND BCTransactionCode = ? AND WarehouseCode = ? AND BinLocation = ? AND Processing > 0 
                                                    and LotSerialNo = ?", companyCode, itemCode, tranCode, warehouseCode, binCode, lotSerialNo).ConfigureAwait(false);
                }
            }
            catch (Exception)
            {

            }

            return response;
        }

        public async Task<bool> IsMultiBinDisabledForProductLine(string companyCode, string productLine, string warehouseCode)
        {
            // Starts as true and is replaced by the warehouse setting only when a warehouse is
            // given. If the warehouse has multi-bin off, the product line is reported as disabled.
            var response = true;
            if (!warehouseCode.IsNullOrEmpty()) response = await _dataService.IsMultiBinEnabled4Whse(companyCode, warehouseCode).ConfigureAwait(false);
            if (!response) return true;

            // With no product line, multi-bin counts as not disabled.
            if (productLine.IsNullOrEmpty()) return false;

            try
            {
                var iDisabled = await _dataService.ExecuteIntAsync(@"select MultiBinDisabled from ProductLine where CompanyCode = ? and ProductLineCode = ?", companyCode, productLine).ConfigureAwait(false);
                // A flag value of 1 means disabled. If the query throws, response is still true,
                // so the method reports disabled.
                response = (iDisabled == 1);
            }
            catch (Exception)
            {

            }

            return response;
        }

        /// <summary>
        /// Mirror of IsMultiBinDisabledForProductLine. An empty product line, or a failing flag
        /// query, yields true, meaning enabled.
        /// </summary>
        public async Task<bool> IsMultiBinEnabled4ProductLine(string companyCode, string productLine, string warehouseCode)
        {
            var response = true;
            if (!warehouseCode.IsNullOrEmpty()) response = await _dataService.IsMultiBinEnabled4Whse(companyCode, warehouseCode).ConfigureAwait(false);
            if (!response) return response;
            if (productLine.IsNullOrEmpty()) return response;

            try
            {
                var iDisabled = await _dataService.ExecuteIntAsync(@"select MultiBinDisabled from ProductLine where CompanyCode = ? and ProductLineCode = ?", companyCode, productLine).ConfigureAwait(false);
                response = !(iDisabled == 1);
            }
            catch (Exception)
            {

            }

            return response;
        }

        /// <summary>
        /// Resolves the item's product line and delegates to IsMultiBinDisabledForProductLine,
        /// which queries the warehouse setting again.
        /// </summary>
        public async Task<bool> IsMultiBinDisabledForItem(string companyCode, string itemCode, string warehouseCode)
        {
            var response = true;
            if (!warehouseCode.IsNullOrEmpty()) response = await _dataService.IsMultiBinEnabled4Whse(companyCode, warehouseCode).ConfigureAwait(false);
            if (!response) return true;
            // An empty item code is reported as disabled.
            if (itemCode.IsNullOrEmpty()) return true;

            try
            {
                var productLine = await _dataService.ExecuteStringAsync(@"select ProductLine from Item where CompanyCode = ? and ItemCode = ?", companyCode, itemCode).ConfigureAwait(false);
                if (!productLine.IsNullOrEmpty()) return await IsMultiBinDisabledForProductLine(companyCode, productLine, warehouseCode).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }

            // Reached only when the warehouse allows multi-bin and no product line was found or
            // the lookup threw, so this returns false.
            return !response;
        }

        /// <summary>
        /// Same chain as IsMultiBinDisabledForItem but with the opposite meaning. Here an empty
        /// item code, or an item with no product line, counts as enabled.
        /// </summary>
        public async Task<bool> IsMultiEnabled4Item(string companyCode, string itemCode, string warehouseCode)
        {
            var response = true;
            if (!warehouseCode.IsNullOrEmpty()) response = await _dataService.IsMultiBinEnabled4Whse(companyCode, warehouseCode).ConfigureAwait(false);
            if (!response) return response;
            if (itemCode.IsNullOrEmpty()) return true;

            try
            {
                var productLine = await _dataService.ExecuteStringAsync(@"select ProductLine from Item where CompanyCode = ? and ItemCode = ?", companyCode, itemCode).ConfigureAwait(false);
                if (!productLine.IsNullOrEmpty()) return await IsMultiBinEnabled4ProductLine(companyCode, productLine, warehouseCode).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }

            return response;
        }

        public async Task<string> GetItem4DeviceID(string companyCode, string gs1Code)
        {
            string itemCode = string.Empty;
            try
            {
                // Lookup by device ID needs both the WH_FDA mod key and an existing UDF_DEVICE_ID
                // column on Item. Otherwise, or on any error, an empty string is returned.
                bool bUseDeviceID = _deviceService.HasModKey("WH_FDA");
                if (bUseDeviceID) bUseDeviceID = await _dataService.UDFFieldExists("UDF_DEVICE_ID", "Item");
                if (bUseDeviceID && !gs1Code.IsNullOrEmpty())
                {
                    // string.Format with no arguments returns the text unchanged.
                    var itemCodeSQL = string.Format("SELECT ItemCode FROM Item WHERE CompanyCode = ? AND UDF_DEVICE_ID = ?");
                    itemCode = await _dataService.ExecuteStringAsync(itemCodeSQL, companyCode, gs1Code).ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
            }
            return itemCode;
        }

        public async Task<ResponseSet> TubeTainerValidateBarcode4Duplicates(string companyCode, string itemCode, string lotNo, int tranCode,
            string warehouseCode, decimal qty)
        {
            var response = new ResponseSet();
            try
            {
                // Uses Processing >= 0, unlike the > 0 used elsewhere, so rows with Processing
                // equal to 0 also count as duplicates. The arguments list itemCode before
                // companyCode to match the placeholder order.
                var count = await _dataService.ExecuteIntAsync(@"select count(*) from PopulateMaster where Processing >= 0 and ItemCode = ? and CompanyCode = ? and LotSN = ? and BCTransactionCode = ? and Qty = ? and WarehouseCode = ?",
                    itemCode, companyCode, lotNo, tranCode, qty, warehouseCode);
                // True means no identical line exists yet. On an exception BooleanValue keeps its
                // default and the message is returned instead.
                response.BooleanValue = count == 0;
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }

            return response;
        }
    }
}
