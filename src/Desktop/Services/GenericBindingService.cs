/*
 * Base for loading items of T in pages of 50 into an ObservableCollection that views bind to.
 * Setting FilterEnum or FilterText to a new value starts ReloadCollection. LoadNextPage adds to a
 * queued-page count under Locker and starts LoadQueuedPages when no load is marked as running.
 * ReloadCollection, ShouldLoadMore and LoadQueuedPages have empty bodies here, so a subclass must
 * override them for any item to be fetched or for the page counters to move.
 */
using Evtetro.WMS.Desktop.DataAccess;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Evtetro.WMS.Desktop.Services
{
    public class GenericBindingService<T> where T : new()
    {
        protected const int _pageSize = 50;
        protected int _currentPage = 0;
        protected bool _isLoading = false;
        protected BindingServiceScopeEnum _filterEnum = BindingServiceScopeEnum.None;

        protected string _filter = string.Empty;
        protected string _warehouses = string.Empty;
        protected ExtensionMethod.TransactionCode _code = ExtensionMethod.TransactionCode.Shipping;
        protected string _warehouse = string.Empty;
        /// <summary>
        /// Number of pages waiting to be loaded; it starts at 2, and LoadNextPage adds one for each
        /// accepted call.
        /// </summary>
        protected int _queuedPages = 2;
        protected readonly object Locker = new object();
        protected int _totalPages;
        /// <summary>
        /// -1 means no total is known yet, and Count returns it as is.
        /// </summary>
        protected int _totalCount = -1;
        protected string _searchText = string.Empty;

        protected List<T> _allitems = new List<T>();
        protected ObservableCollection<T> _items = new ObservableCollection<T>();

        public event DataPageLoadedEvent eventDataPageLoaded;
        public delegate void DataPageLoadedEvent();

        public virtual BindingServiceScopeEnum FilterEnum
        {
            get
            {
                return _filterEnum;
            }
            set
            {
                if (_filterEnum != value)
                {
                    _filterEnum = value;
                    // The returned task is not awaited, so the setter returns as soon as the
                    // reload has started.
                    this.ReloadCollection();
                }
            }
        }
        public virtual string FilterText
        {
            get
            {
                return _searchText;
            }
            set
            {
                if (value != _searchText)
                {
                    _searchText = value;
                    this.ReloadCollection();
                }
            }
        }

        public ObservableCollection<T> Items { get { return _items; } }
        public int PageSize { get { return _pageSize; } }
        public int CurrentPage { get { return _currentPage; } }
        /// <summary>
        /// True only once _currentPage passes _totalPages. For example, with 3 total pages it turns
        /// true at page 4, and with both at their starting 0 it is false.
        /// </summary>
        public bool IsFinishedLoading { get { return _totalPages < _currentPage; } }
        public bool IsLoading { get { return _isLoading; } }
        public int Count { get { return _totalCount; } }
        public bool ShutDown { get; set; }

        public virtual async Task ReloadCollection()
        {
        }

        public virtual async Task ShouldLoadMore(T item)
        {
        }

        public virtual void LoadNextPage()
        {
            // Once _currentPage reaches _totalPages nothing is queued. With both at 0 at the
            // start, the call does nothing.
            if (_currentPage < _totalPages)
            {
                lock (Locker)
                {
                    _queuedPages++;
                }

                if (!this._isLoading)
                {
                    // Not awaited: the caller goes on while the queued pages load.
                    this.LoadQueuedPages();
                }
            }
        }

        public virtual async Task LoadQueuedPages()
        {

        }


    }
}
