/*
 * Answers warehouse device requests about pallets, bins and items from the local database through
 * _dataService, and writes print jobs, new pallets and freeze-pallet transactions into it. Most
 * public methods take a NameValueCollection, read their arguments by key, run parameterized SQL
 * and return either a Lookup whose RecordList holds the query rows or a ResponseSet whose
 * BooleanValue reports success. Exceptions caught inside a method become ErrorDescription text
 * instead of propagating. Several NameValueCollection wrappers only unpack keys and delegate to a
 * typed overload of the same name. Pallets can nest through ToPalletIDLink, which
 * PrepareNestedPalletIDList follows recursively for InquiryPalletItemLookup, while
 * PalletLookupPaged and GetNestedPalletLookup attach totals and nesting flags to each pallet they
 * return.
 */
using Newtonsoft.Json;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Model.Enum;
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
        /// Queues a print job by inserting the URL, the serialized entity and its type as one
        /// PrintData row. There is no try/catch here, so a failing insert reaches the caller as an
        /// exception rather than as ErrorDescription.
        /// </summary>
        public async Task<ResponseSet> PrintLabel(string uri, string data, string type)
        {

            ResponseSet response = new ResponseSet();
            int result = await _dataService.ExecuteQuery("insert into PrintData (UrlData, EntityData, EntityType ) values (?, ? ,?)", uri, data, type).ConfigureAwait(false);
            // Success means the insert reported at least one affected row. A result of zero leaves
            // BooleanValue false with no error text.
            response.BooleanValue = result > 0;

            return response;
        }

        /// <summary>
        /// Returns every Pallet row with the given company and pallet type. An empty list is still
        /// assigned to RecordList, so callers tell "no match" from "error" by checking
        /// ErrorDescription.
        /// </summary>
        public async Task<Lookup<PalletInfoSet>> ValidatePalletType(NameValueCollection param)
        {
            string companyCode = param["companyCode"];
            string palletType = param["palletType"];

            Lookup<PalletInfoSet> response = new Lookup<PalletInfoSet>();

            try
            {
                List<PalletInfoSet> tmpList = await _dataService.QueryString<PalletInfoSet>("select * from Pallet where CompanyCode = ? and PalletType = ?",
                    companyCode, palletType).ConfigureAwait(false);

                response.RecordList = tmpList;
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Looks a pallet up by ID in the Pallet table and reports its type, warehouse and bin.
        /// </summary>
        public async Task<Lookup<PalletInfoSet>> ValidatePalletKind(NameValueCollection param)
        {
            string companyCode = param["companyCode"];
            string palletID = param["palletID"];
            int tranCode = param["tranCode"].NullToZeroInt();

            Lookup<PalletInfoSet> response = new Lookup<PalletInfoSet>();

            string sqlStr = string.Empty;

            try
            {
                List<PalletInfoSet> tmpList = await _dataService.QueryString<PalletInfoSet>(
                    @"select PalletID, PalletType, WarehouseCode, BinLocation
                                           from Pallet where CompanyCode = ? and PalletID = ?",
                    companyCode, palletID).ConfigureAwait(false);

                response.RecordList = tmpList;

                // Fallback applies only when Pallet has no row and the caller is doing a putaway.
                // It then searches PopulateMaster rows recorded with the Putaway transaction code,
                // so a pallet that exists only in those rows still validates during putaway. For
                // any other tranCode, an unknown pallet returns an empty list.
                if (!response.RecordList.Any() && tranCode == (int)TransactionCode.Putaway)
                {
                    tmpList = await _dataService.QueryString<PalletInfoSet>(
                     @"select PalletID, PalletType, WarehouseCode, BinLocation
                                           from PopulateMaster where CompanyCode = ? and PalletID = ? AND BCTransactionCode = ?",
                     companyCode, palletID, (int)TransactionCode.Putaway);

                    response.RecordList = tmpList;
                }

            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Lists the distinct pallet types known for a company.
        /// </summary>
        public async Task<Lookup<PalletInfoSet>> PalletTypeLookup(NameValueCollection param)
        {
            string companyCode = param["companyCode"];

            Lookup<PalletInfoSet> response = new Lookup<PalletInfoSet>();

            try
            {
                List<PalletInfoSet> tmpList = await _dataService.QueryString<PalletInfoSet>("select distinct PalletType from Pallet where CompanyCode =?",
                    companyCode).ConfigureAwait(false);

                // RecordList is replaced only when rows came back. With no rows, the caller sees
                // whatever RecordList a new Lookup starts with.
                if (tmpList.Any())
                {
                    response.RecordList = tmpList;
                }
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Unpacks the keyed arguments and delegates to the typed overload. If that overload
        /// throws, the message lands on the fresh response created here, with BooleanValue left at
        /// its default.
        /// </summary>
        public async Task<ResponseSet> CreateNewPallet(NameValueCollection param)
        {
            string companyCode = param["companyCode"];
            string warehouseCode = param["warehouseCode"];
            string binLocation = param["binLocation"];
            string palletId = param["palletId"];
            string palletType = param["palletType"];

            ResponseSet response = new ResponseSet();
            try
            {
                response = await CreateNewPallet(companyCode, warehouseCode, binLocation, palletId, palletType).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Ensures a pallet exists for the company, inserting it only when absent. An existing
        /// pallet counts as success and is not updated, even if the warehouse, bin or type passed
        /// in differ from the stored ones.
        /// </summary>
        public async Task<ResponseSet> CreateNewPallet(string companyCode, string warehouseCode, string binLocation
                                                      , string palletId, string palletType)
        {
            ResponseSet response = new ResponseSet();

            try
            {
                // A null or empty pallet ID is rejected before any database work, with a fixed
                // message.
                if (string.IsNullOrEmpty(palletId))
                {
                    response.BooleanValue = false;
                    response.ErrorDescription = "Missing pallet id";
                    return response;
                }

                // The existence check is scoped to company and pallet ID, matching the composite
                // ID built for the insert below.
                int tmp = await _dataService.ExecuteIntAsync(@"SELECT Count(*) FROM Pallet where CompanyCode = ? and PalletID = ?"
                                , companyCode, palletId).ConfigureAwait(false);
                if (tmp == 0)
                {
                    // The row ID joins pallet and company with "||". For example, palletId "P100"
                    // and companyCode "01" give ID "P100||01", so the same pallet ID can exist
                    // once per company.
                    tmp = await _dataService.ExecuteQuery(@"INSERT INTO Pallet (ID, CompanyCode, PalletID, PalletType, WarehouseCode, BinLocation) VALUES (?, ?, ?, ? ,?, ?)",
                        string.Format("{0}||{1}",palletId, companyCode), companyCode, palletId, palletType, warehouseCode, binLocation).ConfigureAwait(false);
                    // Zero inserted rows is reported as a failure naming the pallet. The same
                    // variable that held the count now holds the insert result.
                    if (tmp == 0)
                    {
                        response.BooleanValue = false;
                        response.ErrorDescription = "Could not create pallet: " + palletId;
                        return response;
                    }
                }
                // Reached both after a successful insert and when the pallet already existed.
                // ErrorDescription is cleared explicitly in both cases.
                response.BooleanValue = true;
                response.ErrorDescription = "";
                return response;
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Records a freeze-pallet transaction by converting the posted content into a
        /// PopulateMaster row and saving it.
        /// </summary>
        public async Task<ResponseSet> PostFreezePallet(NameValueCollection param, object content)
        {
            string companyCode = param["companyCode"];
            // Serializing and then deserializing with Json.NET converts whatever object arrived
            // into a PopulateMaster by matching property names. This runs outside the try block,
            // so a conversion failure propagates to the caller.
            PopulateMaster itemTransfers = JsonConvert.DeserializeObject<PopulateMaster>
            (JsonConvert.SerializeObject(content));

            // These stamps override any values sent by the device. The row is marked as a
            // pallet-item entry of the FreezePallet transaction, timestamped with local time, and
            // given the PostingToMiddleWare processing state.
            itemTransfers.PopulateItemType = "PopulatePalletItem";
            itemTransfers.MethodName = "PostFreezePallet";
            itemTransfers.BCTransactionCode = (int)TransactionCode.FreezePallet;
            itemTransfers.TransactionDate = DateTime.Now;
            itemTransfers.Date = DateTime.Now;
            itemTransfers.Processing = (int)ProcessStatusENUM.PostingToMiddleWare;


            ResponseSet response = new ResponseSet();

            try
            {
                int tmp = await _dataService.SaveItem(itemTransfers).ConfigureAwait(false);
                // Success means SaveItem returned a positive count.
                response.BooleanValue = tmp > 0;
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Reads paging arguments and delegates to the typed paged item lookup. currentPage falls
        /// back through NullToZeroInt, and pageSize is given -1 as the NullToZeroInt argument.
        /// </summary>
        public async Task<Lookup<ItemLookup>> GetItemLookupPagedAsync(NameValueCollection param)
        {
            Lookup<ItemLookup> result = new Lookup<ItemLookup>();
            string filter = param["filter"];
            string warehouseCode = param["warehouseCode"];
            string companyCode = param["companyCode"];
            int currentPage = param["currentPage"].NullToZeroInt();
            int pageSize = param["pageSize"].NullToZeroInt(-1);
            result = await GetItemLookupPagedAsync(companyCode, filter, warehouseCode, currentPage, pageSize).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Requests the unpaged item list for a warehouse by calling the paged overload with no
        /// filter, page 0 and page size -1. That is the same -1 the paged wrapper hands to
        /// NullToZeroInt for pageSize.
        /// </summary>
        public async Task<Lookup<ItemLookup>> GetItemLookupAsync(NameValueCollection param)
        {
            Lookup<ItemLookup> result = new Lookup<ItemLookup>();
            string warehouseCode = param["warehouseCode"];
            string companyCode = param["companyCode"];
            string filter = null;
            int currentPage = 0;
            var pagSize = -1;
            result = await GetItemLookupPagedAsync(companyCode, filter, warehouseCode, currentPage, pagSize).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Starts from an empty, non-null RecordList, but that instance is replaced by whatever the
        /// overload returns.
        /// </summary>
        public async Task<Lookup<ItemInfoSet>> ValidateItem(NameValueCollection param)
        {
            Lookup<ItemInfoSet> result = new Lookup<ItemInfoSet>
            {
                RecordList = new List<ItemInfoSet>()
            };

            string itemCode = param["itemCode"];
            string companyCode = param["companyCode"];
            string aliasItemCode = param["aliasItemCode"];
            string warehouseCode = param["warehouseCode"];
            string deviceId = param["deviceID"];
            int tranCode = param["tranCode"].NullToZeroInt();
            string salesOrderNo = string.Empty;
            string purchaseOrderNo = string.Empty;
            string invXferNo = string.Empty;
            // Delegates with the alias code, the transaction code and the device ID. It also
            // passes false as the sixth argument; the order-number locals above are not forwarded.
            result = await ValidateItem(companyCode, warehouseCode, itemCode, tranCode, aliasItemCode, false, deviceId).ConfigureAwait(false);
            return result;
        }

        public async Task<Lookup<ItemLookup>> GetItems4Alias(NameValueCollection param)
        {
            string companyCode = param["companyCode"];
            // The alias is read from the "aliasItemCode" key, and from "itemAlias" only when the
            // first key is missing, because NameValueCollection returns null for an absent key.
            string aliasItemCode = param["aliasItemCode"] ?? param["itemAlias"];
            string warehouseCode = param["salesOrderNo"];
            Lookup<ItemLookup> response = await GetItems4Alias(companyCode, aliasItemCode, warehouseCode).ConfigureAwait(false);
            return response;
        }

        /// <summary>
        /// Sums the quantity already collected for one item under one transaction type, counting
        /// only PopulateMaster rows with Processing = 1.
        /// </summary>
        public async Task<decimal> GetQtyCollected4Item(string orderNo, string itemCode, string companyCode, string methodName, TransactionCode trancode)
        {
            string orderColumn = string.Empty;
            // The parameter order must match the placeholders in the SQL below: transaction code,
            // company, item, then the optional order value, which the switch adds only when it
            // also adds its placeholder.
            List<object> sqlParams = new List<object> { (int)trancode, companyCode, itemCode };
            // The meaning of orderNo depends on the transaction. Shipping matches it against
            // OrderNo, PurchaseOrder against PurchaseOrderNo, and InventoryTransfers against
            // ToWarehouseCode. PhysicalCount and any other code add no filter, so the sum spans
            // every order for the item.
            switch (trancode)
            {
                case TransactionCode.Shipping:
                    orderColumn = " and OrderNo = ?";
                    sqlParams.Add(orderNo);
                    break;

                case TransactionCode.PurchaseOrder:
                    orderColumn = " and PurchaseOrderNo = ?";
                    sqlParams.Add(orderNo);
                    break;

                case TransactionCode.InventoryTransfers:
                    orderColumn = " and ToWarehouseCode = ?";
                    sqlParams.Add(orderNo);
                    break;

                case TransactionCode.PhysicalCount:
                    break;
            }

            // For Shipping, {0} becomes " and OrderNo = ?", giving four placeholders for four
            // parameters. For PhysicalCount, {0} is empty and only three parameters are sent.
            string sqlStr = string.Format(@"select sum(Qty) from PopulateMaster where BCTransactionCode = ? and CompanyCode = ? and ItemCode = ? {0} and Processing = 1", orderColumn);

            decimal result = await _dataService.ExecuteDecimalAsync(sqlStr, sqlParams.ToArray());

            return result;
        }

        /// <summary>
        /// Bin lookup. Returns all bins for the combination of warehouse and item code
        /// </summary>
        /// <param name="param">cpompanyCode, warehouseCode, itemCode</param>
        /// <returns></returns>
        public async Task<Lookup<BinQtyAllocated>> ONCEAGAIN_BinLookup(NameValueCollection param)
        {
            // The result has one row per bin, summing on-hand and allocated quantity across all
            // ItemLotSerial rows for the item in that warehouse. Rows are ordered by bin name.
            string companyCode = param["companyCode"];
            string warehouseCode = param["warehouseCode"];
            string itemCode = param["itemCode"];
            Lookup<BinQtyAllocated> response = new Lookup<BinQtyAllocated>();
            try
            {
                List<BinQtyAllocated> tmpList = await _dataService.QueryString<BinQtyAllocated>(
                   @"select ItemLotSerial.BinLocation as BinID, 
                        sum(ItemLotSerial.QuantityOnHand) as QtyOnHand,
                        sum(ItemLotSerial.QuantityAllocated) AS QtyAllocated 
                        from ItemLotSerial
                        where CompanyCode = ? and ItemLotSerial.ItemCode = ? 
                        and ItemLotSerial.WarehouseCode = ? 
                        group by ItemLotSerial.BinLocation					  
                        order by ItemLotSerial.BinLocation ASC",
                    companyCode, itemCode, warehouseCode).ConfigureAwait(false);

                // RecordList is assigned only when at least one bin row exists.
                if (tmpList.Any())
                {
                    response.RecordList = tmpList;
                }
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Bin lookup. Returns all items for the combination of warehouse and bin code
        /// </summary>
        /// <param name="param">cpompanyCode, warehouseCode, binCode</param>
        /// <returns></returns>
        public async Task<Lookup<ItemInfoSet>> BinItemLookup(NameValueCollection param)
        {
            string companyCode = param["companyCode"];
            string warehouseCode = param["warehouseCode"];
            string binCode = param["binCode"];
            Lookup<ItemInfoSet> response = new Lookup<ItemInfoSet>();

            try
            {
                // Item is joined on ItemCode alone to get descriptions. Rows are grouped by item,
                // bin and description, and QuantityOnHand is summed across lots in the bin.
                List<ItemInfoSet> tmpList = await _dataService.QueryString<ItemInfoSet>(
                   @"select ItemLotSerial.ItemCode, ItemCodeDesc,  
                    sum(ItemLotSerial.QuantityOnHand) as QuantityOnHand 
                    from ItemLotSerial left join Item on ItemLotSerial.ItemCode=Item.ItemCode 
                    where ItemLotSerial.CompanyCode= ? and ItemLotSerial.BinLocation = ? 
                    and ItemLotSerial.WarehouseCode = ? 
                    group by ItemLotSerial.ItemCode, BinLocation, ItemCodeDesc",
                    companyCode, binCode, warehouseCode).ConfigureAwait(false);

                if (tmpList.Any())
                {
                    response.RecordList = tmpList;
                }
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }

            return response;
        }
        /// <summary>
        /// Returns the on-hand and allocated quantities for an item at an exact warehouse, bin and
        /// pallet. There is no grouping, so each matching ItemLotSerial row comes back separately
        /// rather than as one total.
        /// </summary>
        public async Task<Lookup<BinQtyAllocated>> ItemValidateBin(NameValueCollection param)
        {
            string companyCode = param["companyCode"];
            string binID = param["binID"];
            string warehouseCode = param["warehouseCode"];
            string itemCode = param["itemCode"];
            string palletID = param["palletID"];
            Lookup<BinQtyAllocated> response = new Lookup<BinQtyAllocated>();

            try
            {
                List<BinQtyAllocated> tmpList = await _dataService.QueryString<BinQtyAllocated>(
                   @"select QuantityOnHand as QtyOnHand, QuantityAllocated as QtyAllocated
                                              from ItemLotSerial where CompanyCode = ? 
                                              and ItemCode = ? and WarehouseCode = ? 
                                              and BinLocation = ? and PalletId = ?",
                        companyCode, itemCode, warehouseCode, binID, palletID).ConfigureAwait(false);

                if (tmpList.Any())
                {
                    response.RecordList = tmpList;
                }
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }

            return response;
        }
        /// <summary>
        /// Validates the BIN, when an item is provided and checks that bin contains this item
        /// </summary>
        /// <param name="param">companyCode, binID, warehouseCode, itemCode</param>
        /// <returns></returns>
        public async Task<Lookup<BinQtyAllocated>> ONCEAGAIN_ValidateBin(NameValueCollection param)
        {
            string companyCode = param["companyCode"];
            string binID = param["binID"];
            string warehouseCode = param["warehouseCode"];
            string itemCode = param["itemCode"];
            Lookup<BinQtyAllocated> response = new Lookup<BinQtyAllocated>();

            try
            {
                // Unlike ItemValidateBin, pallet is ignored here. Quantities are summed over every
                // ItemLotSerial row for the item in the bin, so a bin holding the item yields one
                // row and a bin without it yields none.
                List<BinQtyAllocated> tmpList = await _dataService.QueryString<BinQtyAllocated>(
                    @"select BinLocation, ItemCode, sum(QuantityOnHand) as QtyOnHand, sum(QuantityAllocated) as QtyAllocated
                                              from ItemLotSerial where CompanyCode = ? 
                                              and ItemCode = ? and WarehouseCode = ? 
                                              and BinLocation = ? group by BinLocation, ItemCode",
                        companyCode, itemCode, warehouseCode, binID).ConfigureAwait(false);

                if (tmpList.Any())
                {
                    response.RecordList = tmpList;
                }
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Pages through a warehouse's pallets, optionally filtered on PalletID. It then keeps only
        /// pallets with a positive total quantity, each annotated with its total and whether other
        /// pallets link to it.
        /// </summary>
        public async Task<Lookup<PalletInfoSet>> PalletLookupPaged(NameValueCollection param)
        {
            string companyCode = param["companyCode"];
            string warehouseCode = param["warehouseCode"];
            string filter = param["filter"];
            int currentPage = param["currentPage"].NullToZeroInt();
            int pageSize = param["pageSize"].NullToZeroInt();

            Lookup<PalletInfoSet> response = new Lookup<PalletInfoSet>();

            string sqlStr = string.Empty;
            string orderClause = "PalletID";
            string palletLike = string.Empty;
            string palletLikeValue = null;

            try
            {
                string limitClause = string.Empty;

                // Pages are zero-based. For example, pageSize 20 and currentPage 2 give "limit 20
                // offset 40". A pageSize of zero or less adds no limit, so every pallet is
                // returned.
                if (pageSize > 0)
                {
                    limitClause = string.Format(" limit {0} offset {1} ", pageSize, pageSize * currentPage);
                }

                // When the HasModKey check for "WH_BEGINS_WITH_LOOKUP" succeeds, the filter
                // becomes a prefix match: "AB" becomes "AB%". Otherwise it matches anywhere in the
                // ID: "AB" becomes "%AB%". Either way, the value is bound as a parameter rather
                // than placed in the SQL text.
                if (!filter.IsNullOrEmpty())
                {
                    if (_deviceService.HasModKey("WH_BEGINS_WITH_LOOKUP"))
                    {
                        palletLike = string.Format(@" and {0} like ? ", orderClause);
                        palletLikeValue = filter + "%";
                    }
                    else
                    {
                        palletLike = string.Format(@" and {0} like ? ", orderClause);
                        palletLikeValue = "%" + filter + "%";
                    }
                }

                // Grouping by ID, link and type collapses duplicate Pallet rows for the same
                // pallet into one entry.
                sqlStr = string.Format(@"select PalletID, ToPalletIDLink, PalletType from Pallet
                                    where CompanyCode = ? and WarehouseCode = ? {0}
	                group by PalletID, ToPalletIDLink, PalletType order by {1} {2}", palletLike, orderClause, limitClause);

                // The LIKE value is appended last to match its placeholder, which follows the
                // company and warehouse placeholders in the SQL.
                List<object> sqlParams = new List<object> { companyCode, warehouseCode };
                if (palletLikeValue != null)
                {
                    sqlParams.Add(palletLikeValue);
                }

                List<PalletInfoSet> tmpList = await _dataService.QueryString<PalletInfoSet>(sqlStr, sqlParams.ToArray()).ConfigureAwait(false);

                if (tmpList.Any())
                {
                    await tmpList.ForEachAsync(async l => {
                        // The last argument tells GetItemPalletTotalQty whether this pallet has no
                        // parent link.
                        l.TotalQty = await GetItemPalletTotalQty(companyCode, warehouseCode, l.PalletID, l.ToPalletIDLink.IsNullOrEmpty());
                        l.HasNestedPallets = await HasNestedPallets(companyCode, warehouseCode, l.PalletID);
                    });

                    // Pallets whose total is zero or negative are dropped after LIMIT was applied,
                    // so a page can hold fewer than pageSize entries.
                    tmpList.RemoveAll(p => p.TotalQty <= decimal.Zero);

                    response.RecordList = tmpList;
                }
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Returns the pallets whose ToPalletIDLink points at the given pallet, with the same total
        /// and nesting annotations as PalletLookupPaged. Zero-quantity children are kept here.
        /// </summary>
        public async Task<Lookup<PalletInfoSet>> GetNestedPalletLookup(NameValueCollection param)
        {
            string companyCode = param["companyCode"];
            string warehouseCode = param["warehouseCode"];
            string palletID = param["PalletID"];
            Lookup<PalletInfoSet> response = new Lookup<PalletInfoSet>();

            try
            {
                List<PalletInfoSet> tmpList = await _dataService.QueryString<PalletInfoSet>(
                    @"select PalletID, ToPalletIDLink, PalletType FROM Pallet 
                        where CompanyCode = ? and WarehouseCode = ? and ToPalletIDLink = ?",
                    companyCode, warehouseCode, palletID).ConfigureAwait(false);

                if (tmpList.Any())
                {
                    await tmpList.ForEachAsync(async l =>
                    {
                        l.TotalQty = await GetItemPalletTotalQty(companyCode, warehouseCode, l.PalletID, l.ToPalletIDLink.IsNullOrEmpty()).ConfigureAwait(false);
                        l.HasNestedPallets = await HasNestedPallets(companyCode, warehouseCode, l.PalletID).ConfigureAwait(false);
                    });

                    response.RecordList = tmpList;
                }
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Thin wrapper over the typed ValidatePalletAsync. An exception from it is reported on the
        /// fresh response created above.
        /// </summary>
        public async Task<Lookup<PalletInfoSet>> ValidatePalletAsync(NameValueCollection param)
        {
            string companyCode = param["companyCode"];
            string palletID = param["PalletID"];
            string warehouseCode = param["warehouseCode"];
            Lookup<PalletInfoSet> response = new Lookup<PalletInfoSet>();
            
            try
            {
                response = await ValidatePalletAsync(companyCode, palletID, warehouseCode).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Lists item quantities on a pallet and on every pallet nested beneath it within one bin.
        /// Each result row carries the validated record of the requested top pallet.
        /// </summary>
        public async Task<Lookup<ItemInfoSet>> InquiryPalletItemLookup(NameValueCollection param)
        {
            string companyCode = param["companyCode"];
            string warehouseCode = param["warehouseCode"];
            string binCode = param["binCode"];
            string palletID = param["palletID"];

            Lookup<ItemInfoSet> response = new Lookup<ItemInfoSet>();

            try
            {
                // wrap a function, recursive, with prepare nested pallet list
                string nestedPalletIDList = await PrepareNestedPalletIDList(companyCode, warehouseCode, palletID).ConfigureAwait(false);
                // Doubling single quotes keeps the ID inside the quoted literal that is spliced
                // into the IN list, since that list is built as text rather than bound as
                // parameters.
                string escapedPalletID = palletID.NullToEmptyString().Replace("'", "''");
                // if only one input pallet
                if (nestedPalletIDList.Equals(string.Empty))
                {
                    // With no nested pallets, the IN list holds only the requested pallet, such as
                    // 'P1'.
                    nestedPalletIDList = string.Format("'{0}'", escapedPalletID);
                }
                else
                {
                    // A non-empty nested list from PrepareNestedPalletIDList ends with a comma, so
                    // the requested pallet is appended after a space. For example, "'C1','C2',"
                    // becomes "'C1','C2', 'P1'". The other branch adds the comma itself if the
                    // list ever lacks one.
                    nestedPalletIDList += nestedPalletIDList.Trim().EndsWith(",") ? string.Format(" '{0}'", escapedPalletID) : string.Format(", '{0}'", escapedPalletID);
                }

                // Company, warehouse and bin are bound parameters, while the pallet IDs arrive
                // through the formatted IN list. Quantities are summed per item, description and
                // pallet.
                List<PalletItemLookup> tmpList = await _dataService.QueryString<PalletItemLookup>(
                    string.Format(@"select ItemLotSerial.ItemCode, ItemLotSerial.PalletId, Item.ItemCodeDesc, 
                    sum(ItemLotSerial.QuantityOnHand) as QuantityOnHand 
                    from ItemLotSerial left join Item on ItemLotSerial.ItemCode = Item.ItemCode and 
                    ItemLotSerial.CompanyCode = Item.CompanyCode
                    where ItemLotSerial.CompanyCode = ? 
                    and ItemLotSerial.WarehouseCode = ? and ItemLotSerial.BinLocation = ? 
                    and ItemLotSerial.PalletId in ({0}) 
                    group by ItemLotSerial.ItemCode, Item.ItemCodeDesc, ItemLotSerial.PalletId ",
                    nestedPalletIDList),
                    companyCode, warehouseCode, binCode).ConfigureAwait(false);

                if (tmpList.Any())
                {
                    foreach (PalletItemLookup eachItem in tmpList)
                    {
                        // Adds one row per item and pallet group. Every row calls
                        // ValidatePalletAsync again for the requested top pallet and takes its
                        // first record, not the record of the nested pallet the quantity came
                        // from.
                        response.RecordList.Add(new ItemInfoSet
                        {
                            ItemCode = eachItem.ItemCode,
                            ItemCodeDesc = eachItem.ItemCodeDesc,
                            QuantityOnHand = eachItem.QuantityOnHand,
                            Pallet = (await ValidatePalletAsync(companyCode, palletID, warehouseCode).ConfigureAwait(false)).RecordList[0]
                        });
                    }
                }
                // ErrorDescription is cleared explicitly on success, including when no rows
                // matched.
                response.ErrorDescription = "";
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Prepares the nested pallet identifier list.
        /// </summary>
        /// <param name="companyCode">The company code.</param>
        /// <param name="warehouseCode">The warehouse code.</param>
        /// <param name="startPalletID">The start pallet identifier.</param>
        /// <returns></returns>
        public async Task<string> PrepareNestedPalletIDList(string companyCode, string warehouseCode, string startPalletID)
        {
            // Builds a comma-terminated list of quoted IDs for every pallet below startPalletID,
            // depth first, such as "'C1','G1','C2',". The start pallet itself is never included,
            // and an empty string means it has no children.
            string strNestedPalletIDList = string.Empty;

            // The child query filters by warehouse and parent link only; companyCode is passed
            // down the recursion but not used in the SQL.
            string sqlString = string.Format(@"select PalletID from Pallet WHERE WarehouseCode = ? AND ToPalletIDLink = ?");

            // This single-value probe of the same query decides whether any child exists. An empty
            // or null result skips the loop body for every child, ending the recursion at this
            // level.
            string tmp = await _dataService.ExecuteStringAsync(sqlString, warehouseCode, startPalletID).ConfigureAwait(false);

            string res = tmp.NullToEmptyString();

            await (await _dataService.QueryString<PalletInfoSet>(sqlString, warehouseCode, startPalletID).ConfigureAwait(false)).ForEachAsync(async p =>
            {
                // To concatenate muti pallet ids we use the res to store the empty string value, 
                // if include the returning pallet list, the pallet id will be double added
                if (!res.Equals(string.Empty))
                {
                    // Each child is quoted with its single quotes doubled and followed by a comma.
                    // Its own descendants are then appended right after it through a recursive
                    // call.
                    strNestedPalletIDList += string.Format("'{0}',", p.PalletID.NullToEmptyString().Replace("'", "''"));
                    strNestedPalletIDList += await PrepareNestedPalletIDList(companyCode, warehouseCode, p.PalletID).ConfigureAwait(false);
                }
            });

            return strNestedPalletIDList;
        }
    }
}
