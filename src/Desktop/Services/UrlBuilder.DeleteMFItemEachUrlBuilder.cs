/*
 * Builds the DeleteMFItemEach request, which identifies a line by detail key and adds the item's
 * employee number.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Services
{
    public class DeleteMFItemEachUrlBuilder : DeleteBase
    {
        #region <<        构造       >>

        public DeleteMFItemEachUrlBuilder(string webAddres, string companyCode, string erpCode, string warehouse, DelItemLookupFull item, ExtensionMethod.TransactionCode code)
            : base(webAddres, companyCode, erpCode, warehouse, item, PATH_PATT, code)
        {
        }

        #endregion

        private const string PATH_PATT = "api/Delete/{0}/DeleteMFItemEach";

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            parameters.Add("warehouseCode", _warehouse);
            parameters.Add("userId", _erpCode);
            parameters.Add("tranCode", ((int)_code).ToString());
            parameters.Add("detailKey", _item.DetailKey.NullToEmptyString());
            // The employee number is what this builder adds over DeleteItemEachUrlBuilder.
            // DeleteReviewItem uses this builder only when EmployeeNo is non-empty.
            parameters.Add("employeeNo", _item.EmployeeNo.NullToEmptyString());
            return parameters;
        }
    }
}
