// Stands in for the warehouse application's local-database Settings store.
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop.DataAccess.LocalDb.Model
{
    public static class Settings
    {
        public static Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public static void Set(string key, object value)
        {
            Values[key] = value;
        }
    }
}
