/*
 * Builds the paged parent item lookup address under the company's MakeToStock route. Through
 * GetParameters, it sends only filter, current page and page size as query values.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.Utilities;

namespace Evtetro.WMS.Desktop.Services
{
    public class PagedParentItemLookupUrlBuilder : PagedUriBuilder
    {
        private const string PATH_PATT = "api/MakeToStock/{0}/ParentItemLookupPaged";

        private readonly string _companyCode = string.Empty;
        private readonly string _filter = string.Empty;
        private readonly int _pageSize = 500;

        public PagedParentItemLookupUrlBuilder(string webAddres, string companyCode, string filter, int pageSize, int currentPage = -1)
            : base(webAddres)
        {
            Assert.True(!string.IsNullOrWhiteSpace(companyCode),"");
            _companyCode = companyCode;
            _filter = filter;
            _pageSize = pageSize;
            // Only a page of zero or more overrides the base CurrentPage; the default of -1 leaves
            // it untouched.
            if (currentPage > -1)
            {
                CurrentPage = currentPage;
            }
            // For example, company "ABC" gives "api/MakeToStock/ABC/ParentItemLookupPaged".
            _path = string.Format(PATH_PATT, _companyCode);
        }

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            parameters.Add("filter", _filter.NullToEmptyString());
            parameters.Add("currentPage", CurrentPage.ToString());
            parameters.Add("pageSize", _pageSize.ToString());
            return parameters;
        }
    }
}
