// Stand-in for MyToolkit's ObservableCollectionView: a filtered, ordered live view over an ObservableCollection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace MyToolkit.Collections
{
    /// <summary>
    /// Shows the items of a source collection that pass Filter, ordered by Order (Ascending or not,
    /// else in source order). While TrackCollectionChanges is on, changes to the source refresh
    /// the view; turning it back on refreshes it at once.
    /// </summary>
    public class ObservableCollectionView<T> : IReadOnlyList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly ObservableCollection<T> _items;
        private List<T> _view = new List<T>();
        private Func<T, bool> _filter;
        private Func<T, object> _order;
        private bool _ascending = true;
        private bool _trackCollectionChanges;

        public ObservableCollectionView() : this(new ObservableCollection<T>())
        {
        }

        public ObservableCollectionView(ObservableCollection<T> items)
        {
            _items = items;
            TrackCollectionChanges = true;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public Func<T, bool> Filter
        {
            get { return _filter; }
            set { _filter = value; Refresh(); }
        }

        public Func<T, object> Order
        {
            get { return _order; }
            set { _order = value; Refresh(); }
        }

        public bool Ascending
        {
            get { return _ascending; }
            set { _ascending = value; Refresh(); }
        }

        public bool TrackCollectionChanges
        {
            get { return _trackCollectionChanges; }
            set
            {
                if (_trackCollectionChanges == value)
                    return;
                _trackCollectionChanges = value;
                if (value)
                {
                    _items.CollectionChanged += OnItemsChanged;
                    Refresh();
                }
                else
                {
                    _items.CollectionChanged -= OnItemsChanged;
                }
            }
        }

        public int Count
        {
            get { return _view.Count; }
        }

        public T this[int index]
        {
            get { return _view[index]; }
        }

        // Adds to the source collection; the item shows here if it passes the filter.
        public void Add(T item)
        {
            _items.Add(item);
            if (!_trackCollectionChanges)
                Refresh();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _view.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            IEnumerable<T> items = _items.ToList();
            if (_filter != null)
                items = items.Where(_filter);
            if (_order != null)
                items = _ascending ? items.OrderBy(_order) : items.OrderByDescending(_order);
            _view = items.ToList();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}

namespace MyToolkit.Messaging
{
    // The app imports this namespace without using anything from it.
    internal static class NamespaceMarker
    {
    }
}

namespace MyToolkit.Mvvm
{
    // The app imports this namespace without using anything from it.
    internal static class NamespaceMarker
    {
    }
}
