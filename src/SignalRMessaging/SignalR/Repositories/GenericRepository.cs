/*
 * Keeps chat entities in a single bindable list, keyed by their ID, with add, find, delete and
 * clear operations. Add and Delete call RaiseEventNotification, which raises UnderlyingListUpdated
 * unless PauseBoundUpdates is set. FetchAll returns a copy, while UnderlyingList exposes the live
 * list for binding.
 */
namespace SignalRMessaging.SignalR.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Evtetro.WMS.Sync.Model;

    using SignalRMessaging.SignalR.Interfaces;



    public class GenericRepository<T> : IRepository<T> where T : IChatEntity
    {
        readonly ThreadedBindingList<T> _list = new ThreadedBindingList<T> { RaiseListChangedEvents = true };

        /// <summary>
        /// While this is true, RaiseEventNotification skips the event entirely, and notifications
        /// made during the pause are not replayed afterward.
        /// </summary>
        public bool PauseBoundUpdates = false;

        public virtual event EventHandler UnderlyingListUpdated;
        public virtual ThreadedBindingList<T> UnderlyingList
        {
            get
            {
                return _list;
            }
        }

        public virtual List<T> FetchAll()
        {
            return _list.ToList();
        }

        public virtual void Add(T entity)
        {
            if (_list.Any(item => item.ID == entity.ID)) {
                _list.Remove(entity);
            }

            _list.Add(entity);

            RaiseEventNotification();
        }

        public virtual void Delete(string Id)
        {
            var entity = _list.FirstOrDefault(i => i.ID == Id);

            if (entity != null) {

                _list.Remove(entity);

                RaiseEventNotification();

            }

        }

        /// <summary>
        /// Raises the notification even if the entity was not in the list.
        /// </summary>
        public virtual void Delete(T entity)
        {
            _list.Remove(entity);

            RaiseEventNotification();
        }

        public virtual T Find(string Id)
        {
            var entity = _list.FirstOrDefault(i => i.ID == Id);

            return entity;
        }

        public virtual void RaiseEventNotification()
        {
            if (UnderlyingListUpdated != null && !PauseBoundUpdates) {
                UnderlyingListUpdated(this, new EventArgs());
            }
        }

        /// <summary>
        /// Unlike Add and Delete, this raises no UnderlyingListUpdated event.
        /// </summary>
        public virtual void Clear()
        {
            _list.Clear();
        }

    }
}
