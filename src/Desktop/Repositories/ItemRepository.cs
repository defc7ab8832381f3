using Evtetro.WMS.Desktop.DataAccess;
using System.Collections.Generic;
using System.Linq;

namespace Evtetro.WMS.Desktop.Repositories
{
    /// <summary>
    /// Process-wide cache of items and item lookups. ItemLookupWarehouse names the warehouse the
    /// cached lookups were fetched for.
    /// </summary>
    public static class ItemRepository
    {
        private static List<Item> _items = new List<Item>();
        private static List<ItemLookup> _itemLookups = new List<ItemLookup>();
        private static List<ItemLookup> _itemFreezeLookups = new List<ItemLookup>();
        private static List<ItemLookupMicro> _itemLookupAll = new List<ItemLookupMicro>();

        public static List<Item> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        public static List<ItemLookup> ItemLookups
        {
            get { return _itemLookups; }
            set { _itemLookups = value; }
        }

        public static List<ItemLookup> ItemFreezeLookups
        {
            get { return _itemFreezeLookups; }
            set { _itemFreezeLookups = value; }
        }

        public static List<ItemLookupMicro> ItemLookupAll
        {
            get { return _itemLookupAll; }
            set { _itemLookupAll = value; }
        }

        public static string ItemLookupWarehouse { get; set; }

        /// <summary>
        /// Adds the lookups to the freeze cache; a cached lookup with the same ID is replaced.
        /// </summary>
        public static void AddRangeItemFreezeLookups(List<ItemLookup> items)
        {
            var ids = new HashSet<string>(items.Select(i => i.ID));
            _itemFreezeLookups.RemoveAll(i => ids.Contains(i.ID));
            _itemFreezeLookups.AddRange(items);
        }
    }
}
