/*
 * Builds the department lookup address, with the company code in the path and the filter and
 * current company's application module in the query, for example
 * "api/LaborEntry/01/DepartmentLookup" for company "01".
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.Utilities;

namespace Evtetro.WMS.Desktop.Services
{
    public sealed class DepartmentLookupUrlBuilder : UriBuilderBase
    {
        private readonly string _companyCode;
        private readonly string _filter;
        private const string PATH_PATT = "api/LaborEntry/{0}/DepartmentLookup";

        public DepartmentLookupUrlBuilder(string webAddres, string companyCode, string filter) : base(webAddres)
        {
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
            _companyCode = companyCode;
            _filter = filter;

            _path = string.Format(PATH_PATT, _companyCode);
        }
        protected override NameValueCollection GetParameters()
        {
            // appModule is read from DeviceSettings when parameters are built, not when the
            // builder is constructed.
            var values = new NameValueCollection
            {
                { "filter", _filter },
                { "appModule", DeviceSettings.CurrentCompany.ApplicationModule.ToString()}
                
            };
            return values;
        }
    }
}
