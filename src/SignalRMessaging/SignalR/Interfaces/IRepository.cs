/*
 * Defines a store of chat entities keyed by string id, which exposes its items as a
 * ThreadedBindingList for binding and can raise its update event on demand.
 */
namespace SignalRMessaging.SignalR.Interfaces
{
    using System;
    using System.Collections.Generic;

    using Evtetro.WMS.Sync.Model;

    public interface IRepository<T> where T : IChatEntity
    {
        event EventHandler UnderlyingListUpdated;
        ThreadedBindingList<T> UnderlyingList { get; }
        List<T> FetchAll();
        void Add(T entity);
        void Delete(string Id);
        void Delete(T entity);
        T Find(string Id);
        void RaiseEventNotification();
        void Clear();
    }
}
