/*
 * Builds the address for the labor-entry UpdateLaborTransactionType action, with the company code
 * in the path and the work ticket and employee number as query values, for example
 * "api/LaborEntry/01/UpdateLaborTransactionType". No application module is added.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.Utilities;

namespace Evtetro.WMS.Desktop.Services
{
    public sealed class UpdateLaborTransactionTypeUrlBuilder : UriBuilderBase
    {
        private readonly string _companyCode;
        private readonly string CurrentEmployeeNum;
        private readonly string _workTicket;
        private const string PATH_PATT = "api/LaborEntry/{0}/UpdateLaborTransactionType";

        public UpdateLaborTransactionTypeUrlBuilder(string webAddres, string companyCode, string workTicket, string employeeNum) : base(webAddres)
        {
            // Only the company code is required; the work ticket and employee number may be null
            // or blank here.
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
            _companyCode = companyCode;
            CurrentEmployeeNum = employeeNum;
            _workTicket = workTicket;
            _path = string.Format(PATH_PATT, _companyCode);
        }

        protected override NameValueCollection GetParameters()
        {
            var values = new NameValueCollection
            {
                { "workTicket", _workTicket},
                { "employeeNum",CurrentEmployeeNum }
            };
            return values;
        }
    }
}
