/*
 * Resolves scanned codes to item codes and runs the item-related SQL behind lookups, scan
 * validation, serial checks and quantity totals, all through the shared _dataService with
 * positional ? parameters whose order must match the placeholders. A scan usually flows through
 * ValidateItem: it tries GetItem4DeviceID on the raw barcode, then the alias argument, then
 * GetItem4Alias, and then gets the alias quantity from GetAliasUOM4Item before querying Item
 * joined to ItemWarehouse. Order numbers are matched as orderNo||companyCode composites. The
 * PopulateMaster Processing column decides which scan rows count as live. Many public methods
 * catch exceptions and return ex.Message in ErrorDescription instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Sync.Constants;
using Evtetro.WMS.Sync.Services;
using Evtetro.WMS.Native;
using Evtetro.WMS.Sync.Helpers;

namespace Evtetro.WMS.Sync.Services
{
    public partial class Offline100Mapper : IOffline100Mapper
    {

        /// <summary>
        /// Returns one row per item/alias pair. Because of the LEFT JOINs, an item with no alias
        /// still yields one row with null alias fields, and an item with three aliases yields three
        /// rows. A positive transaction code limits the rows to items on the given order; otherwise
        /// every item of the company is returned.
        /// </summary>
        public async Task<Lookup<ItemWithAlias>> GetItemsWithAlias(string companyCode, string orderNo, int tranCode)
        {
            var response = new Lookup<ItemWithAlias>();
            try
            {
                var sTable = "SalesOrderItem";
                var sNo = "SalesOrderNo";
                // Purchase order receipts read PurchaseOrderItem by PurchaseOrderNo; every other
                // positive code reads SalesOrderItem by SalesOrderNo.
                if (tranCode == (int)eTransactionCode.PurchaseOrderReceipt)
                {
                    sTable = "PurchaseOrderItem";
                    sNo = "PurchaseOrderNo";
                }

                var sSQL = string.Empty;
                var recordList = new List<ItemWithAlias>();
                if (tranCode > (int)eTransactionCode.Undefined)
                {
                    sSQL = string.Format($@"SELECT od.ItemCode, ci.ItemCodeDesc, ai.AliasItemNo, ai.AliasItemDesc, ci.Valuation, ai.UDF_Alias_Qty, od.CompanyCode FROM {sTable} od LEFT JOIN Item ci ON ci.ItemCode = od.ItemCode AND od.CompanyCode = ci.CompanyCode LEFT JOIN AliasItem ai 
                                     ON ai.ItemCode=ci.ItemCode AND ci.CompanyCode = ai.CompanyCode WHERE od.CompanyCode = ? AND od.{sNo} = ?");
                    // The order column stores a composite key, so order "SO1" in company "01" is
                    // matched as "SO1||01". The company code is also bound separately for
                    // od.CompanyCode.
                    recordList = await _dataService.QueryString<ItemWithAlias>(sSQL, new object[] { companyCode, $"{orderNo}||{companyCode}" }).ConfigureAwait(false);
                }
                else
                {
                    // Undefined or lower codes skip the order table and list the whole item
                    // master, still restricted to the company.
                    sSQL = string.Format($@"SELECT ci.ItemCode, ci.ItemCodeDesc, ai.AliasItemNo, ai.AliasItemDesc, ci.Valuation, ai.UDF_Alias_Qty, ci.CompanyCode FROM Item ci LEFT JOIN AliasItem ai 
                                     ON ai.ItemCode=ci.ItemCode AND ci.CompanyCode = ai.CompanyCode WHERE ci.CompanyCode = ? ");
                    recordList = await _dataService.QueryString<ItemWithAlias>(sSQL, new object[] { companyCode }).ConfigureAwait(false);
                }

                recordList.ForEach(r =>
                {
                    // A composite ID makes each item/alias row distinct. For example, ItemCode
                    // "A100" with no alias in company "01" gives "A100||||01", because a null
                    // alias becomes an empty string. A zero alias quantity is replaced with 1, so
                    // consumers always get a non-zero multiplier.
                    r.ID = $"{r.ItemCode}||{r.AliasItemNo.NullToEmptyString()}||{companyCode}";
                    if (r.UDF_Alias_Qty == 0)
                            r.UDF_Alias_Qty = 1.0M;
                });
                response.RecordList = recordList;

            }
            catch (Exception ex)
            {
                // The exception message is returned instead of thrown, and RecordList stays as the
                // Lookup constructor left it.
                response.ErrorDescription = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Reads the "companyCode" and "deviceID" keys from the request collection and returns
        /// GetItem4DeviceID's string in StringValue. Errors are reported in ErrorDescription.
        /// </summary>
        public async Task<ResponseSet> GetItemByDeviceID (System.Collections.Specialized.NameValueCollection param)
        {
            var companyCode = param["companyCode"];
            var deviceId = param["deviceID"];
            var response = new ResponseSet();
            try
            {
                response.StringValue = await GetItem4DeviceID(companyCode, deviceId).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Resolves a scanned value in three steps and stops at the first hit. First it checks for
        /// an exact ItemCode. Then it looks for an AliasItem row with that AliasItemNo. Then it
        /// searches the scan history: InventoryAdjust PopulateMaster rows with Processing &gt; 0
        /// whose AliasItem matches. If nothing matches, the input comes back unchanged, so the
        /// return value alone does not show whether a lookup succeeded. For example, "12345" that
        /// is not an item but is an alias of "WIDGET" returns "WIDGET". Exceptions are not caught
        /// here.
        /// </summary>
        public async Task<string> GetItem4Alias(string itemAlias, string companyCode)
        {
            int iCount = await _dataService.ExecuteIntAsync("select count(ItemCode) from Item where ItemCode = ? and CompanyCode = ?", new object[] { itemAlias, companyCode }).ConfigureAwait(false);
            if (iCount > 0)
                return itemAlias;

            // Not whats expected. Check aliases.

            var item = await _dataService.ExecuteScalarAsync<string>("select distinct itemCode from AliasItem where CompanyCode = ? and AliasItemNo = ? ", new object[] { companyCode, itemAlias }).ConfigureAwait(false);
            if (!item.IsNullOrEmpty())
                return item;

            // Still not whats expected. Check scanning history
            // get the first occurance of an item with an alias.
            item = await _dataService.ExecuteScalarAsync<string>("select distinct itemCode from PopulateMaster where CompanyCode = ? and AliasItem = ? and Processing > 0 and BCTransactionCode = ?", new object[] { companyCode, itemAlias, (int)eTransactionCode.InventoryAdjust}).ConfigureAwait(false);
            if (!item.IsNullOrEmpty())
                return item;

            // Not found, return original.
            return itemAlias;
        }
        /// <summary>
        /// Starts from a quantity of 1 and an empty description, so a missing alias row still gives
        /// usable values. Note the argument order (itemCode, aliasItemCode), which is the reverse
        /// of GetAliasUOM4Item.
        /// </summary>
        public async Task<AliasUOM> GetAlias4UOMItem(string companyCode, string itemCode, string aliasItemCode)
        {
            AliasUOM aliasUom = new AliasUOM();
            aliasUom.AliasQty = 1.0M;
            aliasUom.AliasDescription = string.Empty;
            var sSql = string.Format("select UDF_Alias_Qty as AliasQty, AliasItemDesc as AliasItemDescription from AliasItem where CompanyCode = ? and ItemCode = ? and AliasItemNo = ? limit 1");
            var aliaseUoms = await _dataService.QueryString<AliasUOM>(sSql, new object[] { companyCode, itemCode, aliasItemCode }).ConfigureAwait(false);
            if (aliaseUoms.Any())
            {
                // With "limit 1" at most one row comes back; that row replaces the defaults
                // entirely.
                aliasUom = aliaseUoms[0];
            }
            // A zero or negative alias quantity from the table is forced to 1.
            if (aliasUom.AliasQty <= 0)
                aliasUom.AliasQty = 1;
            return aliasUom;

        }

        /// <summary>
        /// Lists every item an alias could stand for, matching either AliasItem.AliasItemNo or the
        /// PopulateMaster scan history. The "or ... is null" conditions let items with no
        /// PopulateMaster row pass the left join. Without an order number the list is sorted in
        /// memory. With one, the list is limited to items on that sales order and sorted in SQL.
        /// </summary>
        public async Task<Lookup<ItemLookup>> GetItems4Alias(string companyCode, string aliasItemNo, string salesOrderNo = "")
        {
            // RecordList starts as an empty list, so a failed query returns an empty list with an
            // ErrorDescription.
            var response = new Lookup<ItemLookup>() { RecordList = new List<ItemLookup>() };
            var sSql = string.Empty;
            try
            {
                if (salesOrderNo.IsNullOrEmpty())
                {
                    var tList = await _dataService.QueryString<ItemLookup>("select distinct Item.ItemCode, Item.ItemCodeDesc as ItemDescription from Item left join AliasItem on Item.ItemCode = AliasItem.ItemCode and Item.CompanyCode = AliasItem.CompanyCode left join PopulateMaster on Item.ItemCode = PopulateMaster.ItemCode and Item.CompanyCode=PopulateMaster.CompanyCode where (AliasItem.AliasItemNo = ? or PopulateMaster.AliasItem = ?) and Item.CompanyCode = ?  and (Processing > 0 or Processing is null) and (BCTransactionCode = ? or BCTransactionCode is null)", new object[] { aliasItemNo, aliasItemNo, companyCode, (int)eTransactionCode.InventoryAdjust }).ConfigureAwait(false);
                    response.RecordList = tList.OrderBy(i => i.ItemCode).ToList();
                }
                else
                {
                    // The aliasItemNo value is bound twice, once for each side of the OR. The
                    // sales order number is bound as the composite salesOrderNo||companyCode,
                    // matching how SalesOrderItem keys are stored.
                    var tList = await _dataService.QueryString<ItemLookup>("select distinct Item.ItemCode, Item.ItemCodeDesc as ItemDescription from SalesOrderItem inner join Item on SalesOrderItem.ItemCode = Item.ItemCode left join AliasItem on Item.ItemCode = AliasItem.ItemCode and Item.CompanyCode = AliasItem.CompanyCode left join PopulateMaster on Item.ItemCode = PopulateMaster.ItemCode and Item.CompanyCode=PopulateMaster.CompanyCode where SalesOrderItem.SalesOrderNo = ? and (AliasItem.AliasItemNo = ? or PopulateMaster.AliasItem = ?) and Item.CompanyCode = ? and (Processing > 0 or Processing is null) and (BCTransactionCode = ? or BCTransactionCode is null) order by Item.ItemCode", new object[] { $"{salesOrderNo}||{companyCode}", aliasItemNo, aliasItemNo, companyCode, (int)eTransactionCode.InventoryAdjust }).ConfigureAwait(false);
                    response.RecordList = tList;
                }
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Validate given item against warehouse
        /// </summary>
        /// <param name="companyCode">company code</param>
        /// <param name="warehouseCode">warehouse code. send empty for no validation</param>
        /// <param name="itemCode">item code to revalidate</param>
        /// <param name="tranCode">transaction code. pass 0 for all.</param>
        /// <param name="aliasItemCode">passed in alias in case original item needs returned</param>
        /// <param name="gs1Code">raw barcode information in case of GS1-128</param>
        /// <param name="allowMiscItems">marker if transaction allows misc items validation through Item.itemType</param>
        /// <returns></returns>
        public async Task<Lookup<ItemInfoSet>> ValidateItem(string companyCode, string warehouseCode, string itemCode, int tranCode, string aliasItemCode, bool allowMiscItems, string gs1Code = "")
        {
            var response = new Lookup<ItemInfoSet>() { RecordList = new List<ItemInfoSet>() };
            try
            {
                // This probes whether the company has any item master at all. If it has none, the
                // scanned code comes back as a placeholder EACH item along with the error text, so
                // the caller still gets one record.
                var itemmaster = await _dataService.QueryString<ItemInfoSet>("select ItemCode from Item where CompanyCode = ? limit 1", new object[] { companyCode }).ConfigureAwait(false);
                if (!itemmaster.Any())
                {
                    response.ErrorDescription = "There are no items available to validate against.";
                    response.RecordList.Add(new ItemInfoSet() { ItemCode = itemCode, CompanyCode = companyCode, StandardUnitOfMeasure = "EACH", Valuation = "" });
                    return response;
                }

                string sSql = String.Empty;
                string sWarehouse = String.Empty;
                var sBin = String.Empty;
                var validationSql = String.Empty;
                // The warehouse may arrive as "warehouse|bin". For example, "000|A1" becomes
                // warehouse "000" and bin "A1". Only the warehouse part takes part in the filters
                // below.
                if (!String.IsNullOrEmpty(warehouseCode) && warehouseCode.Contains("|"))
                {
                    string[] bits = warehouseCode.Split('|');
                    if (bits != null)
                    {
                        warehouseCode = bits[0];
                        if (bits.Length > 1)
                            sBin = bits[1];

                    }
                }

                string palletQry = string.Empty;
                // For PutAway, only rows with a null or empty PalletID qualify. This clause is
                // appended at the end of the SQL and has no placeholder, so it adds no arguments.
                if (tranCode == (int)eTransactionCode.PutAway)
                {
                    palletQry = " and (PalletID is null or PalletID = '')";
                }

                // The raw GS1 barcode is tried first. Only an empty result falls through to the
                // alias handling below.
                var convertedItemCode = await GetItem4DeviceID(companyCode, gs1Code).ConfigureAwait(false);
                if (convertedItemCode.Equals(String.Empty))
                {
                    // AliasItemCode handles the scan and the item code being different types of codes.
                    if (aliasItemCode == "*^RESOLVED^*")
                    {
                        // we have an item resolution already.

                        convertedItemCode = itemCode;
                    }
                    else if (!aliasItemCode.IsNullOrEmpty() && !aliasItemCode.Equals(itemCode, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // ok, the itemCode scanned is a different type than the aliasItemCode, so lets switch them
                        convertedItemCode = itemCode;
                        // The scan and the alias are swapped. For example, itemCode "0123" with
                        // aliasItemCode "WIDGET" gives convertedItemCode "0123" and itemCode
                        // "WIDGET". The comparison ignores case, so "widget" against "WIDGET" does
                        // not swap.
                        itemCode = aliasItemCode;
                    }
                    else
                    {
                        // No alias context is available, so the three-step resolution runs. It may
                        // return itemCode unchanged.
                        convertedItemCode = await GetItem4Alias(itemCode, companyCode).ConfigureAwait(false);
                    }
                }
                AliasUOM aliasUom = new AliasUOM();

                if (aliasItemCode != "*^RESOLVED^*")
                {
                    // When the two codes are equal, GetAliasUOM4Item returns quantity 1 without
                    // querying.
                    aliasUom = await GetAliasUOM4Item(companyCode, itemCode, convertedItemCode).ConfigureAwait(false);
                }

                // validationArgs holds the warehouse value for the single ? in validationSql. Any
                // branch that drops the clause must also clear the list, or every later parameter
                // shifts by one.
                var validationArgs = new List<object> { warehouseCode };
                // This default applies to a transaction code of 0 or below. It accepts rows in the
                // warehouse, or items that have no warehouse row and Valuation '4'.
                validationSql = " and (iw.WarehouseCode = ? or (iw.WarehouseCode is null and ci.Valuation = '4'))";
                // A positive code narrows the default. Lot/serial adjustments drop the warehouse
                // check. Transactions that allow misc items accept rows with no warehouse and a
                // null Valuation. All other codes require an exact warehouse match.
                if (tranCode > 0)
                {
                    // only LotAdjust transfer warehouse is controlled by user scan.
                    // may need this check later.
                    if (tranCode == (int)eTransactionCode.InvLotNSerialAdjust)
                    {
                        validationSql = string.Empty; // dont care about transferToLocation. user can select from list
                        validationArgs.Clear();
                    } else
                    if (allowMiscItems)
                        validationSql = " and (iw.WarehouseCode = ? or (iw.WarehouseCode is null and Valuation is null))";
                    else
                        validationSql = " and iw.WarehouseCode = ?";
                }

                // this method is used by non standard items lookup now. do not filter by warehouse.
                if (warehouseCode.IsNullOrEmpty())
                {
                    // An empty warehouse overrides every branch above and removes the warehouse
                    // filter together with its argument.
                    validationSql = string.Empty;
                    validationArgs.Clear();
                }

                // The arguments follow the placeholder order in sSql: ci.CompanyCode, then the
                // optional warehouse ? inside {0}, then ci.ItemCode.
                var queryArgs = new List<object> { companyCode };
                queryArgs.AddRange(validationArgs);
                queryArgs.Add(convertedItemCode);
                sSql = string.Format(@"select ci.ItemCode, ci.ItemCodeDesc, ci.Valuation, ci.StandardUnitOfMeasure, iw.BinLocation, iw.QuantityOnHand, iw.QuantityOnPurchaseOrder, iw.QuantityOnSalesOrder, iw.QuantityOnBackOrder, iw.ReorderPointQty, iw.AverageCost, iw.QuantityInShipping, ci.SalesUnitOfMeasure, ci.PurchaseUnitOfMeasure, ci.PurchaseUMConvFctr, ci.StandardUnitPrice, ci.StandardUnitCost, ci.SalesUMConvFctr, ci.InventoryCycle, ci.LastSoldDate,  ci.LastReceiptDate, iw.LastPhysicalCountDate, ci.ProductLine, ci.InActiveItem FROM Item ci left join ItemWarehouse iw on ci.ItemCode = iw.ItemCode left join ItemLotSerial lq on iw.ItemCode = lq.ItemCode and iw.CompanyCode = lq.CompanyCode where ci.CompanyCode = ? {0} and ci.ItemCode = ? {1}", validationSql, palletQry);
                var pageData = await _dataService.QueryString<ItemInfoSet>(sSql, queryArgs.ToArray()).ConfigureAwait(false);
                // Only the first row is enriched with alias quantity, description, primary bin and
                // the multi-bin flag. Any further rows from the joins are returned as they are.
                if (pageData.Any())
                {
                    // add alias data.
                    pageData[0].AliasQty = aliasUom.AliasQty;
                    pageData[0].AliasDescription = aliasUom.AliasDescription;
                    // The primary bin lookup receives the warehouse part left after the "|" split.
                    pageData[0].PrimaryBin = await GetPrimaryBin(companyCode, convertedItemCode, warehouseCode);
                    pageData[0].MultiBinDisabled = await IsMultiBinDisabledForProductLine(companyCode, pageData[0].ProductLine, String.Empty).ConfigureAwait(false);
                    response.RecordList = pageData;
                }
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Returns one page of items for a lookup screen. Arguments are collected in the same order
        /// as the clauses are formatted in: company, optional warehouse, optional filter pattern.
        /// </summary>
        public async Task<Lookup<ItemLookup>> GetItemLookupPagedAsync(string companyCode, string filter, string warehouseCode, int currentPage = 0, int pageSize = -1, int tranCode = -1)
        {
            Lookup<ItemLookup> response = new Lookup<ItemLookup>();
            string sortField = "ci.ItemCode";
            filter = filter.NullToEmptyString();
            // A "$DESC$" prefix switches both the search and the sort to the description. For
            // example, "$DESC$bolt" searches ci.ItemCodeDesc for "bolt" and orders by it.
            var isDescFilter = filter.StartsWith("$DESC$");
            string filterSql = string.Empty;
            string warehouseQry = string.Empty;
            var queryArgs = new List<object> { companyCode };
            if (!warehouseCode.IsNullOrEmpty())
            {
                warehouseQry = " and iw.WarehouseCode = ?";
                queryArgs.Add(warehouseCode);
            }
            else
            {
                // for inv inquiry / non std items, the msil ones are shown and can be set for receipts.
                // but in freeze, we wont be requesting a warehouse. so adding this to prevent inv itemcodes also.
                // best approach would be to request for warehouses and enter here non null. we dont want to make that change for wms lite in this version.
                warehouseQry = " and ci.ItemType not in ('3', '4', '5') ";
            }
            if (isDescFilter)
            {
                filter = filter.Replace("$DESC$", "");
                sortField = "ci.ItemCodeDesc";
            }
            if (!string.IsNullOrEmpty(filter))
            {
                // The mod key picks a prefix match ("bolt%") over the default contains match
                // ("%bolt%"). The column is sortField, so a description search also filters on the
                // description.
                if (_currentService.HasModKey("WH_BEGINS_WITH_LOOKUP"))
                {
                    filterSql = string.Format(" and {0} like ?", sortField);
                    queryArgs.Add(filter + "%");
                }
                else
                {
                    filterSql = string.Format(" and {0} like ?", sortField);
                    queryArgs.Add("%" + filter + "%");
                }
            }
            try
            {
                string sqlString = string.Format("select ci.ItemCode, ci.Valuation, ci.ItemCodeDesc as ItemDescription, iw.WarehouseCode, ci.CompanyCode from Item ci left join ItemWarehouse iw on ci.ItemCode = iw.ItemCode and ci.CompanyCode = iw.CompanyCode where ci.CompanyCode = ?  {0} {1} group by ci.ItemCode, ci.Valuation, ci.ItemCodeDesc, iw.WarehouseCode, ci.CompanyCode order by {2}", warehouseQry, filterSql, sortField);
                string sqlCount = string.Format("select count(*) as myCount from Item ci inner join ItemWarehouse iw on ci.ItemCode = iw.ItemCode and ci.CompanyCode = iw.CompanyCode where ci.CompanyCode = ? {0} {1}", warehouseQry, filterSql);

                // The pallet-aware form is used only for PutAway with a warehouse whose multi-bin
                // setting IsMultiBinEnabled4Whse reports as on.
                var tran = false;

                // scenario: NonStd pallet putaway : is Gs1 128 we have to lookup pallet in process.
                if (tranCode == (int)eTransactionCode.PutAway && !warehouseCode.IsNullOrEmpty())
                {
                    tran = await _dataService.IsMultiBinEnabled4Whse(companyCode, warehouseCode).ConfigureAwait(false);
                }


                // tran can be enabled but no warehouse is provided. which doesn't know where to track palled or not.
                if (tran)
                {
                    // non standard items lookup with valid filter
                    warehouseQry += " and (PalletID IS NULL OR PalletID = '') ";
                    // This form reads ItemLotSerial instead of ItemWarehouse. The added PalletID
                    // clause has no placeholder, so queryArgs still line up.
                    sqlString = string.Format("select ci.ItemCode, ci.Valuation, ci.ItemCodeDesc as ItemDescription, ci.CompanyCode, iw.WarehouseCode from Item ci left join ItemLotSerial iw on ci.ItemCode = iw.ItemCode and ci.CompanyCode = iw.CompanyCode where ci.CompanyCode = ? {0} {1} group by ci.ItemCode, ci.Valuation, ci.ItemCodeDesc, iw.WarehouseCode, ci.CompanyCode order by {2}", warehouseQry, filterSql, sortField);
                    sqlCount = string.Format("select count(*) as myCount from Item ci left join ItemLotSerial iw on ci.ItemCode = iw.ItemCode and ci.CompanyCode = iw.CompanyCode where ci.CompanyCode = ? {0} {1}", warehouseQry, filterSql);
                }


                // With no warehouse, only Item is queried and WarehouseCode comes back as an empty
                // string. This replaces any query chosen above.
                if (warehouseCode.IsNullOrEmpty())
                {
                    // non standard items lookup with valid filter
                    sqlString = string.Format("select ci.ItemCode, ci.Valuation, ci.ItemCodeDesc as ItemDescription, '' as WarehouseCode, ci.CompanyCode from Item ci where ci.CompanyCode = ? {0} {1} group by ci.ItemCode, ci.Valuation, ci.ItemCodeDesc, ci.CompanyCode", warehouseQry, filterSql);
                    sqlCount = string.Format("select count(*) as myCount from Item ci where ci.CompanyCode = ? {0} {1}", warehouseQry, filterSql);
                }
                var sWhs = string.Empty;
                // Paging uses a zero-based page index. For example, pageSize 25 and currentPage 2
                // give "limit 25 offset 50". A pageSize of 0 or less returns every row.
                if (pageSize > 0)
                    sqlString += string.Format(" limit {0} offset {1}", pageSize, (pageSize * currentPage));

                // The total is computed only for the first page. Later pages leave TotalCount at
                // its default, so callers should keep the value from page 0.
                if(currentPage == 0)
                    response.TotalCount = await _dataService.ExecuteScalarAsync<int>(sqlCount, queryArgs.ToArray()).ConfigureAwait(false);
                var pageData = await _dataService.QueryString<ItemLookup>(sqlString, queryArgs.ToArray()).ConfigureAwait(false);

                if (pageData != null)
                {
                    response.RecordList = pageData;
                }
                // The page is returned as currentPage + 1. Passing that value back as currentPage
                // requests the following page.
                response.CurrentPage = currentPage + 1;
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Pages through FreezeItem rows for one warehouse. filterField is a caller-supplied column
        /// name. It is put into the SQL only after QuoteSqlIdentifier, while the filter value
        /// itself is always bound as a parameter.
        /// </summary>
        public async Task<Lookup<FreezeItem>> GetFreezeItemLookupPagedAsync(string companyCode, string filter, string filterField, string warehouseCode, int currentPage = 0, int pageSize = -1)
        {
            Lookup<FreezeItem> response = new Lookup<FreezeItem>();
            string filterSql = string.Empty;
            // A null filterArg means no filter clause was added. The argument arrays below then
            // have two entries instead of three, matching the ? count.
            object filterArg = null;
            if (!string.IsNullOrEmpty(filter))
            {
                if (_currentService.HasModKey("WH_BEGINS_WITH_LOOKUP"))
                {
                    filterSql = string.Format(" and {0} like ?", QuoteSqlIdentifier(filterField));
                    filterArg = filter + "%";
                }
                else
                {
                    filterSql = string.Format(" and {0} like ?", QuoteSqlIdentifier(filterField));
                    filterArg = "%" + filter + "%";
                }
            }
            string sqlString = string.Format("select ItemCode, ItemCodeDesc, Valuation, WarehouseCode from FreezeItem where CompanyCode = ? and WarehouseCode = ? {0} group by ItemCode, ItemCodeDesc, Valuation, WarehouseCode ", filterSql);
            string sqlCount = string.Empty;
            try
            {
                if (pageSize > 0)
                    sqlString += string.Format(" limit {0} offset {1}", pageSize, (pageSize * currentPage));

                // The total is the number of distinct ItemCodes, counted in memory from the
                // returned list.
                var qryCount = string.Format("select distinct ItemCode as ItemCode from FreezeItem where CompanyCode = ? and WarehouseCode = ? {0}", filterSql);
                if (currentPage == 0)
                {
                    var countArgs = filterArg == null
                        ? new object[] { _currentService.CurrentCompanyCode, warehouseCode }
                        : new object[] { _currentService.CurrentCompanyCode, warehouseCode, filterArg };
                    var countItems = await _dataService.QueryString<ItemLookupMicro>(qryCount, countArgs).ConfigureAwait(false);
                    response.TotalCount = countItems.Count;
                }
                var pageArgs = filterArg == null
                    ? new object[] { _currentService.CurrentCompany.ERPCode, warehouseCode }
                    : new object[] { _currentService.CurrentCompany.ERPCode, warehouseCode, filterArg };
                var pageData = await _dataService.QueryString<FreezeItem>(sqlString, pageArgs).ConfigureAwait(false);

                if (pageData != null)
                {
                    response.RecordList = pageData;
                }
                response.CurrentPage = currentPage + 1;
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Reads the "userId" and "companyCode" keys and forwards them to the method-name overload.
        /// </summary>
        public async Task<ResponseSet> ProceedTransaction(System.Collections.Specialized.NameValueCollection param, string method)
        {
            var deviceId = param["userId"];
            var companyCode = param["companyCode"];

            return await ProceedTransaction(companyCode, deviceId, method);
        }
        /// <summary>
        /// Marks every active PopulateMaster row (Processing &gt;= 0) for this company, user and
        /// method name as MasProcessed. Int32Value holds what ExecuteQuery returns, and
        /// BooleanValue is set only when the update did not throw.
        /// </summary>
        public async Task<ResponseSet> ProceedTransaction(string companyCode, string userId, string method)
        {
            var response = new ResponseSet();
            try
            {
                response.Int32Value = await _dataService.ExecuteQuery("update PopulateMaster set Processing = ? where Processing >= 0 and CompanyCode = ? and MasUserId = ? and MethodName = ?", new object[] { (int)eProcessingStates.MasProcessed, companyCode, userId, method }).ConfigureAwait(false);
                response.BooleanValue = true;
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// This does the same as the method-name overload, but selects rows by transaction code.
        /// </summary>
        public async Task<ResponseSet> ProceedTransaction(string companyCode, string userId, int tranCode)
        {
            var response = new ResponseSet();
            try
            {
                response.Int32Value = await _dataService.ExecuteQuery("update PopulateMaster set Processing = ? where Processing >= 0 and CompanyCode = ? and MasUserId = ? and BCTransactionCode = ?", new object[] { (int)eProcessingStates.MasProcessed, companyCode, userId, tranCode }).ConfigureAwait(false);
                response.BooleanValue = true;
            }
            catch (Exception ex)
            {
                response.ErrorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// BooleanValue true means the serial may be used. It must not already appear on an active
        /// PopulateMaster row for the same item, company and transaction code. For direct and sales
        /// invoices, it must also be absent from InvoiceTierDist in the given warehouse. If an
        /// error occurs, BooleanValue keeps its default and ErrorDescription is set.
        /// </summary>
        public async Task<ResponseSet> ValidateSN4Duplicates(string companyCode, string itemCode, string serialNo, int tranCode, string warehouseCode)
        {
            var response = new ResponseSet();
            try
            {
                var iCount = await _dataService.ExecuteIntAsync("select count(*) from PopulateMaster where Processing >= 0 and ItemCode = ? and CompanyCode = ? and LotSN = ? and BCTransactionCode = ?", new object[] { itemCode, companyCode, serialNo, tranCode });
                response.BooleanValue = (iCount == 0);
                if (response.BooleanValue)
                {
                    // do not allow this serial number if its already in another invoices tierdist
                    if (tranCode == (int)eTransactionCode.InvDirect || tranCode == (int)eTransactionCode.SalesInvoice)
                    {
                        var icount = await _dataService.ExecuteIntAsync("select count(*) from InvoiceTierDist where ItemCode = ? and CompanyCode = ? and WarehouseCode = ? and LotSerialNo = ?", new object[] { itemCode, companyCode, warehouseCode, serialNo }).ConfigureAwait(false);
                        response.BooleanValue = (icount == 0);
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
        /// Returns an empty string instead of null when the item has no valuation or does not
        /// exist.
        /// </summary>
        private async Task<string> GetItemValuation(string companyCode, string itemCode)
        {
            return (await _dataService.ExecuteScalarAsync<string>("select Valuation from Item where CompanyCode = ? and ItemCode = ? limit 1", new object[] { companyCode, itemCode }).ConfigureAwait(false)).NullToEmptyString();
        }

        /// <summary>
        /// Wraps a name in double quotes and doubles any embedded quote. For example, a"b becomes
        /// "a""b", so the name stays a single identifier inside the SQL.
        /// </summary>
        private static string QuoteSqlIdentifier(string name)
        {
            return "\"" + name.NullToEmptyString().Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// The parameters are (itemAlias, itemCode). Equal codes return quantity 1 at once. The
        /// query runs only if the AliasItem table has the UDF_ALIAS_QTY column. Any exception is
        /// swallowed and the defaults are returned.
        /// </summary>
        public async Task<AliasUOM> GetAliasUOM4Item(string companyCode, string itemAlias, string itemCode)
        {
            AliasUOM oResult = new AliasUOM();
            oResult.AliasQty = 1;
            oResult.AliasDescription = String.Empty;
            var sSql = string.Empty;
            try
            {
                if (itemCode.Equals(itemAlias))
                {
                    return oResult;
                }
                if (await _dataService.UDFFieldExists("UDF_ALIAS_QTY", "AliasItem"))
                {
                    sSql = string.Format("SELECT UDF_ALIAS_QTY as AliasQty, AliasItemDesc as AliasDescription FROM AliasItem WHERE CompanyCode = ? and ItemCode = ? AND AliasItemNo = ?");
                    var lResult = await _dataService.QueryString<AliasUOM>(sSql, new object[] { companyCode, itemCode, itemAlias }).ConfigureAwait(false);
                    if (lResult.Any())
                    {
                        oResult = lResult[0];
                        if (oResult.AliasQty <= 0) //found out alias quantity was zero. so we errored out and used item quantity instead.
                            oResult.AliasQty = 1;
                    }
                }
            }
            catch (Exception)
            {
            }

            return oResult;
        }

        public async Task<decimal> GetQtyCollected4Line(string companyCode, string salesOrderNo, string itemCode, string lineKey, int tranCode, bool bIncludeProcessing = false)
        {
            decimal iQtyCollected = 0;
            // Only rows with Processing > 0 are summed. When bIncludeProcessing is false, rows
            // with Processing equal to 2 are excluded as well. For example, rows with Processing
            // 1, 2 and 3 and quantities 5, 4 and 1 give 10 with the flag set and 6 without it.
            var sRev = bIncludeProcessing ? " and Processing > 0" : " and (Processing > 0 and Processing <> 2)";
            try
            {
                var sSql = string.Format(@"select sum(Qty) AS QtyCollected FROM PopulateMaster where CompanyCode = ? and BCTransactionCode = ? AND OrderNo = ? AND ItemCode = ? 
                                                   and LineKey = ? {0}", sRev);
                // The item code is passed through FixSingleQuotes before it is bound. Any failure
                // leaves the total at 0.
                iQtyCollected = await _dataService.ExecuteDecimalAsync(sSql, new object[] { companyCode, tranCode, salesOrderNo, itemCode.FixSingleQuotes(), lineKey }).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
            return iQtyCollected;
        }

        /// <summary>
        /// Sums QuantityOrdered from OrderTierDist for one order line in one warehouse. The sales
        /// order number is bound as given, not as an orderNo||companyCode composite. Errors return
        /// 0.
        /// </summary>
        public async Task<decimal> GetItemQtyAllocated4SO(string companyCode, string warehouseCode, string salesOrderNo, string itemCode, string lineKey)
        {
            decimal iQtyAllocated = 0;
            try
            {
                iQtyAllocated = await _dataService.ExecuteDecimalAsync("select sum(QuantityOrdered) as QtyAllocated from OrderTierDist where CompanyCode = ? and WarehouseCode = ? and ItemCode = ? and SalesOrderNo = ? and LineKey = ?", new object[] { companyCode, warehouseCode, itemCode, salesOrderNo, lineKey }).ConfigureAwait(false);

            }
            catch (Exception)
            {
            }
            return iQtyAllocated;
        }

    }

}
