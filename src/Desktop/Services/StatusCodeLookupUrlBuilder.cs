/*
 * Builds the status-code lookup address with the company code in the path and only the filter in
 * the query, for example "api/LaborEntry/01/StatusCodeLookup". Unlike the department and employee
 * lookups, no application module is sent.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.Utilities;


namespace Evtetro.WMS.Desktop.Services
{
    public sealed class StatusCodeLookupUrlBuilder : UriBuilderBase
    {
        private readonly string _companyCode;
        private readonly string _filter;
        private const string PATH_PATT = "api/LaborEntry/{0}/StatusCodeLookup";

        public StatusCodeLookupUrlBuilder(string webAddres, string companyCode, string filter) : base(webAddres)
        {
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
            _companyCode = companyCode;
            _filter = filter;

            _path = string.Format(PATH_PATT, _companyCode);
        }
        protected override NameValueCollection GetParameters()
        {
            return new NameValueCollection { { "filter", _filter } };

        }
    }
}
