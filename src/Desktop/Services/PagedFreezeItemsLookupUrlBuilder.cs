/*
 * Builds a paged, filtered request for the frozen items of a warehouse. The constructor stores the
 * filter, the filter field and the page size, and it can also set the page held by
 * PagedUriBuilder. GetParameters sends all of these, including the page number read from
 * CurrentPage.
 */
using System.Collections.Specialized;
namespace Evtetro.WMS.Desktop.Services
{
    public class PagedFreezeItemsLookupUrlBuilder : PagedUriBuilder
    {
        private const string PATH_PATT = "api/PCbyItem/{0}/GetItemsInFreezeByPage";
        private readonly string _companyCode;
        private readonly string _warehouseCode;
        private readonly string _filter = string.Empty;
        /// <summary>
        /// "ItemCode" is used whenever the caller passes an empty filter field.
        /// </summary>
        private readonly string _filterField = "ItemCode";
        /// <summary>
        /// The constructor always overwrites these initial values for the filter and page size with
        /// its arguments.
        /// </summary>
        private readonly int _pageSize = 20000;

        public PagedFreezeItemsLookupUrlBuilder(string webAddress, string companyCode, string warehouseCode, string filter, string filterField, int pageSize, int currentPage = -1)
            : base(webAddress)
        {
            Utilities.Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");

            _companyCode = companyCode;
            _warehouseCode = warehouseCode;
            _filter = filter;
            // Only a non-empty filterField replaces the default field name.
            if (!filterField.IsNullOrEmpty())
            {
                _filterField = filterField;
            }

            // This page size, and not PagedUriBuilder's PageSize, is what GetParameters sends.
            _pageSize = pageSize;

            // The default of -1 leaves the base CurrentPage unchanged. Passing 0 sets the page to
            // 0.
            if (currentPage > -1)
            {
                CurrentPage = currentPage;
            }

            _path = string.Format(PATH_PATT, _companyCode);
        }

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            // The warehouse code is not asserted in the constructor, so it may be null here before
            // NullToEmptyString is applied.
            parameters.Add("warehouseCode", _warehouseCode.NullToEmptyString());
            parameters.Add("filterText", _filter.NullToEmptyString());
            parameters.Add("filterField", _filterField);
            parameters.Add("currentPage", CurrentPage.ToString());
            parameters.Add("pageSize", _pageSize.ToString());
            return parameters;
        }
    }
}
