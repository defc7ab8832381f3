/*
 * Builds the DeleteDisAsmPalletRecord request, which identifies the record by the item's header
 * key.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Services
{
    /// <summary>
    /// 删除拆货打包项目记录
    /// </summary>
    public class DeleteDisAsmPalletUrlBuilder : DeleteBase
    {
        private const string PATH_PATT = "api/Delete/{0}/DeleteDisAsmPalletRecord";

        #region <<        Construction        >>
        public DeleteDisAsmPalletUrlBuilder(string webAddres, string companyCode, string erpCode, string warehouse, DelItemLookupFull item, ExtensionMethod.TransactionCode code)
            : base(webAddres, companyCode, erpCode, warehouse, item, PATH_PATT, code)
        {
        }

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            parameters.Add("warehouseCode", _warehouse);
            parameters.Add("userId", _erpCode);
            // The header key is the only record identifier sent, and it is added without
            // NullToEmptyString. No tranCode parameter is sent, although the code is passed to the
            // base.
            parameters.Add("headerKey", _item.HeaderKey);
            return parameters;
        }
        #endregion
    }
}
