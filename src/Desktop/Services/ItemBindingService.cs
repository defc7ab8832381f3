/*
 * Pages item lookups from an inquiry service into a bindable collection for a scrolling list, and
 * filters them locally against everything fetched so far. LoadQueuedPages fetches 50-record pages
 * under a one-slot semaphore, while LoadNextPage and ShouldLoadMore raise a queued-page counter so
 * a single running load keeps fetching until that queue drains. Each fetched record goes into
 * _allitems and, if it matches the search text, into the visible _items. Changing FilterText
 * during Skus-scope loading bumps _loadVersion, so the next load clears the list and restarts at
 * page 0 with the new server filter; otherwise ReloadCollection refilters _allitems locally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.Common;
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop.Services
{
	public class SetupCompletedEventArgs : EventArgs
	{
		public bool result { get; set; }
		public bool dontwarn { get; set; }
		/// <summary>
		/// A true result maps to Connected and a false one to Offline.
		/// </summary>
		public SetupCheckResult SetupResult { get { return result ? SetupCheckResult.Connected : SetupCheckResult.Offline; } }
	}

	public class ItemBindingService
	{
		public delegate void DataPageLoadedEvent();
		public event DataPageLoadedEvent eventDataPageLoaded;
		private string _filter = string.Empty;
		private readonly string _warehouse = string.Empty;
		private readonly string _jobNo = string.Empty;
		private readonly string _tranMark = string.Empty;
		private readonly int _tranCode = -1;
		private readonly string _binCode = string.Empty;
		private readonly ItemInquiryService _service = new ItemInquiryService();

		private const int _pageSize = 50;
		/// <summary>
		/// Starts at 2, so the first LoadQueuedPages run fetches up to two pages; the loop
		/// decrements this after each page and continues while it stays above zero.
		/// </summary>
		private int _queuedPages = 2;
		private readonly object Locker = new object();
		private readonly SemaphoreSlim _loadGate = new SemaphoreSlim(1, 1);
		/// <summary>
		/// Bumped by FilterText and compared with _pageVersion inside LoadQueuedPages to tell that
		/// a new search has started.
		/// </summary>
		private volatile int _loadVersion;
		private int _pageVersion;
		private int _currentPage;
		private int _totalPages;
		/// <summary>
		/// -1 means no page has been fetched yet, which lets LoadQueuedPages fetch page 0 even
		/// though _totalPages is still 0.
		/// </summary>
		private int _totalCount = -1;
		private bool _isLoading;
		private string _searchText = string.Empty;
		private bool _excludeNegQtyOnHand;
		private List<ItemLookupMicro> _allitems = new List<ItemLookupMicro>();
		private SmartCollection<ItemLookupMicro> _items = new SmartCollection<ItemLookupMicro>();
		private BindingServiceScopeEnum _itemFilterEnum = BindingServiceScopeEnum.Skus;

		public ItemBindingService(string filter, string warehouse)
		{
			_filter = filter;
			_warehouse = warehouse;
			_tranCode = -1;
		}

		public ItemBindingService(string filter, string warehouse, string binCode)
		{
			_filter = filter;
			_warehouse = warehouse;
			_tranCode = -1;
			_binCode = binCode;
		}

		public ItemBindingService(string filter, string warehouse, int tranCode)
		{
			_filter = filter;
			_warehouse = warehouse;
			_tranCode = tranCode;
		}

		public ItemBindingService(string filter, string warehouse, int tranCode, string binCode)
		{
			_filter = filter;
			_warehouse = warehouse;
			_tranCode = tranCode;
			_binCode = binCode;
		}

		public ItemBindingService(string filter, string warehouse, int tranCode, bool excludeNegQtyOnHand)
		{
			_filter = filter;
			_warehouse = warehouse;
			_tranCode = tranCode;
			_excludeNegQtyOnHand = excludeNegQtyOnHand;
		}

		/// <summary>
		/// Initializes a new instance from a preloaded item list
		/// </summary>
		public ItemBindingService(string filter, string warehouse, List<ItemLookupMicro> list)
		{
			_filter = filter;
			_warehouse = warehouse;
			_tranCode = -1;
			foreach (ItemLookupMicro item in list)
			{
				_allitems.Add(item);
			}
			// Setting _currentPage equal to _totalPages makes LoadNextPage queue nothing, and the
			// non-negative count skips the first fetch condition in LoadQueuedPages.
			_totalCount = list.Count;
			_totalPages = _currentPage = 1;
			ReloadCollection();
		}


		public BindingServiceScopeEnum ItemFilterEnum
		{
			get { return _itemFilterEnum; }
			set
			{
				if (_itemFilterEnum != value)
				{
					_itemFilterEnum = value;
					ReloadCollection();
				}
			}
		}

		public string FilterText
		{
			get { return this._searchText; }
			set
			{
				if (value != this._searchText)
				{
					this._searchText = value;
					// When loading is over or the scope is not Skus, the search runs locally over
					// _allitems; otherwise the server is queried again with the new text.
					if (IsFinishedLoading || ItemFilterEnum != BindingServiceScopeEnum.Skus)
					{
						ReloadCollection();
					}
					else
					{
						_filter = value;
						// A load already running sees the changed version after its awaited fetch
						// and breaks, and the queued load then resets the page and clears the
						// list.
						_loadVersion++;
						Task.Run(async () =>
						{
							await LoadQueuedPages();
						});
					}
				}
			}
		}

		public SmartCollection<ItemLookupMicro> Items
		{
			get
			{
				return this._items;
			}
		}

		public int PageSize
		{
			get
			{
				return _pageSize;
			}
		}

		public int CurrentPage
		{
			get
			{
				return _currentPage;
			}
		}

		public bool IsFinishedLoading
		{
			get
			{
				// True only when _currentPage exceeds _totalPages, for example a search with zero
				// records leaves _totalPages at 0 and _currentPage at 1.
				return _totalPages < _currentPage;
			}
		}

		public bool IsLoading
		{
			get
			{
				return _isLoading;
			}
		}

		public int Count
		{
			get
			{
				return _totalCount;
			}
		}

		public bool ShutDown
		{
			get; set; }

		public async Task ShouldLoadMore(ItemLookupMicro item)
		{
			if (!IsFinishedLoading)
			{
				// Triggers when the item sits within 25 rows of the end, for example 100 rows and
				// index 80 gives 20, which is below 25.
				if (_items.Count - item.Index < PageSize * 0.5)
				{
					LoadNextPage();
				}
			}
		}

		public void LoadNextPage()
		{
			// Before the first page both values are 0, so nothing is queued until page 0 has set
			// _totalPages.
			if (_currentPage < _totalPages)
			{
				lock (Locker)
				{
					_queuedPages++;
				}
				if (!_isLoading)
				{
					// Not awaited; the call runs on its own and any load in progress simply picks
					// up the raised queue count.
					LoadQueuedPages();
				}
			}
		}

		public async Task LoadQueuedPages()
		{
			// Serializes loads so page numbers and the shared lists are advanced by one loop at a
			// time.
			await _loadGate.WaitAsync();
			try
			{
				int version = _loadVersion;
				if (version != _pageVersion)
				{
					_pageVersion = version;
					_currentPage = 0;
					_items.Clear();
				}
				// Fetches when nothing has been counted yet or pages remain.
				if (_totalCount < 0 || _currentPage < _totalPages)
				{
					_isLoading = true;
					do
					{
						LogWriterClass.WriteLog("ItemBindingService", string.Format("Enter get records currentpage = {0}  total pages = {1}  in queue: {2}", _currentPage, _totalPages, _queuedPages));
						Stopwatch timer = Stopwatch.StartNew();

						var result = new Lookup<ItemLookup>();
						// PartsUsage with the profile setting, or no transaction code, uses the
						// PUS lookup; MakeToStock uses parent items; anything else uses the
						// warehouse and bin-code lookup.
						if ((_tranCode == (int)ExtensionMethod.TransactionCode.PartsUsage && DeviceSettings.CurrentProfile.HasPartsUsageAllowNonWTItems) || _tranCode == -1)
						{
							result = await _service.Get_PUS_InventoryItemLookupsAsync(_filter, _currentPage, _pageSize, "", _excludeNegQtyOnHand);
						}
						else if (_tranCode == (int)ExtensionMethod.TransactionCode.MakeToStock)
						{
							result = await _service.ParentItemLookupsAsync(_filter, _currentPage, _pageSize);
						}
						else
						{
							result = await _service.GetItemLookupsAsync(_warehouse, _filter, _currentPage, _pageSize, _tranCode, "", _excludeNegQtyOnHand, this._binCode);
						}

						timer.Stop();

						LogWriterClass.WriteLog("ItemBindingService", string.Format("Time to get {0} records {1}", result.RecordList.Count, timer.ElapsedMilliseconds));

						// Returns straight away; the finally block still releases the gate.
						if (ShutDown)
						{
							return;
						}
						// A result fetched for an older search is dropped without touching the
						// page counters.
						if (version != _loadVersion)
						{
							break;
						}
						if (_currentPage == 0)
						{
							_totalCount = result.TotalCount;
							// Ceiling division, for example 120 records gives (120 + 49) / 50 = 3
							// pages.
							_totalPages = (_totalCount + _pageSize - 1) / _pageSize;
						}
						_currentPage++;
						_queuedPages--;
						if (result.RecordList.Count > 0)
						{
							AddItems(result.RecordList);
						}
						LogWriterClass.WriteLog("ItemBindingService", string.Format("Added {0} records, list size ={1} currentpage = {2} still queued: {3}", result.RecordList.Count, _items.Count, _currentPage, _queuedPages));
						if (!ShutDown && eventDataPageLoaded != null)
						{
							eventDataPageLoaded.Invoke();
						}
					} while (_queuedPages > 0 && _items.Count < _totalCount && !ShutDown);
					_isLoading = false;
				}
			}
			catch (Exception)
			{
				// Errors are swallowed; clearing the flag lets a later LoadNextPage start another
				// load.
				_isLoading = false;
			}
			finally
			{
				_loadGate.Release();
			}
			// Runs after the gate is released, so if the search filtered out every fetched row and
			// pages remain, another page is queued and loaded.
			if (_items.Count == 0 && _currentPage < _totalPages)
			{
				LoadNextPage();
			}
		}

		#region Load Help functions
		private void AddItems(List<ItemLookup> items)
		{
			if (items.Count > 0)
			{
				foreach (ItemLookup item in items)
				{
					bool addToCollection = true;
					// relay search filter
					if (!string.IsNullOrEmpty(_searchText))
					{
						if (ItemFilterEnum == BindingServiceScopeEnum.Details)
						{
							// Details scope matches on the description, every other scope on the
							// item code.
							addToCollection = item.ItemDescription.ContainsOrStartsWith(_searchText);
						}
						else
						{
							addToCollection = item.ItemCode.ContainsOrStartsWith(_searchText);
						}
					}
					// Rows are skipped when their item code is already shown; the check scans the
					// whole list for each record.
					if (addToCollection && _items.All(i => i.ItemCode != item.ItemCode))
					{
						_items.Add(new ItemLookupMicro()
						{
							ItemCode = item.ItemCode,
							Details = string.Format("{0}", item.ItemDescription),
							Index = _items.Count
						});
					}
					// Every fetched code is kept here whatever the search text, so
					// ReloadCollection can refilter without refetching.
					if (_allitems.All(i => i.ItemCode != item.ItemCode))
					{
						_allitems.Add(new ItemLookupMicro()
						{
							ItemCode = item.ItemCode,
							Details = item.ItemDescription,
							Index = _allitems.Count
						});
					}
				}
			}
		}

		private async Task ReloadCollection()
		{
			_items.Clear();
			if (string.IsNullOrEmpty(_searchText))
			{
				// With no search the stored objects themselves are shown and their Index is
				// rewritten to their list position.
				_items.AddRange(_allitems.Select((r, index) => { r.Index = index; return r; }));
			}
			else
			{
				// With a search, both sides are upper-cased before matching and new row objects
				// are built.
				if (ItemFilterEnum == BindingServiceScopeEnum.Details)
				{
					_items.AddRange(_allitems
						.Where(r => r.Details.ToUpper().ContainsOrStartsWith(_searchText.ToUpper()))
						.Select(r => new ItemLookupMicro() { ItemCode = r.ItemCode, Details = r.Details, Index = _items.Count }));
				}
				else
				{
					_items.AddRange(_allitems
						.Where(r => r.ItemCode.ToUpper().ContainsOrStartsWith(_searchText.ToUpper()))
						.Select(r => new ItemLookupMicro() { ItemCode = r.ItemCode, Details = r.Details, Index = _items.Count }));
				}
			}

			// As at the end of LoadQueuedPages, an empty result with pages remaining asks for more
			// data.
			if (_items.Count == 0 && _currentPage < _totalPages)
			{
				LoadNextPage();
			}
		}

		/// <summary>
		/// Same filtering and duplicate rules as AddItems, but both lists get a second Details line
		/// with the quantity formatted with no decimals.
		/// </summary>
		private void SkyLine_AddItems(List<ItemLookup> items)
		{
			if (items.Count > 0)
			{
				foreach (ItemLookup item in items)
				{
					bool addToCollection = true;
					// relay search filter
					if (!string.IsNullOrEmpty(_searchText))
					{
						if (ItemFilterEnum == BindingServiceScopeEnum.Details)
						{
							addToCollection = item.ItemDescription.ContainsOrStartsWith(_searchText);
						}
						else
						{
							addToCollection = item.ItemCode.ContainsOrStartsWith(_searchText);
						}
					}
					if (addToCollection && _items.All(i => i.ItemCode != item.ItemCode))
					{
						_items.Add(new ItemLookupMicro()
						{
							ItemCode = item.ItemCode,
							Details = string.Format("{0}\nQuantity: {1:N0}", item.ItemDescription, item.Quantity),
							Index = _items.Count
						});
					}
					if (_allitems.All(i => i.ItemCode != item.ItemCode))
					{
						_allitems.Add(new ItemLookupMicro()
						{
							ItemCode = item.ItemCode,
							Details = string.Format("{0}\nQuantity: {1:N0}", item.ItemDescription, item.Quantity),
							Index = _allitems.Count
						});
					}
				}
			}
		}

		/// <summary>
		/// Adds every record to the visible list only, with the warehouse code on a second line,
		/// and applies no search filter or duplicate check.
		/// </summary>
		private void CUSTOM_AddItems(List<ItemLookup> items)
		{
			if (items.Count > 0)
			{
				foreach (ItemLookup item in items)
				{
					_items.Add(new ItemLookupMicro()
					{
						ItemCode = item.ItemCode,
						Details = String.Format("{0}\nWarehouse: {1}", item.ItemDescription, item.WarehouseCode),
						Index = _items.Count
					});
				}
			}
		}
		#endregion
	}

}
