/*
 * Builds the DeleteComponentItem request for a component line. It sends the warehouse, user, item
 * code, numeric transaction code, bill number and revision.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Services
{
    public class DeleteComponentUrlBuilder : DeleteBase
    {
        #region <<        构造       >>

        public DeleteComponentUrlBuilder(string webAddres, string companyCode, string erpCode, string warehouse, DelItemLookupFull item, ExtensionMethod.TransactionCode code, string billNo, string revision)
            : base(webAddres, companyCode, erpCode, warehouse, item, PATH_PATT, code)
        {
            // Both values are stored as given and are passed through NullToEmptyString only when
            // GetParameters runs.
            _billNo = billNo;
            _revision = revision;
        }

        #endregion

        #region <<        局部变量        >>

        private const string PATH_PATT = "api/Delete/{0}/DeleteComponentItem";
        private readonly string _billNo;
        private readonly string _revision;
        #endregion

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            parameters.Add("warehouseCode", _warehouse);
            parameters.Add("userId", _erpCode);
            parameters.Add("itemCode", _item.ItemCode.NullToEmptyString());
            // The enum is sent as its underlying integer; for example, a code whose value is 3 is
            // sent as "3".
            parameters.Add("tranCode", ((int)_code).ToString());
            parameters.Add("billNo", _billNo.NullToEmptyString());
            parameters.Add("revision", _revision.NullToEmptyString());
            return parameters;
        }
    }
}
