/*
 * Builds the paged employee-number lookup address, with the company code in the path and the
 * filter, page number, page size and transaction code in the query. A null filter is sent as an
 * empty string.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.Utilities;

namespace Evtetro.WMS.Desktop.Services
{
    public sealed class PagedEmployeeNumberLookupUrlBuilder : PagedUriBuilder
    {
        private readonly string _companyCode;
        private readonly string _filter = string.Empty;
        /// <summary>
        /// The 20000 initializer is always overwritten by the constructor's pageSize argument.
        /// </summary>
        private readonly int _pageSize = 20000;
        private readonly int _tranCode;
        private const string PATH_PATT = "api/LaborEntry/{0}/EmployeeNumberLookupPaged";

        public PagedEmployeeNumberLookupUrlBuilder(string webAddres, string companyCode, string filter, int pageSize, int currentPage = -1, int tranCode = -1) : base(webAddres)
        {
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
            _companyCode = companyCode;
            _filter = filter;
            _pageSize = pageSize;
            _tranCode = tranCode;

            // A currentPage of -1, the default, leaves CurrentPage at the value PagedUriBuilder
            // gives it; 0 or higher replaces it.
            if (currentPage > -1)
                CurrentPage = currentPage;
            _path = string.Format(PATH_PATT, _companyCode);
        }

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            parameters.Add("filter", _filter.NullToEmptyString());
            parameters.Add("currentPage", CurrentPage.ToString());
            parameters.Add("pageSize", _pageSize.ToString());
            // The transaction code is sent as a number even when unset, so the default arrives as
            // tranCode=-1.
            parameters.Add("tranCode", _tranCode.ToString());
            return parameters;
        }
    }
}
