/*
 * Sends delete requests for warehouse records to a REST API and returns the server's ResponseSet.
 * Each public method picks one DeleteBase subclass from the record's fields and the transaction
 * code. It fills that builder with the base address and the company, user and warehouse codes,
 * sets TIMEOUT_MS and awaits GetResponseAsync with compression always requested. A response whose
 * transport completed with content is deserialized into ResponseSet. Otherwise the method returns
 * a fresh ResponseSet, and some methods copy the RestSharp error message into it. Company, user
 * and warehouse come from the static DeviceSettings, either always or as a fallback, so callers
 * that rely on those values need them set first.
 */
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Utilities;
using RestSharp;

namespace Evtetro.WMS.Desktop.Services
{
    /// <summary>
    /// Keeps no state of its own. It reads BaseAddress and writes TIMEOUT_MS on the base class, so
    /// every request made through one instance shares those members.
    /// </summary>
    public class DeleteService : RestSharpServiceBase
    {
        #region <<        construction        >>

        public DeleteService()
        {
        }

        #endregion

        #region <<        Async Methods        >>
        /// <summary>
        /// Deletes one per-unit line by its detail key. Company, user and warehouse always come
        /// from DeviceSettings, whatever codes the item carries. When the transport fails or the
        /// content is null, the returned ResponseSet is a new one with no ErrorDescription set.
        /// </summary>
        public async Task<ResponseSet> DeleteItemEach(DelItemLookupFull item, ExtensionMethod.TransactionCode code)
        {
            var result = new ResponseSet();
            var builder = new DeleteItemEachUrlBuilder(BaseAddress, DeviceSettings.CurrentCompany.ERPCode, DeviceSettings.CurrentUser.UserCode ,DeviceSettings.CurrentWarehouseCode, item, code);
            // Every method here writes 50000 to this instance member right before its request
            // rather than relying on an earlier assignment.
            TIMEOUT_MS = 50000;
            var response = await GetResponseAsync(builder, CompressionRequestMode.Always);
            // RestSharp reports Completed whenever an HTTP response arrived, including error
            // statuses. An error body that deserializes into ResponseSet is therefore returned as
            // the result.
            if (response.ResponseStatus == ResponseStatus.Completed && response.Content != null)
            {
                // A null deserialization result leaves the empty ResponseSet created above in
                // place.
                var responseSet = new RestSharp.Serialization.Json.JsonDeserializer().Deserialize<ResponseSet>(response);
                if (responseSet != null)
                {
                    result = responseSet;
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes a reviewed line and chooses the endpoint by which identifying field the item
        /// carries. The checks run in order: lot/serial number, then detail key, then bin (only in
        /// a multi-bin warehouse), then shipping pallet, then plain item. Company comes from the
        /// item, and the user from item.UserId or else the current user. Example: an item with
        /// LotSerialNo "L1" and code MakeToStock first builds DeleteLotSerialUrlBuilder, then
        /// replaces it with DeleteMFLotSerialUrlBuilder, which sends no order number.
        /// </summary>
        public async Task<ResponseSet> DeleteReviewItem(DelItemLookupFull item, ExtensionMethod.TransactionCode code, string order = "", Warehouse whse = null, string palletID = "")
        {
            UriBuilderBase builder = null;
            // The warehouse is the whse argument when one is given; otherwise it is a new
            // Warehouse carrying only the item's WarehouseCode.
            var warehouse = whse ?? new Warehouse() { ERPCode = item.WarehouseCode } ?? DeviceSettings.CurrentWarehouse;
            // For inventory transfers the item's ToWarehouseCode replaces the warehouse chosen
            // above, even when whse was passed in.
            if (code == ExtensionMethod.TransactionCode.InventoryTransfers)
            {
                warehouse = new Warehouse() { ERPCode = item.ToWarehouseCode } ?? DeviceSettings.CurrentWarehouseTo;
            }

            var result = new ResponseSet();
            if (!string.IsNullOrEmpty(item.LotSerialNo))
            {
                builder = new DeleteLotSerialUrlBuilder(BaseAddress, item.CompanyCode, item.UserId ?? DeviceSettings.CurrentUser.UserCode, warehouse.ERPCode, item, code, order);

                // MakeToStock swaps in the MF lot/serial endpoint, which receives no order
                // argument.
                if (code == ExtensionMethod.TransactionCode.MakeToStock)
                {
                    builder = new DeleteMFLotSerialUrlBuilder(BaseAddress, item.CompanyCode, item.UserId ?? DeviceSettings.CurrentUser.UserCode, warehouse.ERPCode, item, code);
                }
            }
            else if (!string.IsNullOrEmpty(item.DetailKey))
            {
                builder = new DeleteItemEachUrlBuilder(BaseAddress, item.CompanyCode, item.UserId ?? DeviceSettings.CurrentUser.UserCode, warehouse.ERPCode, item, code);
                // The MF each-endpoint is used only when the item also has an employee number. A
                // MakeToStock item without one keeps DeleteItemEachUrlBuilder.
                if (code == ExtensionMethod.TransactionCode.MakeToStock && !item.EmployeeNo.IsNullOrEmpty())
                {
                    builder = new DeleteMFItemEachUrlBuilder(BaseAddress, item.CompanyCode, item.UserId ?? DeviceSettings.CurrentUser.UserCode, warehouse.ERPCode, item, code);
                }
            }
            else if (!string.IsNullOrEmpty(item.BinLocation) && warehouse.IsMultiBin)
            {
                // Reached only when the item has neither a lot/serial number nor a detail key.
                // IsMultiBin is read from the Warehouse chosen above.
                builder = new DeleteItemInBinUrlBuilder(BaseAddress, item.CompanyCode, item.UserId ?? DeviceSettings.CurrentUser.UserCode, warehouse.ERPCode, item, code);
            }
            else if (code == ExtensionMethod.TransactionCode.Shipping && !string.IsNullOrEmpty(order) && !string.IsNullOrEmpty(palletID))
            {
                // This path lives under api/Shipping rather than api/Delete. Both order and
                // palletID are non-empty when it is reached.
                builder = new DeleteShippingPalletUrlBuilder(BaseAddress, item.CompanyCode, item.UserId ?? DeviceSettings.CurrentUser.UserCode, warehouse.ERPCode, item, code,order, palletID);
            }
            else
            {
                // Covers every remaining case, including Shipping calls that lack an order or a
                // palletID.
                builder = new DeleteItemUrlBuilder(BaseAddress, item.CompanyCode, item.UserId ?? DeviceSettings.CurrentUser.UserCode, warehouse.ERPCode, item, code, order);
                if (code == ExtensionMethod.TransactionCode.MakeToStock)
                {
                    // As in the lot/serial branch, MakeToStock replaces the plain builder, and the
                    // order argument is not passed on.
                    builder = new DeleteMFItemUrlBuilder(BaseAddress, item.CompanyCode, item.UserId ?? DeviceSettings.CurrentUser.UserCode, warehouse.ERPCode, item, code);
                }
            }
            TIMEOUT_MS = 50000;
            var response = await GetResponseAsync(builder, CompressionRequestMode.Always);
            if (response.ResponseStatus == ResponseStatus.Completed && response.Content != null)
            {
                var responseSet = new RestSharp.Serialization.Json.JsonDeserializer().Deserialize<ResponseSet>(response);
                if (responseSet != null)
                {
                    result = responseSet;
                }
            }
            else
            {
                // A completed response with null Content also lands here, not only a transport
                // failure.
                result.ErrorDescription = response.ErrorMessage;
            }

            return result;
        }

        /// <summary>
        /// Deletes a put-away line by checking the lot/serial number, then the detail key. If
        /// neither is set it uses the in-bin builder without consulting IsMultiBin. Source and
        /// destination warehouses and both bins come from the item; listNo and the optional pallet
        /// fields pass through as given.
        /// </summary>
        public async Task<ResponseSet> DeletePutAwayReviewItem(DelItemLookupFull item, ExtensionMethod.TransactionCode code, string listNo, string palletID = "", string palletType = "")
        {
            UriBuilderBase builder = null;
            var result = new ResponseSet();
            if (!string.IsNullOrEmpty(item.LotSerialNo))
            {
                builder = new DeletePutAwayLotSerialUrlBuilder(BaseAddress, item.CompanyCode, item.UserId ?? DeviceSettings.CurrentUser.UserCode, item.WarehouseCode, item, code, listNo, item.ToWarehouseCode, item.BinLocation, item.AlternateBinLocation, palletID, palletType);
            }
            else if (!string.IsNullOrEmpty(item.DetailKey))
            {
                builder = new DeletePutAwayItemEachUrlBuilder(BaseAddress, item.CompanyCode, item.UserId ?? DeviceSettings.CurrentUser.UserCode, item.WarehouseCode, item, code, listNo, item.ToWarehouseCode, item.BinLocation, item.AlternateBinLocation, palletID, palletType);
            }
            else
            {
                builder = new DeletePutAwayItemInBinUrlBuilder(BaseAddress, item.CompanyCode, item.UserId ?? DeviceSettings.CurrentUser.UserCode, item.WarehouseCode, item, code, listNo, item.ToWarehouseCode, item.BinLocation, item.AlternateBinLocation, palletID, palletType);
            }
            TIMEOUT_MS = 50000;
            var response = await GetResponseAsync(builder, CompressionRequestMode.Always);
            if (response.ResponseStatus == ResponseStatus.Completed && response.Content != null)
            {
                var responseSet = new RestSharp.Serialization.Json.JsonDeserializer().Deserialize<ResponseSet>(response);
                if (responseSet != null)
                {
                    result = responseSet;
                }
            }
            else
            {
                result.ErrorDescription = response.ErrorMessage;
            }

            return result;
        }

        #region <<        Inventory Remove        >>

        /// <summary>
        /// Deletes a component line for inventory removal. It checks the detail key before the
        /// lot/serial number, so an item carrying both goes to DeleteItemEachUrlBuilder. Company
        /// and user always come from DeviceSettings, and billNo serves as the order number for the
        /// lot/serial endpoint.
        /// </summary>
        public async Task<ResponseSet> DeleteReviewComponent(DelItemLookupFull item, ExtensionMethod.TransactionCode code, string billNo, string revision, Warehouse whse = null)
        {
            UriBuilderBase builder = null;
            // Falls back to the current warehouse when whse is null; the IsMultiBin check below
            // reads this choice.
            var warehouse = whse ?? DeviceSettings.CurrentWarehouse;
            var result = new ResponseSet();
            if (!string.IsNullOrEmpty(item.DetailKey))
            {
                builder = new DeleteItemEachUrlBuilder(BaseAddress, DeviceSettings.CurrentCompany.ERPCode, DeviceSettings.CurrentUser.UserCode, warehouse.ERPCode, item, code);
            }
            else if (!string.IsNullOrEmpty(item.LotSerialNo))
            {
                builder = new DeleteLotSerialUrlBuilder(BaseAddress, DeviceSettings.CurrentCompany.ERPCode, DeviceSettings.CurrentUser.UserCode, warehouse.ERPCode, item, code, billNo);
            }
            else if (!string.IsNullOrEmpty(item.BinLocation) && warehouse.IsMultiBin)
            {
                builder = new DeleteItemInBinUrlBuilder(BaseAddress, DeviceSettings.CurrentCompany.ERPCode, DeviceSettings.CurrentUser.UserCode, warehouse.ERPCode, item, code);
            }
            else
            {
                // Only this fallback sends billNo and revision.
                builder = new DeleteComponentUrlBuilder(BaseAddress, DeviceSettings.CurrentCompany.ERPCode, DeviceSettings.CurrentUser.UserCode, warehouse.ERPCode, item, code, billNo, revision);
            }
            TIMEOUT_MS = 50000;
            var response = await GetResponseAsync(builder, CompressionRequestMode.Always);
            if (response.ResponseStatus == ResponseStatus.Completed && response.Content != null)
            {
                var responseSet = new RestSharp.Serialization.Json.JsonDeserializer().Deserialize<ResponseSet>(response);
                if (responseSet != null)
                {
                    result = responseSet;
                }
            }
            else
            {
                result.ErrorDescription = response.ErrorMessage;
            }

            return result;
        }

        /// <summary>
        /// Deletes a disassembly pallet record by the item's header key, always in the current
        /// company, user and warehouse.
        /// </summary>
        public async Task<ResponseSet> DeleteDisAsmPallet(DelItemLookupFull item, ExtensionMethod.TransactionCode code)
        {
            var result = new ResponseSet();
            var builder = new DeleteDisAsmPalletUrlBuilder(BaseAddress, DeviceSettings.CurrentCompany.ERPCode, DeviceSettings.CurrentUser.UserCode, DeviceSettings.CurrentWarehouseCode, item, code);
            TIMEOUT_MS = 50000;
            var response = await GetResponseAsync(builder, CompressionRequestMode.Always);
            if (response.ResponseStatus == ResponseStatus.Completed && response.Content != null)
            {
                var responseSet = new RestSharp.Serialization.Json.JsonDeserializer().Deserialize<ResponseSet>(response);
                if (responseSet != null)
                {
                    result = responseSet;
                }
            }

            return result;
        }

        #endregion

        #region <<        LaborTracking        >>

        /// <summary>
        /// Deletes an employee labor record. The user ID comes from the employee lookup rather than
        /// DeviceSettings, and no warehouse is involved.
        /// </summary>
        public async Task<ResponseSet> DeleteEmployeeRecord(DelEmployeeLookup employee, ExtensionMethod.TransactionCode code)
        {
            var result = new ResponseSet();
            var builder = new DeleteEmployeeUrlBuilder(BaseAddress, DeviceSettings.CurrentCompany.ERPCode, employee.UserId, employee, code);
            TIMEOUT_MS = 50000;
            var response = await GetResponseAsync(builder, CompressionRequestMode.Always);
            if (response.ResponseStatus == ResponseStatus.Completed && response.Content != null)
            {
                var responseSet = new RestSharp.Serialization.Json.JsonDeserializer().Deserialize<ResponseSet>(response);
                if (responseSet != null)
                {
                    result = responseSet;
                }
            }

            return result;
        }

        #endregion

        #region <<        LaborTracking        >>

        /// <summary>
        /// Deletes a work-ticket record under the LaborTracking transaction code. The request uses
        /// the same DeleteMFRecord path as DeleteEmployeeRecord.
        /// </summary>
        public async Task<ResponseSet> DeleteWorkTicketRecord(DelWorkTicketLookup workTicket)
        {
            var result = new ResponseSet();
            var builder = new DeleteWorkTicketUrlBuilder(BaseAddress, DeviceSettings.CurrentCompany.ERPCode, workTicket.UserID, workTicket, ExtensionMethod.TransactionCode.LaborTracking);
            TIMEOUT_MS = 50000;
            var response = await GetResponseAsync(builder, CompressionRequestMode.Always);
            if (response.ResponseStatus == ResponseStatus.Completed && response.Content != null)
            {
                var responseSet = new RestSharp.Serialization.Json.JsonDeserializer().Deserialize<ResponseSet>(response);
                if (responseSet != null)
                {
                    result = responseSet;
                }
            }

            return result;
        }

        /// <summary>
        /// Identical to DeleteWorkTicketRecord except that the transaction code sent is
        /// StatusUpdate.
        /// </summary>
        public async Task<ResponseSet> DeleteSUWorkTicketRecord(DelWorkTicketLookup workTicket)
        {
            var result = new ResponseSet();
            var builder = new DeleteWorkTicketUrlBuilder(BaseAddress, DeviceSettings.CurrentCompany.ERPCode, workTicket.UserID, workTicket, ExtensionMethod.TransactionCode.StatusUpdate);
            TIMEOUT_MS = 50000;
            var response = await GetResponseAsync(builder, CompressionRequestMode.Always);
            if (response.ResponseStatus == ResponseStatus.Completed && response.Content != null)
            {
                var responseSet = new RestSharp.Serialization.Json.JsonDeserializer().Deserialize<ResponseSet>(response);
                if (responseSet != null)
                {
                    result = responseSet;
                }
            }

            return result;
        }

        #endregion
        #region <<        Midway Functons        >>

        /// <summary>
        /// Deletes a line through the same DeleteItem path as DeleteItemUrlBuilder, but sends
        /// serialNo as the lot/serial value. Warehouse, company and user always come from
        /// DeviceSettings. On failure the RestSharp error message is copied into the result.
        /// </summary>
        public async Task<ResponseSet> MIDWAY_DeleteReviewItem(DelItemLookupFull item, ExtensionMethod.TransactionCode code, string order, string serialNo)
        {
            UriBuilderBase builder = null;
            var warehouse = DeviceSettings.CurrentWarehouse;
            var result = new ResponseSet();
            builder = new MidwayDeleteItemUrlBuilder(BaseAddress, DeviceSettings.CurrentCompany.ERPCode, DeviceSettings.CurrentUser.UserCode, warehouse.ERPCode, item, code, order, serialNo);
            TIMEOUT_MS = 50000;
            var response = await GetResponseAsync(builder, CompressionRequestMode.Always);
            if (response.ResponseStatus == ResponseStatus.Completed && response.Content != null)
            {
                var responseSet = new RestSharp.Serialization.Json.JsonDeserializer().Deserialize<ResponseSet>(response);
                if (responseSet != null)
                {
                    result = responseSet;
                }
            }
            else
            {
                result.ErrorDescription = response.ErrorMessage;
            }

            return result;
        }
        #endregion
        #endregion
    }
}
