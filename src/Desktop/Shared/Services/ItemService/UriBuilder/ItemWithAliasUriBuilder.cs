using System.Collections.Specialized;
using System;

using Evtetro.WMS.Desktop.Services;
using Evtetro.WMS.Desktop.Utilities;
using Evtetro.WMS.Sync.Model;

namespace Desktop.Shared.Services.ItemService.UriBuilder
{
    /// <summary>
    /// Builds the service address for fetching an order's items with their aliases.
    /// </summary>
    public class ItemWithAliasUriBuilder : UriBuilderBase
    {
        /// <summary>
        /// Path pattern for the POST request.
        /// </summary>
        private const string PATH_PATT = @"api/Utilities/{0}/GetOrderItemsWithAliases";


        /// <summary>
        /// The order number.
        /// </summary>
        private readonly string _orderNo;

        /// <summary>
        /// The company code.
        /// </summary>
        private readonly string _companyCode;


        /// <summary>
        /// The transaction code.
        /// </summary>
        private readonly int _tranCode;

        /// <summary>
        /// Intializes a new instance of the <see cref="ItemWithAliasUriBuilder"/> class.
        /// </summary>
        /// <param name="webAddres">The base address of the web service.</param>
        /// <param name="companyCode">The company.</param>
        /// <param name="orderNo">The order number.</param>
        /// <param name="tranCode">The transaction code.</param>
        public ItemWithAliasUriBuilder(string webAddres, string companyCode, string orderNo, int tranCode)
            : base(webAddres)
        {
            // The company code fills the path segment, so "C1" gives
            // api/Utilities/C1/GetOrderItemsWithAliases; a blank code would leave that segment
            // empty.
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
            _orderNo = orderNo;
            _tranCode = tranCode;
            // Only the company code goes into the path.
            _path = string.Format(PATH_PATT, companyCode);

        }

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            parameters.Add("orderNo", _orderNo ?? string.Empty);
            parameters.Add("tranCode", _tranCode.ToString());
            return parameters;
        }
    }
}
