/*
 * Holds the URI builders for the paged item lookup endpoints: the general receipt-item lookup and
 * four SkyLine truck load and unload variants. Each constructor requires a company code, embeds it
 * in its route pattern and stores the filter values. The base PagedUriBuilder then calls
 * GetParameters to get the query string pairs. The builders differ only in route and in the set of
 * query keys they send.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.Utilities;

namespace Evtetro.WMS.Desktop.Services
{
    public class PagedItemLookupUrlBuilder : PagedUriBuilder
    {
        private const string PATH_PATT = "api/IMRcptItem/{0}/ItemLookupPaged";

        private readonly string _companyCode = string.Empty;
        private readonly string _warehouseCode = string.Empty;
        private readonly string _binCode = string.Empty;
        private readonly string _filter = string.Empty;
        private readonly int _pageSize = 20000;
        /// <summary>
        /// With the default of -1, the server receives "tranCode=-1" whenever the caller gives no
        /// transaction code.
        /// </summary>
        private readonly int _tranCode = -1;
        private readonly bool _excludeNegQtyOnHand = false;

        public PagedItemLookupUrlBuilder(string webAddres, string companyCode, string warehouseCode, string filter, int pageSize, int currentPage = -1, int tranCode = -1, bool excludeNegQtyOnHand = false, string binCode ="")
            : base(webAddres)
        {
            // The company code is checked first because it forms part of the route built at the
            // end of the constructor.
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
            _companyCode = companyCode;
            _warehouseCode = warehouseCode;
            _filter = filter;
            _pageSize = pageSize;
            _tranCode = tranCode;
            _excludeNegQtyOnHand = excludeNegQtyOnHand;
            // Only the bin code is normalized at construction. Warehouse and filter go through
            // NullToEmptyString later, when the parameters are built.
            _binCode = binCode.NullToEmptyString();
            // A negative page leaves CurrentPage at whatever the base builder provides, so callers
            // can omit the page and accept that value.
            if (currentPage > -1)
            {
                CurrentPage = currentPage;
            }
            // For example, company "ABC" gives the path "api/IMRcptItem/ABC/ItemLookupPaged".
            _path = string.Format(PATH_PATT, _companyCode);
        }

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            parameters.Add("warehouseCode", _warehouseCode.NullToEmptyString());
            parameters.Add("filter", _filter.NullToEmptyString());
            parameters.Add("currentPage", CurrentPage.ToString());
            parameters.Add("pageSize", _pageSize.ToString());
            parameters.Add("tranCode", _tranCode.ToString());
            // bool.ToString yields "True" or "False", which is lowered to "true" or "false" for
            // the query.
            parameters.Add("excludeNegQtyOnHand", _excludeNegQtyOnHand.ToString().ToLower());
            // When the bin code is empty, the binCode key is omitted entirely rather than sent
            // with an empty value.
            if (!string.IsNullOrEmpty(_binCode))
                parameters.Add("binCode", _binCode);
            return parameters;
        }
    }

    /// <summary>
    /// Lookup against the SkyLine_ItemLookupPaged route under IMRcptItem. It sends only warehouse,
    /// filter, current page and page size.
    /// </summary>
    public class SkyLineTruckLoadPagedItemLookupUrlBuilder : PagedUriBuilder
    {
        private const string PATH_PATT = "api/IMRcptItem/{0}/SkyLine_ItemLookupPaged";

        private const string PATH_PATH2 = "api/IMTrx/{0}/SkyLine2_ItemLookupPaged";

        private readonly string _companyCode = string.Empty;
        private readonly string _warehouseCode = string.Empty;     
        private readonly string _filter = string.Empty;
        private readonly int _pageSize = 20000;
        

        public SkyLineTruckLoadPagedItemLookupUrlBuilder(string webAddres, string companyCode, string warehouseCode, string filter, int pageSize, int currentPage = -1)
            : base(webAddres)
        {
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
            _companyCode = companyCode;
            _warehouseCode = warehouseCode;
            _filter = filter;
            _pageSize = pageSize;            
            if (currentPage > -1)
            {
                CurrentPage = currentPage;
            }
            // The path is built from PATH_PATT, so requests go to the IMRcptItem route.
            _path = string.Format(PATH_PATT, _companyCode);
        }

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            // Values pass through NullToEmptyString at build time, so the constructor can store
            // them exactly as given.
            parameters.Add("warehouseCode", _warehouseCode.NullToEmptyString());
            parameters.Add("filter", _filter.NullToEmptyString());
            parameters.Add("currentPage", CurrentPage.ToString());
            parameters.Add("pageSize", _pageSize.ToString());
            return parameters;
        }
    }

    /// <summary>
    /// Sends the same four query keys as the truck load builder, but is routed under IMTrx to
    /// SkyLine2_ItemLookupPaged.
    /// </summary>
    public class SkyLine2TruckLoadPagedItemLookupUrlBuilder : PagedUriBuilder
    {
        private const string PATH_PATH2 = "api/IMTrx/{0}/SkyLine2_ItemLookupPaged";

        private readonly string _companyCode = string.Empty;
        private readonly string _warehouseCode = string.Empty;
        private readonly string _filter = string.Empty;
        private readonly int _pageSize = 20000;


        public SkyLine2TruckLoadPagedItemLookupUrlBuilder(string webAddres, string companyCode, string warehouseCode, string filter, int pageSize, int currentPage = -1)
            : base(webAddres)
        {
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
            _companyCode = companyCode;
            _warehouseCode = warehouseCode;
            _filter = filter;
            _pageSize = pageSize;
            // Only a page of zero or more overrides the base CurrentPage.
            if (currentPage > -1)
            {
                CurrentPage = currentPage;
            }
            _path = string.Format(PATH_PATH2, _companyCode);
        }

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            parameters.Add("warehouseCode", _warehouseCode.NullToEmptyString());
            parameters.Add("filter", _filter.NullToEmptyString());
            parameters.Add("currentPage", CurrentPage.ToString());
            parameters.Add("pageSize", _pageSize.ToString());
            return parameters;
        }
    }

    /// <summary>
    /// Unload counterpart of the SkyLine2 builder, routed to SkyLine2_UnloadItemLookupPaged under
    /// IMTrx with the same four query keys.
    /// </summary>
    public class SkyLine2UnloadTruckLoadPagedItemLookupUrlBuilder : PagedUriBuilder
    {
        private const string PATH_PATH2 = "api/IMTrx/{0}/SkyLine2_UnloadItemLookupPaged";

        private readonly string _companyCode = string.Empty;
        private readonly string _warehouseCode = string.Empty;
        private readonly string _filter = string.Empty;
        private readonly int _pageSize = 20000;


        public SkyLine2UnloadTruckLoadPagedItemLookupUrlBuilder(string webAddres, string companyCode, string warehouseCode, string filter, int pageSize, int currentPage = -1)
            : base(webAddres)
        {
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
            _companyCode = companyCode;
            _warehouseCode = warehouseCode;
            _filter = filter;
            _pageSize = pageSize;
            if (currentPage > -1)
            {
                CurrentPage = currentPage;
            }
            _path = string.Format(PATH_PATH2, _companyCode);
        }

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            parameters.Add("warehouseCode", _warehouseCode.NullToEmptyString());
            parameters.Add("filter", _filter.NullToEmptyString());
            parameters.Add("currentPage", CurrentPage.ToString());
            parameters.Add("pageSize", _pageSize.ToString());
            return parameters;
        }
    }

    /// <summary>
    /// Unload lookup routed to SkyLineUnloadTruck_ItemLookupPaged under IMRcptItem, sending
    /// warehouse, filter, current page and page size.
    /// </summary>
    public class SkyLineUnloadTruck_PagedItemLookupUrlBuilder : PagedUriBuilder
    {
        private const string PATH_PATT = "api/IMRcptItem/{0}/SkyLineUnloadTruck_ItemLookupPaged";

        private readonly string _companyCode = string.Empty;
        private readonly string _warehouseCode = string.Empty;
        private readonly string _filter = string.Empty;
        private readonly int _pageSize = 20000;


        public SkyLineUnloadTruck_PagedItemLookupUrlBuilder(string webAddres, string companyCode, string warehouseCode, string filter, int pageSize, int currentPage = -1)
            : base(webAddres)
        {
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
            _companyCode = companyCode;
            _warehouseCode = warehouseCode;
            _filter = filter;
            _pageSize = pageSize;
            if (currentPage > -1)
            {
                CurrentPage = currentPage;
            }
            // For example, company "ABC" gives
            // "api/IMRcptItem/ABC/SkyLineUnloadTruck_ItemLookupPaged".
            _path = string.Format(PATH_PATT, _companyCode);
        }

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            parameters.Add("warehouseCode", _warehouseCode.NullToEmptyString());
            parameters.Add("filter", _filter.NullToEmptyString());
            parameters.Add("currentPage", CurrentPage.ToString());
            parameters.Add("pageSize", _pageSize.ToString());
            return parameters;
        }
    }
}
