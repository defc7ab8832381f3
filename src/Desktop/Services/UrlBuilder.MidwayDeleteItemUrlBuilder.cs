/*
 * Builds a DeleteItem request on the same path as DeleteItemUrlBuilder, but takes the lot/serial
 * value from a separate serialNo argument.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Services
{
    public class MidwayDeleteItemUrlBuilder : DeleteBase
    {
        #region <<        构造       >>

        private const string PATH_PATT = "api/Delete/{0}/DeleteItem";
        private readonly string _orderNo;
        private readonly string _serialNo;
        public MidwayDeleteItemUrlBuilder(string webAddres, string companyCode, string erpCode, string warehouse, DelItemLookupFull item, ExtensionMethod.TransactionCode code, string order, string serialNo)
            : base(webAddres, companyCode, erpCode, warehouse, item, PATH_PATT, code)
        {
            _orderNo = order;
            _serialNo = serialNo;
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
            // serialNo is sent under lotSN, the key DeleteItemUrlBuilder fills from the item, so
            // the item's own LotSerialNo is not sent.
            parameters.Add("lotSN", _serialNo.NullToEmptyString());
            return parameters;
        }
    }
}
