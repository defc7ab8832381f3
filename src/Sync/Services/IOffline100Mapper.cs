/*
 * Maps a request URI and an optional body to a typed result, asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace Evtetro.WMS.Sync.Services
{
    public interface IOffline100Mapper
    {
        Task<T> MapRequestAsync<T>(Uri uri, object body = null);
    }
}
