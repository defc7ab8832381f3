/*
 * Steps through an IList<T> by position, caching the element at each step in _current. The index
 * starts at -1, so the first MoveNext lands on 0. Reset and Dispose return the index to -1, and
 * Dispose also drops the list reference.
 */
using System.Collections;
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop.DataAccess
{
    public class VirtualListEnumerator<T> :IEnumerator<T> where T:IBusinessStringEntity
    {
        protected IList<T> _collection;
        protected int index;
        protected T _current;

        /// <summary>
        /// This constructor leaves _collection null, so _collection must be assigned before
        /// MoveNext is called.
        /// </summary>
        public VirtualListEnumerator ()
	    {
            index = -1;
	    }

        public VirtualListEnumerator (IList<T> collection)
        {
            _collection = collection;
            index = -1;
            _current = default(T);
        }

        public virtual T Current
        {
            get { return _current; }
        }

        #region IEnumerator Members
        object IEnumerator.Current
        {
            get { return _current; }
        }
        #endregion

        #region IDisposable Members

        public virtual void Dispose()
        {
            _collection = null;
            _current = default(T);
            index = -1;
        }

        #endregion

        #region IEnumerator Members

        public virtual bool MoveNext()
        {
            // With Count 2, calls return true at indices 0 and 1 and false at 2. Later calls keep
            // raising the index and returning false, and _current still holds the last element.
            if (++index >= _collection.Count)
                return false;

            _current = _collection [index];
            return true;
        }

        public virtual void Reset()
        {
            _current = default(T);
            index = -1;
        }

        #endregion
    }
}
