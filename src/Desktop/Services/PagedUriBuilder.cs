/*
 * Abstract URI builder that adds a page number and a page size to the base class's address
 * handling. RestSharpPagedService reads CurrentPage, treats page 0 as the first page, and
 * increments it after each full page.
 */
using Evtetro.WMS.Desktop.Utilities;

namespace Evtetro.WMS.Desktop.Services
{
    public abstract class PagedUriBuilder : UriBuilderBase
    {
        private int _currentPage;
        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                // Negative page numbers are rejected by the assertion.
                Assert.True(value >= 0);
                _currentPage = value;
            }
        }
        /// <summary>
        /// Stays -1 until a caller sets it, and unlike CurrentPage the setter accepts any value.
        /// </summary>
        private int _pageSize = -1;
        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        public PagedUriBuilder(string webAddress)
            : base(webAddress)
        {

        }
    }
}
