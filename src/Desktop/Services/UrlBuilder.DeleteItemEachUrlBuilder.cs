/*
 * Builds the DeleteItemEach request, which removes a single line identified by its detail key.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Services
{
    public class DeleteItemEachUrlBuilder : DeleteBase
    {
        #region <<        构造       >>

        public DeleteItemEachUrlBuilder(string webAddres, string companyCode, string erpCode, string warehouse, DelItemLookupFull item, ExtensionMethod.TransactionCode code)
            : base(webAddres, companyCode, erpCode, warehouse, item, PATH_PATT, code)
        {
        }

        #endregion

        private const string PATH_PATT = "api/Delete/{0}/DeleteItemEach";

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            parameters.Add("warehouseCode", _warehouse);
            parameters.Add("userId", _erpCode);
            parameters.Add("tranCode", ((int)_code).ToString());
            // The detail key is the only line identifier sent; no item code or lot/serial number
            // goes with it.
            parameters.Add("detailKey", _item.DetailKey.NullToEmptyString());
            return parameters;
        }
    }
}
