/*
 * Routes an API-style request URI to a local handler method and returns its result as the caller's
 * type T, so requests can be answered offline. The path is split on '/': the third segment chooses
 * a functional area, the last segment chooses the action, and a fourth segment that differs from
 * the action is added to the query parameters as companyCode. Inside each area the action name
 * picks a handler. Some branches first add a tranCode or excludeOTWBins parameter, so one handler
 * can serve several areas. Unknown routes, and any exception thrown along the way, come back as
 * default(T).
 */
using Newtonsoft.Json;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Sync.Helpers;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace Evtetro.WMS.Sync.Services
{
    public partial class Offline100Mapper : IOffline100Mapper
    {
        /// <summary>
        /// The method parses the URI once, then compares strings until one branch returns. Each
        /// handler's concrete result is boxed to object before the cast to T, because a direct cast
        /// would not compile. If T does not match the handler's real return type, the cast throws
        /// InvalidCastException at run time, and the catch below turns that into default(T). The
        /// body argument is passed only to handlers that post data: populate, PostFreezePallet, the
        /// scan-each-item posts, and the print branches.
        /// </summary>
        public async Task<T> MapRequestAsync<T>(Uri uri, object body = null)
        {
            // Everything from parsing to the handler calls sits inside this try. A path with fewer
            // than four segments, an index error, a failed cast or a handler exception all end in
            // default(T) rather than reaching the caller.
            try
            {
                // ParseQueryString returns a collection that can be changed, and later branches
                // append parameters to it. NameValueCollection.Add does not replace an existing
                // key. If the query already carried tranCode, reading webparams["tranCode"]
                // afterwards gives both values joined by a comma.
                NameValueCollection webparams = HttpUtility.ParseQueryString(uri.Query);
                // LocalPath starts with '/', so index 0 is an empty string. For
                // "/api/imtrx/ACME/ValidateItem" the parts are "", "api", "imtrx", "ACME",
                // "ValidateItem". apiEntity is then "imtrx" and controllerName is "ValidateItem".
                var localUri = uri.LocalPath.Split('/');
                var apiEntity = localUri[2];
                var controllerName = localUri[localUri.Length - 1];
                // In the three-segment form "/api/imtrx/ValidateItem", index 3 is the action
                // itself, so no companyCode is added. With "/api/imtrx/ACME/ValidateItem", "ACME"
                // differs from the action and becomes companyCode. This check is case-sensitive
                // and ordinal.
                if (localUri[3] != controllerName)
                {
                    webparams.Add("companyCode", localUri[3]);
                }

                // Lower-casing makes the area match case-insensitively. Action matching is decided
                // separately in each branch.
                switch (apiEntity.ToLower())
                {
                    // Every comparison here ignores case and needs the whole name to match.
                    // Because of that, "DeleteItem" never captures "DeleteItemEach", whatever
                    // order the tests run in. The action DeleteLotSerial maps to
                    // DeleteLotSerialRecord.
                    case "delete":
                        if (controllerName.Equals("DeleteItemLookupFull", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await DeleteItemLookupFull(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("JalnoRo_DeleteItemLookupFull", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await JalnoRo_DeleteItemLookupFull(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("DeleteItemEach", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(Object)await DeleteItemEach(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("DeleteItem", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(Object)await DeleteItem(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("DeleteLotSerial", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(Object)await DeleteLotSerialRecord(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("DeleteReviewItem", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(Object)await DeleteReviewItem(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("DeletePutAwayReviewItem", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(Object)await DeletePutAwayReviewItem(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("DeleteReviewComponent", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(Object)await DeleteReviewComponent(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("DeleteDisAsmPallet", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(Object)await DeleteDisAsmPallet(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("MIDWAY_DeleteReviewItem", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(Object)await MIDWAY_DeleteReviewItem(webparams).ConfigureAwait(false);
                        // Any unmatched delete action leaves the switch and falls through to
                        // default(T).
                        break;
                    case "iteminquiry":
                        // In this area the comparisons for ValidateItem, BinLookup, BinItemLookup,
                        // PalletLookupPaged, GetNestedPalletLookup and ValidatePallet use plain
                        // Equals, which is case-sensitive. A request for "validateitem" therefore
                        // finds no handler here. Unlike the transaction areas, ValidateItem is
                        // called with no tranCode added.
                        if (controllerName.Equals("ValidateItem"))
                            return (T)(object)await ValidateItem(webparams).ConfigureAwait(false);
                        // In this area BinLookup goes to ONCEAGAIN_BinLookup, not to the BinLookup
                        // handler used under "imrcptbin".
                        if (controllerName.Equals("BinLookup"))
                            return (T)(object)await ONCEAGAIN_BinLookup(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("BinItemLookup"))
                            return (T)(object)await BinItemLookup(webparams).ConfigureAwait(false);
                        // The branch is chosen by whether palletID is present. A missing key gives
                        // null from the indexer. Missing or empty goes to ONCEAGAIN_ValidateBin;
                        // any other value goes to ItemValidateBin.
                        if (controllerName.Equals("ValidateBin", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (webparams["palletID"].IsNullOrEmpty())
                                return (T)(object)await ONCEAGAIN_ValidateBin(webparams).ConfigureAwait(false);
                            else
                                return (T)(object)await ItemValidateBin(webparams).ConfigureAwait(false);
                        }
                        // The lookup and validation actions below take only the query parameters.
                        if (controllerName.Equals("PalletLookupPaged"))
                            return (T)(object)await PalletLookupPaged(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("GetNestedPalletLookup"))
                            return (T)(object)await GetNestedPalletLookup(webparams).ConfigureAwait(false);
                        // The action name ValidatePallet leads to a different handler in each
                        // area. Here it calls ValidatePalletAsync, under "pallet" it calls
                        // ValidatePalletKind, and under "pcbyitem" it calls ValidatePallet.
                        if (controllerName.Equals("ValidatePallet"))
                            return (T)(object)await ValidatePalletAsync(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("PalletItemLookup", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await InquiryPalletItemLookup(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("LotSnLookup", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await InquireLotSnLookup(webparams).ConfigureAwait(false);
                        // This reuses the lot/serial lookup and re-shapes its result by
                        // serializing it to JSON and reading it back as Lookup<LotSerialQty>. Only
                        // members whose JSON names match LotSerialQty carry over; the rest are
                        // dropped. No tranCode is added here.
                        if (controllerName.Equals("ValidateLotSerial", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)JsonConvert.DeserializeObject<Lookup<LotSerialQty>>(JsonConvert.SerializeObject(await InquireLotSnLookup(webparams).ConfigureAwait(false)));
                        break;
                    // This receiving area tags its item validation and serial checks with the
                    // InventoryReceive transaction code before calling the shared handlers.
                    case "imrcptitem":
                        if (controllerName.Equals("ItemLookupPaged", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await GetItemLookupPagedAsync(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("ItemLookup", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await GetItemLookupAsync(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("ValidateIMBatch", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await ValidateIMBatch(webparams).ConfigureAwait(false);
                        // ValidateItem is the same handler the inquiry area uses. The only
                        // difference is the tranCode added first, which tells the handler which
                        // transaction it is validating for.
                        if (controllerName.Equals("ValidateItem", StringComparison.InvariantCultureIgnoreCase))
                        {
                            webparams.Add("tranCode", ((int)MobileTranCodes.InventoryReceive).ToString());
                            return (T)(object)await ValidateItem(webparams).ConfigureAwait(false);
                        }
                        // The string passed to ProceedTransaction matches, ignoring case, one of
                        // the action names handled under "populate" below.
                        if (controllerName.Equals("ProceedIMRcptTran", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await ProceedTransaction(webparams, "PostPopulateRcptTransaction").ConfigureAwait(false);
                        if (controllerName.Equals("ValidateSN4Duplicates", StringComparison.InvariantCultureIgnoreCase))
                        {
                            webparams.Add("tranCode", ((int)MobileTranCodes.InventoryReceive).ToString());
                            return (T)(object)await ValidateSN4Duplicates(webparams).ConfigureAwait(false);
                        }
                        // Adjustment posting is routed from this area too. It passes the
                        // adjustment populate name, not the receipt one.
                        if (controllerName.Equals("ProceedIMAdjTran", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await ProceedTransaction(webparams, "PostPopulateAdjTransaction").ConfigureAwait(false);
                        break;
                    // InquiryBinLookup and ValidateInquiryBin differ from BinLookup and
                    // ValidateBin only in adding excludeOTWBins=false first. The plain actions
                    // pass along whatever the query carried for that key.
                    case "imrcptbin":
                        if (controllerName.Equals("BinLookup", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await BinLookup(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("InquiryBinLookup", StringComparison.InvariantCultureIgnoreCase))
                        {
                            webparams.Add("excludeOTWBins", "false");
                            return (T)(object)await BinLookup(webparams).ConfigureAwait(false);
                        }
                        if (controllerName.Equals("ValidateBin", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await ValidateBin(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("ValidateInquiryBin", StringComparison.InvariantCultureIgnoreCase))
                        {
                            webparams.Add("excludeOTWBins", "false");
                            return (T)(object)await ValidateBin(webparams).ConfigureAwait(false);
                        }
                        break;
                    // Every action here except GetItems4Alias, BinToLookup and ProceedIMTrxTran
                    // adds tranCode InventoryTransfer before calling its handler.
                    case "imtrx":
                        if (controllerName.Equals("GetItems4Alias", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await GetItems4Alias(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("BinToLookup", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await BinToLookup(webparams).ConfigureAwait(false);
                        // This bin-from lookup is shared with the issue area, which calls the same
                        // handler with a different tranCode.
                        if (controllerName.Equals("BinFromLookup", StringComparison.InvariantCultureIgnoreCase))
                        {
                            webparams.Add("tranCode", ((int)MobileTranCodes.InventoryTransfer).ToString());
                            return (T)(object)await BinFromLookup(webparams).ConfigureAwait(false);
                        }
                        if (controllerName.Equals("ValidateBinTo", StringComparison.InvariantCultureIgnoreCase))
                        {
                            webparams.Add("tranCode", ((int)MobileTranCodes.InventoryTransfer).ToString());
                            return (T)(object)await ValidateBinTo(webparams).ConfigureAwait(false);
                        }
                        if (controllerName.Equals("ValidateBinFrom", StringComparison.InvariantCultureIgnoreCase))
                        {
                            webparams.Add("tranCode", ((int)MobileTranCodes.InventoryTransfer).ToString());
                            return (T)(object)await ValidateBinFrom(webparams).ConfigureAwait(false);
                        }
                        if (controllerName.Equals("ValidateItem", StringComparison.InvariantCultureIgnoreCase))
                        {
                            webparams.Add("tranCode", ((int)MobileTranCodes.InventoryTransfer).ToString());
                            return (T)(object)await ValidateItem(webparams).ConfigureAwait(false);
                        }
                        // LotSnLookup and ValidateLotSerial are also shared with the issue area.
                        // The added tranCode is the only difference between the two routes.
                        if (controllerName.Equals("LotSnLookup", StringComparison.InvariantCultureIgnoreCase))
                        {
                            webparams.Add("tranCode", ((int)MobileTranCodes.InventoryTransfer).ToString());
                            return (T)(object)await LotSnLookup(webparams).ConfigureAwait(false);
                        }
                        if (controllerName.Equals("ValidateLotSerial", StringComparison.InvariantCultureIgnoreCase))
                        {
                            webparams.Add("tranCode", ((int)MobileTranCodes.InventoryTransfer).ToString());
                            return (T)(object)await ValidateLotSerial(webparams).ConfigureAwait(false);
                        }
                        if (controllerName.Equals("BinFromWithAllocationsLookup", StringComparison.InvariantCultureIgnoreCase))
                        {
                            webparams.Add("tranCode", ((int)MobileTranCodes.InventoryTransfer).ToString());
                            return (T)(object)await BinFromWithAllocationsLookup(webparams).ConfigureAwait(false);
                        }
                        if (controllerName.Equals("ValidateBinFromWithAllocations", StringComparison.InvariantCultureIgnoreCase))
                        {
                            webparams.Add("tranCode", ((int)MobileTranCodes.InventoryTransfer).ToString());
                            return (T)(object)await ValidateBinFromWithAllocations(webparams).ConfigureAwait(false);
                        }
                        if (controllerName.Equals("ProceedIMTrxTran", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await ProceedTransaction(webparams, "PostPopulateTrxTransaction").ConfigureAwait(false);
                        break;
                    // The issue area has no bin handlers of its own. BinLookup goes to
                    // BinFromLookup and ValidateBin goes to ValidateBinFrom, and every call except
                    // ProceedIMIssueTran is tagged with InventoryIssue.
                    case "imissue":
                        if (controllerName.Equals("ValidateItem", StringComparison.InvariantCultureIgnoreCase))
                        {
                            webparams.Add("tranCode", ((int)MobileTranCodes.InventoryIssue).ToString());
                            return (T)(object)await ValidateItem(webparams).ConfigureAwait(false);
                        }
                        if (controllerName.Equals("BinLookup", StringComparison.InvariantCultureIgnoreCase))
                        {
                            webparams.Add("tranCode", ((int)MobileTranCodes.InventoryIssue).ToString());
                            return (T)(object)await BinFromLookup(webparams).ConfigureAwait(false);
                        }
                        if (controllerName.Equals("ValidateBin", StringComparison.InvariantCultureIgnoreCase))
                        {
                            webparams.Add("tranCode", ((int)MobileTranCodes.InventoryIssue).ToString());
                            return (T)(object)await ValidateBinFrom(webparams).ConfigureAwait(false);
                        }
                        if (controllerName.Equals("LotSnLookup", StringComparison.InvariantCultureIgnoreCase))
                        {
                            webparams.Add("tranCode", ((int)MobileTranCodes.InventoryIssue).ToString());
                            return (T)(object)await LotSnLookup(webparams).ConfigureAwait(false);
                        }
                        if (controllerName.Equals("ValidateLotSerial", StringComparison.InvariantCultureIgnoreCase))
                        {
                            webparams.Add("tranCode", ((int)MobileTranCodes.InventoryIssue).ToString());
                            return (T)(object)await ValidateLotSerial(webparams).ConfigureAwait(false);
                        }
                        if (controllerName.Equals("ProceedIMIssueTran", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await ProceedTransaction(webparams, "PostPopulateIssueTransaction").ConfigureAwait(false);
                        break;
                    // Only PostFreezePallet in this area receives the request body; the others
                    // work from query parameters alone.
                    case "pallet":
                        if (controllerName.Equals("ValidatePalletType", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await ValidatePalletType(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("ValidatePallet", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await ValidatePalletKind(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("PalletTypeLookup", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await PalletTypeLookup(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("PostFreezePallet", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await PostFreezePallet(webparams, body).ConfigureAwait(false);
                        break;
                    // This is the physical-count area. SN duplicate checks and DeleteLotSnLookup
                    // are tagged with the CountFreezing code before the handler call.
                    case "pcbyitem":
                        if (controllerName.Equals("ValidateItemInFreeze", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await ValidateItemInFreeze(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("GetItemsInFreeze", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await GetItemsInFreeze(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("GetItemsInFreezeByPage", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await GetFreezeItemLookupPaged(webparams).ConfigureAwait(false);
                        // Both populate routines run with the same parameters, one after the
                        // other. The pallet count runs whatever the first result was.
                        if (controllerName.Equals("ProceedPCByItemTran", StringComparison.InvariantCultureIgnoreCase))
                        {
                            ResponseSet ret = await ProceedTransaction(webparams, "PostPopulatePhysCountTransaction").ConfigureAwait(false);
                            var palletRet = await ProceedTransaction(webparams, "PostPopulatePalletCountTransaction").ConfigureAwait(false);

                            // The two results are merged. Counts add, success requires both, and
                            // error texts are joined with no separator. For example, {3, true, ""}
                            // and {2, false, "X"} give {5, false, "X"}.
                            return (T)(object)new ResponseSet()
                            {
                                Int32Value = ret.Int32Value + palletRet.Int32Value,
                                BooleanValue = ret.BooleanValue && palletRet.BooleanValue,
                                ErrorDescription = ret.ErrorDescription + palletRet.ErrorDescription
                            };
                        }
                        if (controllerName.Equals("ValidateLotInFreeze", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await ValidateLotInFreeze(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("ValidateSN4Duplicates", StringComparison.InvariantCultureIgnoreCase))
                        {
                            webparams.Add("tranCode", ((int)MobileTranCodes.CountFreezing).ToString());
                            return (T)(object)await ValidateSN4Duplicates(webparams).ConfigureAwait(false);
                        }
                        if (controllerName.Equals("PalletLookup", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await PalletLookup(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("ValidatePallet", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await ValidatePallet(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("PalletItemLookup", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await PalletItemLookup(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("DeleteLotSnLookup", StringComparison.InvariantCultureIgnoreCase))
                        {
                            webparams.Add("tranCode", ((int)MobileTranCodes.CountFreezing).ToString());
                            return (T)(object)await DeleteLotSnLookup(webparams).ConfigureAwait(false);
                        }
                        // The action name and the handler name differ; the request goes to
                        // TubeTainerValidateBarcode4Duplicates.
                        if (controllerName.Equals("TorviRixValidateBarcode4Duplicates", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await TubeTainerValidateBarcode4Duplicates(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("ValidateCountCardNumber", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await ValidateCountCardNumber(webparams).ConfigureAwait(false);
                        // Both scan-each-item actions share one handler. The third argument is
                        // false here and true for the by-bin action below.
                        if (controllerName.Equals("PostPhysCountScanEachItem", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await PostPhysCountScanEachItem(webparams, body, false).ConfigureAwait(false);
                        if (controllerName.Equals("PostPhysCountByBinScanEachItem", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await PostPhysCountScanEachItem(webparams, body, true).ConfigureAwait(false);
                        break;
                    // Here the action is lower-cased and matched against exact lowercase names. An
                    // action not listed leaves the inner switch and ends at default(T).
                    case "populate":
                        string action = controllerName.ToLower();
                        switch (action)
                        {
                            case "postpopulatephyscounttransaction":
                                return (T)(object)await PostPopulatePhysCountTransaction(webparams, body).ConfigureAwait(false);
                            case "postpopulatepalletcounttransaction":
                                return (T)(object)await PostPopulatePalletCountTransaction(webparams, body).ConfigureAwait(false);
                            case "postpopulatercpttransaction":
                                return (T)(object)await PostPopulateRcptTransaction(webparams, body).ConfigureAwait(false);
                            // createlockingheader and deleteblankheaders report success at once
                            // without calling any handler. postcreatelockheader does call
                            // PostPopulateCreateLockingHeader.
                            case "createlockingheader":
                                return (T)(object)new ResponseSet() { BooleanValue = true };
                            case "postcreatelockheader":
                                return (T)(object)await PostPopulateCreateLockingHeader(webparams, body).ConfigureAwait(false);
                            case "deleteblankheaders":
                                return (T)(object)new ResponseSet() { BooleanValue = true };
                            case "postpopulateshippingtransaction":
                                return (T)(object)await PostPopulateShippingTransaction(webparams, body).ConfigureAwait(false);
                            case "postpopulateinvoicingtransaction":
                                return (T)(object)await PostPopulateInvoicingTransaction(webparams, body).ConfigureAwait(false);
                            case "postpopulatepotransaction":
                                return (T)(object)await PostPopulatePOTransaction(webparams, body).ConfigureAwait(false);
                            case "postobtetorpopulatepotransaction":
                                return (T)(object)await PostObteTorPopulatePOTransaction(webparams, body).ConfigureAwait(false);
                            case "postpopulatetrxtransaction":
                                return (T)(object)await PostPopulateTrxTransaction(webparams, body).ConfigureAwait(false);
                            case "postpopulateplttransfertransaction":
                                return (T)(object)await PostPopulatePltTransferTransaction(webparams, body).ConfigureAwait(false);
                            case "postpopulateadjtransaction":
                                return (T)(object)await PostPopulateAdjTransaction(webparams, body).ConfigureAwait(false);
                            case "postpopulateutiltransaction":
                                return (T)(object)await PostPopulateUtilTransaction(webparams, body).ConfigureAwait(false);
                            case "postpopulateissuetransaction":
                                return (T)(object)await PostPopulateIssueTransaction(webparams, body).ConfigureAwait(false);
                            case "postpopulatesoetransaction":
                                return (T)(object)await PostPopulateSOETransaction(webparams, body).ConfigureAwait(false);
                            case "postpopulatecountcardtransaction":
                                return (T)(object)await PostPopulateCountCardTransaction(webparams, body).ConfigureAwait(false);
                        }
                        break;
                    // GetPrintConfig answers with an empty Lookup<PrintConfig>. The label actions
                    // serialize the body to a JSON string and pass it to PrintLabel. Note that a
                    // null body serializes to "null".
                    case "print":
                        if (controllerName.Equals("GetPrintConfig", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)new Lookup<PrintConfig>();
                        if (controllerName.Equals("PostPrintSOLabelExt", StringComparison.InvariantCultureIgnoreCase))
                        {
                            string param = Newtonsoft.Json.JsonConvert.SerializeObject(body);
                            // Removing "/api/" turns "/api/print/ACME/PostPrintSOLabelExt" into
                            // "print/ACME/PostPrintSOLabelExt". The last argument names the print
                            // data kind: the SO, PO, IT and pallet labels each have one. The
                            // Reborn and NIS PO variants share "POPrintData", and the Reborn IT
                            // variant shares "ITPrintData".
                            return (T)(object)await PrintLabel(uri.LocalPath.Replace("/api/", ""), param, "SOPrintData");
                        }
                        if (controllerName.Equals("PostPrintPOLabelExt", StringComparison.InvariantCultureIgnoreCase))
                        {
                            string param = Newtonsoft.Json.JsonConvert.SerializeObject(body);
                            return (T)(object)await PrintLabel(uri.LocalPath.Replace("/api/", ""), param, "POPrintData");
                        }
                        if (controllerName.Equals("PostRebornPrintPOLabelExt", StringComparison.InvariantCultureIgnoreCase))
                        {
                            string param = Newtonsoft.Json.JsonConvert.SerializeObject(body);
                            return (T)(object)await PrintLabel(uri.LocalPath.Replace("/api/", ""), param, "POPrintData");
                        }
                        if (controllerName.Equals("PostNISPrintPOLabelExt", StringComparison.InvariantCultureIgnoreCase))
                        {
                            string param = Newtonsoft.Json.JsonConvert.SerializeObject(body);
                            return (T)(object)await PrintLabel(uri.LocalPath.Replace("/api/", ""), param, "POPrintData");
                        }
                        if (controllerName.Equals("PostPrintITLabelExt", StringComparison.InvariantCultureIgnoreCase))
                        {
                            string param = Newtonsoft.Json.JsonConvert.SerializeObject(body);
                            return (T)(object)await PrintLabel(uri.LocalPath.Replace("/api/", ""), param, "ITPrintData");
                        }
                        if (controllerName.Equals("PostRebornPrintITLabelExt", StringComparison.InvariantCultureIgnoreCase))
                        {
                            string param = Newtonsoft.Json.JsonConvert.SerializeObject(body);
                            return (T)(object)await PrintLabel(uri.LocalPath.Replace("/api/", ""), param, "ITPrintData");
                        }
                        if (controllerName.Equals("PostPrintPltLabelExt", StringComparison.InvariantCultureIgnoreCase))
                        {
                            string param = Newtonsoft.Json.JsonConvert.SerializeObject(body);
                            return (T)(object)await PrintLabel(uri.LocalPath.Replace("/api/", ""), param, "PltPrintData");
                        }
                        break;
                    // Ping always answers with BooleanValue false, and no handler is called.
                    case "ping":
                        return (T)(object)new ResponseSet() { BooleanValue = false };
                    // Here ValidateItem and ItemLookup go to the alias handlers, not the inventory
                    // ones. GetAllItemsWithAliasZip maps to GetAllItemsWithAlias.
                    case "utilities":
                        if (controllerName.Equals("ValidateAlias", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await ValidateAlias(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("ValidateItem", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await AliasValidateItem(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("ItemLookup", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await AliasItemLookup(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("GetUserTranImportStatus", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await GetUserTranImportStatus(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("GetUserImportStatus", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await GetUserImportStatus(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("GetItemsWithAlias", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await GetItemsWithAlias(webparams).ConfigureAwait(false);
                        if (controllerName.Equals("GetAllItemsWithAliasZip", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await GetAllItemsWithAlias(webparams).ConfigureAwait(false);
                        break;
                    // The logon action returns success directly, without looking at any parameter.
                    case "wmslogin":
                        if (controllerName.Equals("LogonSageUser", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)new ResponseSet { BooleanValue = true };
                        break;
                    case "wavepick":
                        if (controllerName.Equals("GetItemByDeviceID", StringComparison.InvariantCultureIgnoreCase))
                            return (T)(object)await GetItemByDeviceID(webparams).ConfigureAwait(false);
                        break;
                }
                // This is reached when the area is unknown or a branch breaks without a match. For
                // a reference-type T the caller gets null, the same value it gets after an
                // exception.
                return default(T);
            }
            catch (Exception)
            {
                // The exception is discarded, so the caller cannot tell a failed handler, a bad
                // path or a wrong T apart from an unknown route.
                return default(T);
            }
        }
    }
}
