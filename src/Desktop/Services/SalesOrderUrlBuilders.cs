/*
 * Builds the request URLs for the sales-order lookup and for sales-order validation. Each builder
 * checks the company code, formats the path into the inherited _path field in its constructor, and
 * supplies the query values to its base class through GetParameters.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.Utilities;

namespace Evtetro.WMS.Desktop.Services
{
    /// <summary>
    /// This is PAGED
    /// /api/makeToStock/"(1)"/SalesOrderLookupPaged/
    /// </summary>
    public sealed class PagedSalesOrderLookupUrlBuilder : PagedUriBuilder
    {

        private const string PATH_PATT = "api/MakeToStock/{0}/SalesOrderLookupPaged"; // api/makeToStock/"(1)"/SalesOrderLookupPaged/  <-- company code
        private readonly string companyCode;
        private readonly string filter = string.Empty;
        // query data
        private readonly int pageSize = 20000;

        public PagedSalesOrderLookupUrlBuilder(string webAddres, string companyCode,
            string filter, int pageSize, int currentPage = -1)
            : base(webAddres)
        {
            // A blank company code fails the assertion; the filter and page size are not checked.
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "One of the params is invalid.");

            this.companyCode = companyCode;
            this.filter = filter;
            this.pageSize = pageSize;

            // The default of -1 leaves CurrentPage as PagedUriBuilder set it, and any value of 0
            // or more overrides it.
            if (currentPage > -1)
            {
                CurrentPage = currentPage;
            }

            // For example, company code C1 gives api/MakeToStock/C1/SalesOrderLookupPaged.
            _path = string.Format(PATH_PATT, this.companyCode);
        }

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            // The filter goes through NullToEmptyString before it is added, so a null filter is
            // handled here.
            parameters.Add("filter", filter.NullToEmptyString());
            parameters.Add("currentPage", CurrentPage.ToString());
            parameters.Add("pageSize", pageSize.ToString());
            return parameters;
        }
    }

    /// <summary>
    /// /api/MakeToStock/{0}/ValidateSalesOrder?soNumber=1
    /// </summary>
    public sealed class SalesOrderValidationUrlBuilder : UriBuilderBase
    {
        /// <summary>
        /// The constructor fills both placeholders, the first with MakeToStock, so company C1 gives
        /// api/MakeToStock/C1/ValidateSalesOrder.
        /// </summary>
        private const string PATH_PATT = "api/{0}/{1}/ValidateSalesOrder"; // api/MakeToStock/{company}/ValidateSalesOrder?soNumber=1 
        private readonly string companyCode;
        private readonly string soNumber;

        public SalesOrderValidationUrlBuilder(string webAddres, string companyCode, string soNumber)
            : base(webAddres)
        {
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "One of the params is invalid.");
            this.companyCode = companyCode;
            // The sales-order number isn't checked and goes into the parameters as given.
            this.soNumber = soNumber;
            _path = string.Format(PATH_PATT,
                "MakeToStock", this.companyCode);
        }

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();

            parameters.Add("soNumber", soNumber);

            return parameters;
        }
    }

}
