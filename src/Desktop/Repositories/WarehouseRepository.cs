/*
 * A process-wide cache of warehouses. Items starts as an empty list, and its setter replaces the
 * whole list.
 */
using Evtetro.WMS.Desktop.DataAccess;
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop.Repositories
{
    public static class WarehouseRepository
    {
        private static List<Warehouse> _warehouses = new List<Warehouse>();
        public static List<Warehouse> Items
        {
            get { return _warehouses; }
            set { _warehouses = value; }
        }
    }
}
