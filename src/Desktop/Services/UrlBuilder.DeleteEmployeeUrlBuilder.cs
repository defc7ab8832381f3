/*
 * Builds the DeleteMFRecord request for an employee labor entry from the DelEmployeeLookup stored
 * by DeleteBase.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Services
{
    /// <summary>
    /// 删除员工登出记录
    /// </summary>
    public class DeleteEmployeeUrlBuilder : DeleteBase
    {
        private const string PATH_PATT = "api/Delete/{0}/DeleteMFRecord";

        #region <<        Construction        >>
        public DeleteEmployeeUrlBuilder(string webAddres, string companyCode, string userID, DelEmployeeLookup employee, ExtensionMethod.TransactionCode tranCode)
            : base(webAddres, companyCode, userID, employee, PATH_PATT, tranCode)
        {
        }
        #endregion

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            // Uses the employee-constructor fields: _erpCode holds the user ID passed in, and both
            // keys come from CurrentEmployee. _item and _warehouse are not set on this path.
            parameters.Add("userID", _erpCode);
            parameters.Add("tranCode", ((int)_code).ToString());
            parameters.Add("headerKey", CurrentEmployee.HeaderKey.NullToEmptyString());
            parameters.Add("detailKey", CurrentEmployee.DetailKey.NullToEmptyString());
            return parameters;
        }
    }
}
