/*
 * Builds the paged inventory item lookup address for a company's parts usage endpoint. The
 * constructor fixes the route from the company code and keeps the filter, page size and
 * negative-quantity switch. GetParameters turns these into query pairs for the base
 * PagedUriBuilder; no warehouse is sent.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.Utilities;

namespace Evtetro.WMS.Desktop.Services
{
    public class PagedPUSInventoryItemLookupUrlBuilder : PagedUriBuilder
    {
        private const string PATH_PATT = "api/PartsUsage/{0}/InventoryItemLookupPaged";

        private readonly string _companyCode = string.Empty;
        private readonly string _filter = string.Empty;
        private readonly int _pageSize = 500;

        private readonly bool _excludeNegQtyOnHand = false;
        public PagedPUSInventoryItemLookupUrlBuilder(string webAddres, string companyCode, string filter, int pageSize, int currentPage = -1, bool excludeNegQtyOnHand = false)
            : base(webAddres)
        {
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
            _companyCode = companyCode;
            
            _filter = filter;
            _pageSize = pageSize;
            _excludeNegQtyOnHand = excludeNegQtyOnHand;
            
            // A negative page keeps the base builder's own CurrentPage instead of overriding it.
            if (currentPage > -1)
            {
                CurrentPage = currentPage;
            }
            _path = string.Format(PATH_PATT, _companyCode);
        }

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            parameters.Add("filter", _filter.NullToEmptyString());
            parameters.Add("currentPage", CurrentPage.ToString());
            parameters.Add("pageSize", _pageSize.ToString());
            // Sent as lowercase "true" or "false", since bool.ToString gives "True" or "False".
            parameters.Add("excludeNegQtyOnHand", _excludeNegQtyOnHand.ToString().ToLower());
            return parameters;
        }
    }
}
