using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Services
{
    /// <summary>
    /// DeleteService uses this bin-level delete only when the warehouse is multi-bin.
    /// </summary>
    public class DeleteItemInBinUrlBuilder : DeleteBase
    {
        private const string PATH_PATT = "api/Delete/{0}/DeleteItemInBin";

        #region <<        构造       >>

        public DeleteItemInBinUrlBuilder(string webAddres, string companyCode, string erpCode, string warehouse, DelItemLookupFull item, ExtensionMethod.TransactionCode code)
            : base(webAddres, companyCode, erpCode, warehouse, item, PATH_PATT, code)
        {
        }
        #endregion
    }
}
