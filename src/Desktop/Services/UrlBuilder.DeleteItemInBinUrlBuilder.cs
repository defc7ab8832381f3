/*
 * Builds the DeleteItemInBin request for an item stored in a specific bin. It sends the item code
 * together with the item's bin and alternate bin.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Services
{
    public class DeleteItemInBinUrlBuilder : DeleteBase
    {
        private const string PATH_PATT = "api/Delete/{0}/DeleteItemInBin";

        #region <<        构造       >>

        public DeleteItemInBinUrlBuilder(string webAddres, string companyCode, string erpCode, string warehouse, DelItemLookupFull item, ExtensionMethod.TransactionCode code)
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
            // DeleteService chooses this builder only when BinLocation is non-empty.
            // AlternateBinLocation is sent even when empty.
            parameters.Add("bin", _item.BinLocation.NullToEmptyString());
            parameters.Add("altbin", _item.AlternateBinLocation.NullToEmptyString());
            return parameters;
        }
    }
}
