/*
 * Sorts the list in place by one property and remembers that property and direction, which the
 * Core overrides report to bound controls. Each sort rebuilds the inner list and raises one Reset
 * rather than a change per item.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// A BindingList that can be sorted by any property of T.
    /// </summary>
    public class SortableBindingList<T> : BindingList<T>
    {
        private bool _isSorted;
        private ListSortDirection _sortDirection;
        private PropertyDescriptor _sortProperty;

        public SortableBindingList()
        {
        }

        public SortableBindingList(IList<T> list) : base(list)
        {
        }

        protected override bool SupportsSortingCore => true;

        protected override bool IsSortedCore => _isSorted;

        protected override ListSortDirection SortDirectionCore => _sortDirection;

        protected override PropertyDescriptor SortPropertyCore => _sortProperty;

        /// <summary>
        /// Values are compared with the default object comparer, so one property's values must be
        /// mutually comparable. Because OrderBy is stable, equal keys keep their prior relative
        /// order.
        /// </summary>
        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            var sorted = direction == ListSortDirection.Ascending
                ? Items.OrderBy(i => prop.GetValue(i)).ToList()
                : Items.OrderByDescending(i => prop.GetValue(i)).ToList();
            // Writing to Items directly skips per-item ListChanged events; the single Reset below
            // makes bound views reread the whole list.
            Items.Clear();
            foreach (var item in sorted)
            {
                Items.Add(item);
            }
            _sortProperty = prop;
            _sortDirection = direction;
            _isSorted = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override void RemoveSortCore()
        {
            // Only the sort state is cleared; the items keep the order the last sort gave them.
            _isSorted = false;
            _sortProperty = null;
        }
    }
}
