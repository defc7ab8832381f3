/*
 * Builds the DeleteMFLotSerial request. It sends the item code, the item's work ticket number and
 * its lot/serial number.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Services
{
    public class DeleteMFLotSerialUrlBuilder : DeleteBase
    {
        #region <<        构造       >>

        private const string PATH_PATT = "api/Delete/{0}/DeleteMFLotSerial";
        private readonly string _orderNo;
        public DeleteMFLotSerialUrlBuilder(string webAddres, string companyCode, string erpCode, string warehouse, DelItemLookupFull item, ExtensionMethod.TransactionCode code)
            : base(webAddres, companyCode, erpCode, warehouse, item, PATH_PATT, code)
        {
        }

        #endregion

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            parameters.Add("warehouseCode", _warehouse);
            parameters.Add("userId", _erpCode);
            parameters.Add("itemCode", _item.ItemCode.NullToEmptyString());
            parameters.Add("tranCode", ((int)_code).ToString());
            // The work ticket number takes the place of the order number that
            // DeleteLotSerialUrlBuilder sends.
            parameters.Add("workTicket", _item.WorkTicketNo.NullToEmptyString());
            parameters.Add("lotSn", _item.LotSerialNo.NullToEmptyString());
            return parameters;
        }
    }
}
