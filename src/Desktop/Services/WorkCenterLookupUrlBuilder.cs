/*
 * Builds the work-center lookup URL. The constructor rejects a blank company code and formats it
 * into the path, and GetParameters supplies the filter as the only query value.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.Utilities;

namespace Evtetro.WMS.Desktop.Services
{
    /// <summary>
    /// e.g. http://localhost/api/LaborEntry/{company}/WorkCenterLookup
    /// </summary>
    public sealed class WorkCenterLookupUrlBuilder : UriBuilderBase
    {
        private const string PATH_PATT = "api/LaborEntry/{0}/WorkCenterLookup";

        private readonly string _companyCode;
        private readonly string _filter = string.Empty;

        public WorkCenterLookupUrlBuilder(string webAddres, string companyCode, string filter) : base(webAddres)
        {
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "One of the params is invalid.");
            _companyCode = companyCode;
            _filter = filter;
            // For example, company C1 gives api/LaborEntry/C1/WorkCenterLookup.
            _path = string.Format(PATH_PATT, _companyCode);
        }

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();

            // The filter is added as given, including null, with no conversion to an empty string.
            parameters.Add("filter", _filter);

            return parameters;
        }
    }
}
