/*
 * Builds the employee-number validation address, choosing the API area from the transaction code
 * so the same ValidateEmployeeNumber action is reached under PartsUsage, LaborEntry, MakeToStock
 * or TimeCard. The employee record and current application module always go in the query. The
 * current user code is added only for TimeCard and LaborTracking.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Utilities;

namespace Evtetro.WMS.Desktop.Services
{
    public sealed class EmployeeNumberValidationUrlBuilder : UriBuilderBase
    {
        private readonly string _companyCode;
        private readonly string _currentEmployeeRecord;
        private readonly ExtensionMethod.TransactionCode _tranCode;
        private const string PATH_PATT = "api/{0}/{1}/ValidateEmployeeNumber";

        public EmployeeNumberValidationUrlBuilder(string webAddres, string companyCode, string employeeRecord, ExtensionMethod.TransactionCode tranCode) : base(webAddres)
        {
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
            _companyCode = companyCode;
            _currentEmployeeRecord = employeeRecord;
            _tranCode = tranCode;

            // The transaction code maps to the first path segment; for TimeCard and company "01"
            // the path is "api/TimeCard/01/ValidateEmployeeNumber". Codes other than the four
            // listed leave _path unassigned by this constructor.
            switch (_tranCode)
            {
                    case ExtensionMethod.TransactionCode.PartsUsage:
                        _path = string.Format(PATH_PATT,"PartsUsage", _companyCode);
                        break;
                    case ExtensionMethod.TransactionCode.LaborTracking:
                        _path = string.Format(PATH_PATT,"LaborEntry", _companyCode);
                        break;
                    case ExtensionMethod.TransactionCode.MakeToStock:
                        _path = string.Format(PATH_PATT,"MakeToStock", _companyCode);
                        break;
                    case ExtensionMethod.TransactionCode.TimeCard:
                        _path = string.Format(PATH_PATT,"TimeCard", _companyCode);
                        break;

            }
        }

        protected override NameValueCollection GetParameters()
        {
            var values = new NameValueCollection
            {
                { "employeeRecord", _currentEmployeeRecord },
                {"appModule" , DeviceSettings.CurrentCompany.ApplicationModule.ToString()}
            };
            // userID is read from DeviceSettings.CurrentUser at parameter-building time and sent
            // only for TimeCard and LaborTracking; the other codes send just the employee record
            // and module.
            if (_tranCode == ExtensionMethod.TransactionCode.TimeCard || _tranCode == ExtensionMethod.TransactionCode.LaborTracking)
                values.Add("userID", DeviceSettings.CurrentUser.UserCode);
            return values;
        }
    }
}
