/*
 * Builds the paged work-ticket item lookup address. The constructor picks one of three paths:
 * MakeToStock, PartsUsage auto-issue, or the standard PartsUsage one. GetParameters sends the
 * filter, paging values, transaction code, work-ticket class filter and parent item, with null
 * strings sent as empty.
 */
using System.Collections.Specialized;
using System;
using Evtetro.WMS.Desktop.Utilities;

namespace Evtetro.WMS.Desktop.Services
{
    public sealed class PagedWorkTicketLookupUrlBuilder : PagedUriBuilder
    {
        private readonly string _companyCode;
        private readonly string _filter = string.Empty;
        private readonly string _wtClassFilter = string.Empty;
        private readonly string _parentItem = string.Empty;
        /// <summary>
        /// As with the string initializers above, this 20000 is always replaced by the constructor
        /// argument.
        /// </summary>
        private readonly int _pageSize = 20000;
        private readonly int _tranCode;
        private readonly bool _autoIssue;
        private const string PATH = "api/PartsUsage/{0}/WorkTicketItemLookupPaged";
        private const string PATH_MTS = "api/MakeToStock/{0}/WorkTicketItemLookupPaged";

        public PagedWorkTicketLookupUrlBuilder(string webAddres, string companyCode, string filter, int pageSize, int currentPage = -1, int tranCode = -1, string wtClassFilter="", string parentItem="", bool isAutoIssue = false) : base(webAddres)
        {
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
            _companyCode = companyCode;
            _filter = filter;
            _pageSize = pageSize;
            _tranCode = tranCode;
            _wtClassFilter = wtClassFilter;
            _parentItem = parentItem;
            _autoIssue = isAutoIssue;
            if (currentPage > -1)
                CurrentPage = currentPage;
            // MakeToStock, compared as its integer value, takes precedence over isAutoIssue.
            // Otherwise auto-issue renames the last segment, so company "01" gives
            // "api/PartsUsage/01/AutoIssueWorkTicketLookupPaged" instead of
            // "api/PartsUsage/01/WorkTicketItemLookupPaged".
            if(tranCode == (int)ExtensionMethod.TransactionCode.MakeToStock)
                _path = string.Format(PATH_MTS, _companyCode);
            else if(_autoIssue)
                _path = string.Format(PATH.Replace("WorkTicketItemLookupPaged", "AutoIssueWorkTicketLookupPaged"), _companyCode);
            else
                _path = string.Format(PATH, _companyCode);
        }

        /// <summary>
        /// The auto-issue flag only affects the path; it is not sent as a parameter.
        /// </summary>
        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            parameters.Add("filter", _filter.NullToEmptyString());
            parameters.Add("currentPage", CurrentPage.ToString());
            parameters.Add("pageSize", _pageSize.ToString());
            parameters.Add("tranCode", _tranCode.ToString());
            parameters.Add("wtClassFilter", _wtClassFilter.NullToEmptyString());
            parameters.Add("parentItem", _parentItem.NullToEmptyString());
            return parameters;
        }
    }

}
