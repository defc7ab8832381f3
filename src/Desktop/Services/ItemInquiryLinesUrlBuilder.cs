/*
 * Builds the request address for a company's item inquiry lines. The constructor fixes the route
 * from the company code and stores the filters, and the base PagedUriBuilder later asks
 * GetParameters for the query values. Null filters become empty strings, so every key is still
 * sent.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.Utilities;

namespace Evtetro.WMS.Desktop.Services
{
    public class ItemInquiryLinesUrlBuilder : PagedUriBuilder
    {
        private const string PATH_PATT = "api/Item/{0}/GetItemInquiryLines";

        private readonly string _warehouseCode = string.Empty;
        private readonly string _itemCode = string.Empty;
        private readonly string _binLocation = string.Empty;
        private readonly string _lotSerialNo = string.Empty;
        private readonly int _pageSize = 500;

        public ItemInquiryLinesUrlBuilder(string webAddress, string companyCode, string warehouseCode, string itemCode, string binLocation
            , string lotSerialNo, int currentPage = 0, int pageSize = -1)
            : base(webAddress)
        {
            // The company code is checked first because it becomes part of the route built at the
            // end of the constructor.
            Assert.True(!string.IsNullOrWhiteSpace(companyCode),"");
            _warehouseCode = warehouseCode ?? "";
            _itemCode = itemCode ?? "";
            _binLocation = binLocation ?? "";
            _lotSerialNo = lotSerialNo ?? "";
            // The default of -1 is passed through unchanged and sent as "pageSize=-1". The field
            // initializer of 500 is always replaced here.
            _pageSize = pageSize;
            CurrentPage = currentPage;

            _path = string.Format(PATH_PATT, companyCode);
        }

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            parameters.Add("warehouseCode", _warehouseCode);
            parameters.Add("itemCode", _itemCode);
            parameters.Add("binLocation", _binLocation);
            parameters.Add("lotSerialNo", _lotSerialNo);
            parameters.Add("currentPage", CurrentPage.ToString());
            parameters.Add("pageSize", _pageSize.ToString());
            return parameters;
        }
    }
}
