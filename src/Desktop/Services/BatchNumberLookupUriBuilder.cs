/*
 * Builds the batch-number lookup address for one employee. Unlike the company-scoped lookups, the
 * path is fixed, and the company code travels as a query value next to the employee record and the
 * current company's application module.
 */
using Evtetro.WMS.Desktop.Utilities;
using System.Collections.Specialized;

namespace Evtetro.WMS.Desktop.Services
{
    public class BatchNumberLookupUriBuilder : UriBuilderBase
    {
        private readonly string _companyCode;
        private readonly string _employee;

        private const string PATH = "api/LaborEntry/GetBatchLookup";

        public BatchNumberLookupUriBuilder(string webAddres, string companyCode, string employee) : base(webAddres)
        {
            // Both the company code and the employee are required to be non-blank before the path
            // is set.
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
            Assert.True(!string.IsNullOrWhiteSpace(employee), "");
            _companyCode = companyCode;
            _employee = employee;
            _path = PATH;
        }

        protected override NameValueCollection GetParameters()
        {
            // appModule is read from DeviceSettings each time parameters are built, so it reflects
            // the company current at request time, not at construction.
            var values = new NameValueCollection
            {
                { "companyCode", _companyCode},
                { "employeeRecord", _employee},
                {"appModule" , DeviceSettings.CurrentCompany.ApplicationModule.ToString()}
            };
            return values;
        }
    }
}
