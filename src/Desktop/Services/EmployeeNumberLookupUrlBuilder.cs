/*
 * Builds the unpaged employee-number lookup address, with the company code in the path and the
 * filter and current company's application module in the query, for example
 * "api/LaborEntry/01/EmployeeNumberLookup" for company "01".
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.Utilities;

namespace Evtetro.WMS.Desktop.Services
{
    public sealed class EmployeeNumberLookupUrlBuilder : UriBuilderBase
    {
        private readonly string _companyCode;
        private readonly string _filter;
        private const string PATH_PATT = "api/LaborEntry/{0}/EmployeeNumberLookup";

        public EmployeeNumberLookupUrlBuilder(string webAddres, string companyCode, string filter) : base(webAddres)
        {
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
            _companyCode = companyCode;
            _filter = filter;

            _path = string.Format(PATH_PATT, _companyCode);
        }
        protected override NameValueCollection GetParameters()
        {
            // No page or size values are added here; PagedEmployeeNumberLookupUrlBuilder is the
            // variant that sends them.
            var values = new NameValueCollection
            {
                { "filter", _filter },
                { "appModule", DeviceSettings.CurrentCompany.ApplicationModule.ToString()}
                
            };
            return values;
        }
    }
}
