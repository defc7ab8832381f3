/*
 * Builds the DeleteLotSerial request. It sends the item code, the order number and the item's
 * lot/serial number under lotSn.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Services
{
    public class DeleteLotSerialUrlBuilder : DeleteBase
    {
        #region <<        构造       >>

        private const string PATH_PATT = "api/Delete/{0}/DeleteLotSerial";
        private readonly string _orderNo;
        public DeleteLotSerialUrlBuilder(string webAddres, string companyCode, string erpCode, string warehouse, DelItemLookupFull item, ExtensionMethod.TransactionCode code, string orderNo)
            : base(webAddres, companyCode, erpCode, warehouse, item, PATH_PATT, code)
        {
            // DeleteReviewItem passes its order argument here, and DeleteReviewComponent passes
            // its billNo.
            _orderNo = orderNo;
        }

        #endregion

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            parameters.Add("warehouseCode", _warehouse);
            parameters.Add("userId", _erpCode);
            parameters.Add("itemCode", _item.ItemCode.NullToEmptyString());
            parameters.Add("tranCode", ((int)_code).ToString());
            parameters.Add("orderNo", _orderNo.NullToEmptyString());
            parameters.Add("lotSn", _item.LotSerialNo.NullToEmptyString());
            return parameters;
        }
    }
}
