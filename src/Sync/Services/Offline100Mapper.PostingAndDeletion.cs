/*
 * Turns posted payloads into PopulateMaster rows and deletes them again. Each Post method runs the
 * incoming content through Json.NET into a PopulateMaster, stamps a fixed item type, method name,
 * BC transaction code, current timestamps and a Processing flag, and fills Valuation from
 * GetItemValuation only when it is missing. It then saves through _dataService.SaveItem and
 * reports the outcome in a ResponseSet; some Post methods also return the quantity from
 * GetQtyCollected4Item. The lookup and delete methods build positional-parameter SQL against the
 * same PopulateMaster table, picking extra filters from the tranCode parameter, so the order of
 * the arguments must match the question marks in the SQL. Rows saved with Processing 2 never
 * appear in DeleteItemLookupFull.
 */
namespace Evtetro.WMS.Sync.Services
{
    using Evtetro.WMS.Desktop.DataAccess;
    using Evtetro.WMS.Native;
    using Evtetro.WMS.Sync.Helpers;
    using Evtetro.WMS.Sync.Model;
    using Evtetro.WMS.Sync.Services;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading.Tasks;
    using Newtonsoft.Json;

    /// <summary>
    /// Defines the <see cref="Offline100Mapper" />.
    /// </summary>
    public partial class Offline100Mapper : IOffline100Mapper
    {
        /// <summary>
        /// The PostPopulatePOTransaction.
        /// </summary>
        /// <param name="param">The param<see cref="NameValueCollection"/>.</param>
        /// <param name="content">The content<see cref="object"/>.</param>
        /// <returns>The <see cref="Task{ResponseSet}"/>.</returns>
        public async Task<ResponseSet> PostPopulatePOTransaction(NameValueCollection param, object content)
        {
            // The query-string companyCode is only a fallback here; a CompanyCode already in the
            // payload wins.
            var companyCode = param["companyCode"];
            // Serializing and then deserializing turns whatever object the caller passed into a
            // PopulateMaster by JSON property name. A null content gives a null populateLine, so
            // the next line throws before the try block and the exception reaches the caller.
            var populateData = JsonConvert.SerializeObject(content);
            var populateLine = JsonConvert.DeserializeObject<PopulateMaster>(populateData);
            populateLine.CompanyCode = populateLine.CompanyCode ?? companyCode;
            // These stamped values overwrite anything the payload carried for item type, method
            // name and transaction code; MethodName is passed on to GetQtyCollected4Item below.
            populateLine.PopulateItemType = "PopulatePOItem";
            populateLine.MethodName = "PostPopulatePOTransaction";
            // 31 is also the tranCode that the lookup and delete methods in this class handle by
            // PurchaseOrderNo, so rows saved here can be listed and removed by purchase order
            // number.
            populateLine.BCTransactionCode = 31;
            // TransactionDate and Date both take the local clock at save time;
            // DeleteItemLookupFull returns the Date column under the TransactionDate name.
            populateLine.TransactionDate = DateTime.Now;
            populateLine.Date = DateTime.Now;
            // The batch-level comment replaces any per-line Comment the payload had.
            populateLine.Comment = populateLine.BatchComment;
            // Processing 1 keeps the row visible to DeleteItemLookupFull, which skips rows with
            // Processing 2.
            populateLine.Processing = 1;
            // GetItemValuation is awaited only when the payload has no Valuation. It runs outside
            // the try, so its exceptions are not turned into ErrorDescription.
            populateLine.Valuation = populateLine.Valuation ?? await GetItemValuation(populateLine.CompanyCode, populateLine.ItemCode);
            var response = new ResponseSet();
            try
            {
                // SaveItem returns an affected-row count; BooleanValue is true only when at least
                // one row was written.
                var rows = await _dataService.SaveItem(populateLine).ConfigureAwait(false);
                response.BooleanValue = (rows > 0);
                // The quantity lookup is keyed by purchase order number, item and company and runs
                // only after the save has returned; if SaveItem throws, it is skipped and
                // DecimalValue keeps its default.
                response.DecimalValue = await GetQtyCollected4Item(populateLine.PurchaseOrderNo, populateLine.ItemCode, populateLine.CompanyCode, populateLine.MethodName, ExtensionMethods.TransactionCode.PurchaseOrder).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // If the save succeeded but the quantity lookup threw, BooleanValue is already
                // true while ErrorDescription is also set.
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// The PostObteTorPopulatePOTransaction.
        /// </summary>
        /// <param name="param">The param<see cref="NameValueCollection"/>.</param>
        /// <param name="content">The content<see cref="object"/>.</param>
        /// <returns>The <see cref="Task{ResponseSet}"/>.</returns>
        public async Task<ResponseSet> PostObteTorPopulatePOTransaction(NameValueCollection param, object content)
        {
            var companyCode = param["companyCode"];
            var populateData = JsonConvert.SerializeObject(content);
            var populateLine = JsonConvert.DeserializeObject<PopulateMaster>(populateData);
            populateLine.CompanyCode = populateLine.CompanyCode ?? companyCode;
            populateLine.PopulateItemType = "PopulatePOItem";
            // Same flow as PostPopulatePOTransaction, except that the payload's own Comment is
            // kept rather than replaced by BatchComment, and this MethodName is what
            // GetQtyCollected4Item receives.
            populateLine.MethodName = "PostObteTorPopulatePOTransaction";
            populateLine.BCTransactionCode = 31;
            populateLine.TransactionDate = DateTime.Now;
            populateLine.Date = DateTime.Now;
            populateLine.Processing = 1;
            populateLine.Valuation = populateLine.Valuation ?? await GetItemValuation(populateLine.CompanyCode, populateLine.ItemCode);
            var response = new ResponseSet();
            try
            {
                var rows = await _dataService.SaveItem(populateLine).ConfigureAwait(false);
                response.BooleanValue = (rows > 0);
                response.DecimalValue = await GetQtyCollected4Item(populateLine.PurchaseOrderNo, populateLine.ItemCode, populateLine.CompanyCode, populateLine.MethodName, ExtensionMethods.TransactionCode.PurchaseOrder).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// The PostPopulateTrxTransaction.
        /// </summary>
        /// <param name="param">The param<see cref="NameValueCollection"/>.</param>
        /// <param name="content">The content<see cref="object"/>.</param>
        /// <returns>The <see cref="Task{ResponseSet}"/>.</returns>
        public async Task<ResponseSet> PostPopulateTrxTransaction(NameValueCollection param, object content)
        {
            var companyCode = param["companyCode"];
            var populateData = JsonConvert.SerializeObject(content);
            var populateLine = JsonConvert.DeserializeObject<PopulateMaster>(populateData);
            populateLine.CompanyCode = populateLine.CompanyCode ?? companyCode;
            populateLine.PopulateItemType = "PopulateTrxItem";
            populateLine.MethodName = "PostPopulateTrxTransaction";
            // Code 11 matches the inventory transfer cases in DeleteItemLookupFull and
            // DeleteItemRecord, which filter on ToWarehouseCode.
            populateLine.BCTransactionCode = 11;
            populateLine.TransactionDate = DateTime.Now;
            populateLine.Date = DateTime.Now;
            populateLine.Comment = populateLine.BatchComment;
            populateLine.Processing = 1;
            populateLine.Valuation = populateLine.Valuation ?? await GetItemValuation(populateLine.CompanyCode, populateLine.ItemCode);
            var response = new ResponseSet();
            try
            {
                var rows = await _dataService.SaveItem(populateLine).ConfigureAwait(false);
                response.BooleanValue = (rows > 0);
                // Int32Value carries the raw row count, so callers can tell one saved row from
                // several.
                response.Int32Value = rows;
                // LastRowId is read straight after the save, before any other awaited call on the
                // data service; this is the only Post method that returns an ID.
                response.ID = _dataService.LastRowId;
                // Unlike the purchase order methods, the quantity is keyed by ToWarehouseCode
                // instead of an order number, under the InventoryTransfers code.
                response.DecimalValue = await GetQtyCollected4Item(populateLine.ToWarehouseCode, populateLine.ItemCode, populateLine.CompanyCode, populateLine.MethodName, ExtensionMethods.TransactionCode.InventoryTransfers).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// The PostPopulatePltTransferTransaction.
        /// </summary>
        /// <param name="param">The param<see cref="NameValueCollection"/>.</param>
        /// <param name="content">The content<see cref="object"/>.</param>
        /// <returns>The <see cref="Task{ResponseSet}"/>.</returns>
        public async Task<ResponseSet> PostPopulatePltTransferTransaction(NameValueCollection param, object content)
        {
            var companyCode = param["companyCode"];
            var populateData = JsonConvert.SerializeObject(content);
            var populateLine = JsonConvert.DeserializeObject<PopulateMaster>(populateData);
            populateLine.CompanyCode = populateLine.CompanyCode ?? companyCode;
            // Shares the PopulateTrxItem item type with PostPopulateTrxTransaction but saves code
            // 63 and does not copy BatchComment.
            populateLine.PopulateItemType = "PopulateTrxItem";
            populateLine.MethodName = "PostPopulatePltTransferTransaction";
            populateLine.BCTransactionCode = 63;
            populateLine.TransactionDate = DateTime.Now;
            populateLine.Date = DateTime.Now;
            // Processing 2 hides this row from DeleteItemLookupFull. DeleteItem still matches it,
            // because that method only requires Processing >= 0.
            populateLine.Processing = 2;
            populateLine.Valuation = populateLine.Valuation ?? await GetItemValuation(populateLine.CompanyCode, populateLine.ItemCode);
            var response = new ResponseSet();
            try
            {
                var rows = await _dataService.SaveItem(populateLine).ConfigureAwait(false);
                response.BooleanValue = (rows > 0);
                response.Int32Value = rows;
                // The quantity uses the same key as PostPopulateTrxTransaction: ToWarehouseCode
                // with the InventoryTransfers code.
                response.DecimalValue = await GetQtyCollected4Item(populateLine.ToWarehouseCode, populateLine.ItemCode, populateLine.CompanyCode, populateLine.MethodName, ExtensionMethods.TransactionCode.InventoryTransfers).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// The PostPopulateAdjTransaction.
        /// </summary>
        /// <param name="param">The param<see cref="NameValueCollection"/>.</param>
        /// <param name="content">The content<see cref="object"/>.</param>
        /// <returns>The <see cref="Task{ResponseSet}"/>.</returns>
        public async Task<ResponseSet> PostPopulateAdjTransaction(NameValueCollection param, object content)
        {
            var companyCode = param["companyCode"];
            var populateData = JsonConvert.SerializeObject(content);
            var populateLine = JsonConvert.DeserializeObject<PopulateMaster>(populateData);
            populateLine.CompanyCode = populateLine.CompanyCode ?? companyCode;
            populateLine.PopulateItemType = "PopulateItem";
            populateLine.MethodName = "PostPopulateAdjTransaction";
            // 19 is saved with the row, while the quantity lookup below passes the
            // InventoryAdjustments code.
            populateLine.BCTransactionCode = 19;
            populateLine.TransactionDate = DateTime.Now;
            populateLine.Date = DateTime.Now;
            populateLine.Comment = populateLine.BatchComment;
            populateLine.Processing = 1;
            populateLine.Valuation = populateLine.Valuation ?? await GetItemValuation(populateLine.CompanyCode, populateLine.ItemCode);
            var response = new ResponseSet();
            try
            {
                var rows = await _dataService.SaveItem(populateLine).ConfigureAwait(false);
                response.BooleanValue = (rows > 0);
                response.Int32Value = rows;
                // As with transfers, the quantity is keyed by ToWarehouseCode rather than an order
                // number.
                response.DecimalValue = await GetQtyCollected4Item(populateLine.ToWarehouseCode, populateLine.ItemCode, populateLine.CompanyCode, populateLine.MethodName, ExtensionMethods.TransactionCode.InventoryAdjustments).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// The PostPopulateUtilTransaction.
        /// </summary>
        /// <param name="param">The param<see cref="NameValueCollection"/>.</param>
        /// <param name="content">The content<see cref="object"/>.</param>
        /// <returns>The <see cref="Task{ResponseSet}"/>.</returns>
        public async Task<ResponseSet> PostPopulateUtilTransaction(NameValueCollection param, object content)
        {
            var companyCode = param["companyCode"];
            var populateData = JsonConvert.SerializeObject(content);
            var populateLine = JsonConvert.DeserializeObject<PopulateMaster>(populateData);
            populateLine.CompanyCode = populateLine.CompanyCode ?? companyCode;
            populateLine.PopulateItemType = "PopulateUtilItem";
            populateLine.MethodName = "PostPopulateUtilTransaction";
            populateLine.BCTransactionCode = 16;
            populateLine.TransactionDate = DateTime.Now;
            populateLine.Date = DateTime.Now;
            // Processing 2, as in PostPopulatePltTransferTransaction, so this row does not show up
            // in DeleteItemLookupFull.
            populateLine.Processing = 2;
            populateLine.Valuation = populateLine.Valuation ?? await GetItemValuation(populateLine.CompanyCode, populateLine.ItemCode);
            var response = new ResponseSet();
            try
            {
                var rows = await _dataService.SaveItem(populateLine).ConfigureAwait(false);
                // No quantity lookup follows; the response holds only the success flag and the row
                // count.
                response.BooleanValue = (rows > 0);
                response.Int32Value = rows;
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// The PostPopulateIssueTransaction.
        /// </summary>
        /// <param name="param">The param<see cref="NameValueCollection"/>.</param>
        /// <param name="content">The content<see cref="object"/>.</param>
        /// <returns>The <see cref="Task{ResponseSet}"/>.</returns>
        public async Task<ResponseSet> PostPopulateIssueTransaction(NameValueCollection param, object content)
        {
            var companyCode = param["companyCode"];
            var populateData = JsonConvert.SerializeObject(content);
            var populateLine = JsonConvert.DeserializeObject<PopulateMaster>(populateData);
            populateLine.CompanyCode = populateLine.CompanyCode ?? companyCode;
            populateLine.PopulateItemType = "PopulateIssueItem";
            populateLine.MethodName = "PostPopulateIssueTransaction";
            // 12 is stored on the row, and the InventoryIssues code is passed to the quantity
            // lookup below.
            populateLine.BCTransactionCode = 12;
            populateLine.TransactionDate = DateTime.Now;
            populateLine.Date = DateTime.Now;
            populateLine.Comment = populateLine.BatchComment;
            populateLine.Processing = 1;
            populateLine.Valuation = populateLine.Valuation ?? await GetItemValuation(populateLine.CompanyCode, populateLine.ItemCode);
            var response = new ResponseSet();
            try
            {
                var rows = await _dataService.SaveItem(populateLine).ConfigureAwait(false);
                response.BooleanValue = (rows > 0);
                response.Int32Value = rows;
                // The issued quantity is keyed by ToWarehouseCode, item and company.
                response.DecimalValue = await GetQtyCollected4Item(populateLine.ToWarehouseCode, populateLine.ItemCode, populateLine.CompanyCode, populateLine.MethodName, ExtensionMethods.TransactionCode.InventoryIssues).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// The PostPopulateSOETransaction.
        /// </summary>
        /// <param name="param">The param<see cref="NameValueCollection"/>.</param>
        /// <param name="content">The content<see cref="object"/>.</param>
        /// <returns>The <see cref="Task{ResponseSet}"/>.</returns>
        public async Task<ResponseSet> PostPopulateSOETransaction(NameValueCollection param, object content)
        {
            var companyCode = param["companyCode"];
            var populateData = JsonConvert.SerializeObject(content);
            var populateLine = JsonConvert.DeserializeObject<PopulateMaster>(populateData);
            populateLine.CompanyCode = populateLine.CompanyCode ?? companyCode;
            // Saved as a shipping item with code 53. The payload's Comment is left as is, and the
            // response carries only BooleanValue, with no row count or quantity.
            populateLine.PopulateItemType = "PopulateShippingItem";
            populateLine.MethodName = "PostPopulateSOETransaction";
            populateLine.BCTransactionCode = 53;
            populateLine.TransactionDate = DateTime.Now;
            populateLine.Date = DateTime.Now;
            populateLine.Processing = 1;
            populateLine.Valuation = populateLine.Valuation ?? await GetItemValuation(populateLine.CompanyCode, populateLine.ItemCode);
            var response = new ResponseSet();
            try
            {
                var rows = await _dataService.SaveItem(populateLine).ConfigureAwait(false);
                response.BooleanValue = (rows > 0);
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// The PostPopulateCountCardTransaction.
        /// </summary>
        /// <param name="param">The param<see cref="NameValueCollection"/>.</param>
        /// <param name="content">The content<see cref="object"/>.</param>
        /// <returns>The <see cref="Task{ResponseSet}"/>.</returns>
        public async Task<ResponseSet> PostPopulateCountCardTransaction(NameValueCollection param, object content)
        {
            var companyCode = param["companyCode"];
            var populateData = JsonConvert.SerializeObject(content);
            var populateLine = JsonConvert.DeserializeObject<PopulateMaster>(populateData);
            populateLine.PopulateItemType = "PopulateItem";
            populateLine.MethodName = "PostPopulateCountCardTransaction";
            // Unlike most Post methods, the query-string companyCode always replaces the payload's
            // CompanyCode, even when the query value is null.
            populateLine.CompanyCode = companyCode;
            populateLine.BCTransactionCode = 18;
            populateLine.TransactionDate = DateTime.Now;
            populateLine.Date = DateTime.Now;
            populateLine.Processing = 1;
            populateLine.Valuation = populateLine.Valuation ?? await GetItemValuation(populateLine.CompanyCode, populateLine.ItemCode);
            var response = new ResponseSet();
            try
            {
                var rows = await _dataService.SaveItem(populateLine).ConfigureAwait(false);
                response.BooleanValue = (rows > 0);
                // The quantity is keyed by OrderNo under the CountCard code; case 18 in
                // DeleteItemLookupFull narrows the same rows by OrderNo when one is given.
                response.DecimalValue = await GetQtyCollected4Item(populateLine.OrderNo, populateLine.ItemCode, populateLine.CompanyCode, populateLine.MethodName, ExtensionMethods.TransactionCode.CountCard).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Saves a shipping-item row for a locking header only when the guard below passes; every
        /// other call reports success without writing anything.
        /// </summary>
        public async Task<ResponseSet> PostPopulateCreateLockingHeader(NameValueCollection param, object content)
        {
            var companyCode = param["companyCode"];
            // tranCode becomes the row's BCTransactionCode, so given the guard it is 26 on every
            // row this method saves.
            var tranCode = param["tranCode"].ToInt();

            //Only explicit modkey will  allow auto post CreateLocking
            if (!(tranCode == 26 && _deviceService.HasModKey("WH_DIRECTEDPICKING_AUTO_POST")))
            {
                // The early return sets BooleanValue true with no save, so callers see success
                // whether or not a row was written.
                return new ResponseSet
                {
                    BooleanValue = true
                };
            }


            var populateData = JsonConvert.SerializeObject(content);
            var populateLine = JsonConvert.DeserializeObject<PopulateMaster>(populateData);
            populateLine.PopulateItemType = "PopulateShippingItem";
            populateLine.MethodName = "PostPopulateCreateLockingHeader";
            // As in PostPopulateCountCardTransaction, the query-string company code overrides the
            // payload.
            populateLine.CompanyCode = companyCode;
            populateLine.BCTransactionCode = tranCode;
            populateLine.TransactionDate = DateTime.Now;
            populateLine.Date = DateTime.Now;
            // Processing 2 keeps the header out of DeleteItemLookupFull.
            populateLine.Processing = 2;
            populateLine.Valuation = populateLine.Valuation ?? await GetItemValuation(populateLine.CompanyCode, populateLine.ItemCode);
            var response = new ResponseSet();

            try
            {
                var rows = await _dataService.SaveItem(populateLine).ConfigureAwait(false);
                response.BooleanValue = (rows > 0);
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }
        
        /// <summary>
        /// The DeleteItemLookupFull.
        /// </summary>          
        public async Task<List<DelItemLookupFull>> DeleteItemLookupFull(NameValueCollection param)
        {
            // Lists one user's PopulateMaster rows for a company and transaction code as
            // DelItemLookupFull items; tranCode decides which order, warehouse and pallet filters
            // are added.
            var companyCode = param["companyCode"];
            var warehouseCode = param["warehouseCode"];
            var userId = param["userId"];
            var tranCode = param["tranCode"].ToInt();
            var orderNo = param["orderNo"];
            // Only the text true, in any letter case, turns on countPalletItems; any other value
            // leaves it false.
            var countPalletItems = param["requireCountPalletItems"].NullToEmptyString().ToLower() == "true";

            // Defaults: no order filter, warehouse matched exactly against the warehouseCode
            // parameter, and no pallet filter.
            var orderNoFilter = string.Empty;
            var warehouseFilter = " = ? ";
            var countPalletFilter = string.Empty;


            switch (tranCode)
            {
                // For 21, 22 and 25 the warehouse condition becomes LIKE '%', which takes no
                // argument, and rows are narrowed by OrderNo instead. Rows whose WarehouseCode is
                // NULL still do not match LIKE '%'.
                case 21:
                case 22:
                    warehouseFilter = " LIKE '%' ";
                    orderNoFilter = " and OrderNo = ? ";
                    break;
                case 25:
                    warehouseFilter = " LIKE '%' ";
                    orderNoFilter = " and OrderNo = ? ";
                    break;
                case 31:
                    warehouseFilter = " LIKE '%' ";
                    orderNoFilter = " and PurchaseOrderNo = ? ";
                    break;
                case 11: //inventory transfer
                    if (!string.IsNullOrEmpty(orderNo))
                    {
                        // For transfers the orderNo parameter is compared with ToWarehouseCode,
                        // and only when it is non-empty; the exact warehouse match stays in place.
                        orderNoFilter = "and ToWarehouseCode = ? ";
                    }
                    break;
                case 62:
                    // Case 62 keeps the exact warehouse match and binds orderNo as the PalletID.
                    orderNoFilter = " and PalletID = ? ";
                    break;
                case 61: // material authorization 
                    warehouseFilter = " LIKE '%' ";
                    orderNoFilter = " and RMANo = ? ";
                    break;
                case 15:
                    // Case 15 hides rows that have a pallet unless requireCountPalletItems is
                    // true; this filter has no placeholder, so it adds no argument.
                    if (countPalletItems == false)
                    {
                        countPalletFilter = " and (PalletID = '' or PalletID is null)";
                    }
                    break;
                case 18:
                    if (!orderNo.IsNullOrEmpty())
                    {
                        // Case 18 reuses countPalletFilter to narrow by OrderNo, and the
                        // countPalletFilter check below binds orderNo for it.
                        countPalletFilter = " AND OrderNo = ?";
                    }
                    break;
                               
            }

            // Arguments must follow the question marks in the final SQL: the three fixed ones,
            // then the placeholders at {0}, {1}, {2} and {3}. Example for tranCode 31 and order
            // P1: companyCode, 31, userId, P1, P1, because LIKE '%' takes no value.
            var queryArgs = new List<object> { companyCode, tranCode, userId };
            if (!string.IsNullOrEmpty(orderNoFilter))
            {
                queryArgs.Add(orderNo ?? string.Empty);
            }
            // Only the default exact-match filter has a placeholder, so warehouseCode is bound
            // only when the switch left it unchanged.
            if (warehouseFilter.Contains("?"))
            {
                queryArgs.Add(warehouseCode ?? string.Empty);
            }
            if (!string.IsNullOrEmpty(orderNoFilter))
            {
                // orderNoFilter is inserted at both {0} and {2}, so orderNo is bound a second time
                // after the warehouse argument.
                queryArgs.Add(orderNo ?? string.Empty);
            }
            if (countPalletFilter.Contains("?"))
            {
                // Only the case 18 filter has a placeholder here; orderNo is bound as is, without
                // the empty-string fallback used above.
                queryArgs.Add(orderNo);
            }

            // The aliases map PopulateMaster columns onto DelItemLookupFull names. OrderNo is
            // returned twice, as SalesOrderNo and PutAwayListNo, and ID is cast to text. The
            // Processing conditions drop negative values and 2, so rows saved with Processing 2 by
            // the pallet transfer, utility and locking header methods are never listed.
            var whereClause = string.Format("select cast(ID as text) as ID, BinLocation, AltBinLocation as AlternateBinLocation,CompanyCode,ItemCode, ItemCodeDesc as ItemDescription, " +
                     " Lotsn as LotSerialNo, Date as TransactionDate, MasUserID as UserID, " +
                     " WarehouseCode, Valuation, ToWarehouseCode, UOM as TransactionUnitOfMeasure, Qty as TransactionQuantity, PurchaseOrderNo, OrderNo as SalesOrderNo, " +
                     "InvoiceNo as SOInvoiceNo," +
                     "BatchNo, JobNo, CostCode, GLAcc, RMANo, PackageNo, OrderNo as PutAwayListNo, PalletID, PalletType " +
                     "from PopulateMaster where Processing >= 0 and CompanyCode = ? and BCTransactionCode = ? and MasUserID = ? and Processing <> 2 " +
                     "{0} and WarehouseCode {1} {2} {3}",
                     orderNoFilter, warehouseFilter, orderNoFilter, countPalletFilter);


            // QueryString receives the statement and its arguments in the placeholder order built
            // above.
            var result = await _dataService.QueryString<DelItemLookupFull>(whereClause, queryArgs.ToArray()).ConfigureAwait(false);
            // ToList forces the Select to run, so each item's Valuation is passed through
            // NullToEmptyString and its DetailKey is set to its ID. The list ToList builds is
            // discarded and result is returned.
            result.Select(l =>
            {
                l.Valuation = l.Valuation.NullToEmptyString();
                l.DetailKey = l.ID;
                return l;
            }).ToList();
            return result;
        }

        /// <summary>
        /// The DeleteItemEach.
        /// </summary>          
        public async Task<ResponseSet> DeleteItemEach(NameValueCollection param)
        {
            // detailKey is matched against the ID column, the same value DeleteItemLookupFull
            // returns as DetailKey.
            var detailKey = param["detailKey"].NullToZeroInt();
            var response = new ResponseSet();
            try
            {
                // Only the ID is checked: company, user and Processing play no part in this
                // delete.
                var rows = await _dataService.ExecuteQuery("delete from PopulateMaster where ID = ? ", detailKey).ConfigureAwait(false);
                response.Int32Value = rows;
                // Zero rows, for example for an ID that is already gone, gives BooleanValue false
                // with no ErrorDescription.
                response.BooleanValue = (rows > 0);
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Deletes every row for one company, warehouse, item and transaction code, optionally
        /// narrowed by order number and by lot or serial number.
        /// </summary>
        public async Task<ResponseSet> DeleteItem(NameValueCollection param)
        {
            var response = new ResponseSet();
            var warehouseCode = param["warehouseCode"];
            var userId = param["userId"];
            var itemCode = param["itemCode"];
            var tranCode = param["tranCode"].NullToZeroInt();
            var orderNo = param["orderNo"];
            var lotsn = param["lotSN"];
            var companyCode = param["companyCode"];

            // Arguments follow the placeholders in order: the four fixed ones, then orderNo if
            // present, then lotSN if present.
            var queryArgs = new List<object> { companyCode, warehouseCode, itemCode, tranCode };

            var OrderNoFilter = string.Empty;
            if (!orderNo.IsNullOrEmpty())
            {
                // Code 31 matches on PurchaseOrderNo and every other code on OrderNo; with no
                // orderNo, rows of every order for that item are deleted.
                if (tranCode == 31)
                {
                    OrderNoFilter = "and PurchaseOrderNo = ?";
                }
                else
                {
                    OrderNoFilter = " and OrderNo = ?";
                }
                queryArgs.Add(orderNo);
            }
            var LotsnFilter = string.Empty;
            if (!lotsn.IsNullOrEmpty())
            {
                LotsnFilter = " and LotSN = ? ";
                queryArgs.Add(lotsn);
            }

            // Unlike DeleteItemLookupFull, there is no user or Processing <> 2 condition here, so
            // rows of any user with any Processing value from 0 upward are removed.
            var whereClause = string.Format("delete from PopulateMaster where Processing >= 0 and CompanyCode = ? and WarehouseCode = ? and ItemCode = ? " +
                    "and BCTransactionCode = ? {0} {1}", OrderNoFilter, LotsnFilter);

            try
            {
                var rows = await _dataService.ExecuteQuery(whereClause, queryArgs.ToArray());
                response.Int32Value = rows;
                // BooleanValue is true whenever the statement ran, even if it deleted nothing;
                // Int32Value tells how many rows went.
                response.BooleanValue = true;
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        public async Task<ResponseSet> DeleteReviewItem(NameValueCollection param)
        {
            var response = new ResponseSet();

            return response;
        }

        public async Task<ResponseSet> DeletePutAwayReviewItem(NameValueCollection param)
        {
            var response = new ResponseSet();

            return response;
        }

        public async Task<ResponseSet> DeleteReviewComponent(NameValueCollection param)
        {
            return new ResponseSet();
        }

        public async Task<ResponseSet> DeleteDisAsmPallet(NameValueCollection param)
        {
            return new ResponseSet();
        }


        /// <summary>
        /// The DeleteOrderRecord.
        /// </summary>        
        public async Task<ResponseSet> DeleteOrderRecord(NameValueCollection param)
        {
            // Clears one user's rows for a transaction code, either across a whole order for the
            // order-based codes or within one warehouse for any other code.
            var companyCode = param["companyCode"];
            var userId = param["userId"];
            var warehouseCode = param["warehouseCode"];
            var orderNo = param["orderNo"];
            var tranCode = param["tranCode"].NullToZeroInt();

            var OrderNoFilter = string.Empty;

            var response = new ResponseSet();
            try
            {
                var warehouseFilter = " AND WarehouseCode = ? ";


                // The order-based codes drop the warehouse condition entirely, so rows for the
                // same order in every warehouse are deleted.
                switch (tranCode)
                {
                    case 31: //PO - ignore warehouse, use PO number to delete related data
                        warehouseFilter = string.Empty;
                        OrderNoFilter = " AND PurchaseOrderNo = ? ";
                        break;
                    case 21: //SO
                    case 22: //SO scan and pack
                    case 25:
                        warehouseFilter = string.Empty;
                        OrderNoFilter = " AND OrderNo = ? ";
                        break;
                    case 61:
                        warehouseFilter = string.Empty;
                        OrderNoFilter = " AND RMANo = ? ";
                        break;
                }
                // Example: tranCode 21 with order S1 gives companyCode, userId, 21, S1; an
                // unlisted code such as 15 gives companyCode, userId, 15, warehouseCode.
                var queryArgs = new List<object> { companyCode, userId, tranCode };
                if (!string.IsNullOrEmpty(OrderNoFilter))
                {
                    queryArgs.Add(orderNo ?? string.Empty);
                }
                if (!string.IsNullOrEmpty(warehouseFilter))
                {
                    queryArgs.Add(warehouseCode ?? string.Empty);
                }
                // No Processing condition is applied, so rows are deleted whatever their
                // Processing value.
                string whereClause = string.Format("delete from PopulateMaster where CompanyCode = ? and MasUserId = ? and BCTransactionCode = ? {0} {1}",
                        OrderNoFilter, warehouseFilter);
                var rows = await _dataService.ExecuteQuery(whereClause, queryArgs.ToArray()).ConfigureAwait(false);
                response.BooleanValue = true;
                response.Int32Value = rows;
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
                // BooleanValue is set to false explicitly here, which the Post methods do not do.
                response.BooleanValue = false;
            }
            return response;
        }

        /// <summary>
        /// Removes one user's rows for a transaction code, warehouse and pallet; all five
        /// conditions apply on every call.
        /// </summary>
        public async Task<ResponseSet> DeletePalletRecord(NameValueCollection param)
        {

            var companyCode = param["companyCode"];
            var userId = param["userId"];
            var warehouseCode = param["warehouseCode"];
            var palletID = param["palletID"];
            var tranCode = param["tranCode"].NullToZeroInt();


            var response = new ResponseSet();
            try
            {
                // string.Format with no arguments returns this text unchanged; the values below
                // follow the question marks in order.
                string whereClause = string.Format("delete from PopulateMaster where CompanyCode = ? and MasUserId = ? and BCTransactionCode = ? and WarehouseCode = ? and PalletID = ?");
                var rows = await _dataService.ExecuteQuery(whereClause, companyCode, userId, tranCode, warehouseCode, palletID).ConfigureAwait(false);
                response.BooleanValue = true;
                response.Int32Value = rows;
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
                response.BooleanValue = false;
            }
            return response;
        }

        /// <summary>
        /// Removes one user's rows for one item and transaction code, with order, bill or warehouse
        /// conditions chosen by tranCode.
        /// </summary>
        public async Task<ResponseSet> DeleteItemRecord(NameValueCollection param)
        {

            var companyCode = param["companyCode"];
            var userId = param["userId"];
            var warehouseCode = param["warehouseCode"];
            var orderNo = param["orderNo"];
            var itemCode = param["itemCode"];
            var tranCode = param["tranCode"].NullToZeroInt();
            var revision = param["revision"];

            var OrderNoFilter = string.Empty;

            var response = new ResponseSet();
            try
            {
                var warehouseFilter = " AND WarehouseCode = ? ";


                switch (tranCode)
                {
                    case 31: //PO - ignore warehouse, use PO number to delete related data
                        warehouseFilter = string.Empty;
                        OrderNoFilter = " AND PurchaseOrderNo = ? ";
                        break;
                    case 21: //SO
                    case 22: //SO scan and pack
                    case 25:
                        warehouseFilter = string.Empty;
                        OrderNoFilter = " AND OrderNo = ? ";
                        break;
                    case 41:
                        // Code 41 keeps the warehouse match and adds bill and revision conditions,
                        // binding orderNo as BillNo.
                        OrderNoFilter = " AND BillNo = ? AND Revision = ? ";
                        break;
                    case 61:
                        warehouseFilter = string.Empty;
                        OrderNoFilter = " AND RMANo = ? ";
                        break;
                    case 11:
                        // Code 11 replaces the WarehouseCode condition with ToWarehouseCode, still
                        // bound to the warehouseCode parameter.
                        warehouseFilter = " and ToWarehouseCode = ?";
                        break;
                }
                // Argument order is the four fixed values, then the {0} placeholders, then {1}.
                // Example: code 41 with bill B1, revision R2 and warehouse W1 gives companyCode,
                // userId, 41, itemCode, B1, R2, W1.
                var queryArgs = new List<object> { companyCode, userId, tranCode, itemCode };
                if (!string.IsNullOrEmpty(OrderNoFilter))
                {
                    queryArgs.Add(orderNo ?? string.Empty);
                    if (tranCode == 41)
                    {
                        // revision is bound only for code 41, whose filter is the only one with a
                        // second placeholder.
                        queryArgs.Add(revision ?? string.Empty);
                    }
                }
                if (!string.IsNullOrEmpty(warehouseFilter))
                {
                    queryArgs.Add(warehouseCode ?? string.Empty);
                }
                var whereClause = string.Format("delete from PopulateMaster where CompanyCode = ? and MasUserId = ? and BCTransactionCode = ? and ItemCode = ? {0} {1}",
                    OrderNoFilter, warehouseFilter);
                var rows = await _dataService.ExecuteQuery(whereClause, queryArgs.ToArray()).ConfigureAwait(false);
                response.Int32Value = rows;
                // As in DeleteItem, success is reported even when no rows matched.
                response.BooleanValue = true;
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
                response.BooleanValue = false;
            }
            return response;
        }
    }
}
