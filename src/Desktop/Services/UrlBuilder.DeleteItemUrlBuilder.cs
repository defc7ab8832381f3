/*
 * Builds the DeleteItem request, which identifies the line by item code, order number and the
 * item's lot/serial number.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Services
{
    public class DeleteItemUrlBuilder : DeleteBase
    {
        #region <<        构造       >>

        private const string PATH_PATT = "api/Delete/{0}/DeleteItem";
        private readonly string _orderNo;
        public DeleteItemUrlBuilder(string webAddres, string companyCode, string erpCode, string warehouse, DelItemLookupFull item, ExtensionMethod.TransactionCode code, string order = "")
            : base(webAddres, companyCode, erpCode, warehouse, item, PATH_PATT, code)
        {
            // Defaults to an empty string when the caller omits it, and is passed through
            // NullToEmptyString when sent.
            _orderNo = order;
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
            // The key is spelled lotSN here, whereas the lot/serial builders use lotSn.
            parameters.Add("lotSN", _item.LotSerialNo.NullToEmptyString());
            return parameters;
        }
    }
}
