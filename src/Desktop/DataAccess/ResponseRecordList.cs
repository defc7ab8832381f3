/*
 * Extends ResponseSet with one or two typed record lists, so a single response object can carry
 * either one result set or two result sets of different element types.
 */
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop.DataAccess
{
    public class ResponseRecordList<T> : ResponseSet
    {
        public List<T> RecordList
        {
            get { return _list; }
            set { _list = value; }
        }

        /// <summary>
        /// Initialized here so a new response exposes an empty list, not null; the setter does no
        /// check, so assigning null replaces it with null.
        /// </summary>
        private List<T> _list = new List<T>();
    }

    public class ResponseRecordList<T, TT> : ResponseSet
    {
        public List<T> RecordList
        {
            get { return _list; }
            set { _list = value; }
        }

        public List<TT> RecordList2
        {
            get { return _list2; }
            set { _list2 = value; }
        }

        private List<T> _list = new List<T>();
        /// <summary>
        /// Independent of the first list; nothing ties their lengths or order together.
        /// </summary>
        private List<TT> _list2 = new List<TT>();
    }
}
