// Stands in for the warehouse application's lookup lists (pallets, pallet types, serial locations, activity, work centre and department codes).
using System.Collections.Generic;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class WarehouseLookupData
    {
        public static WarehouseLookupData Instance { get; } = new WarehouseLookupData();

        public List<PalletInfoSet> Pallets { get; } = new List<PalletInfoSet>();
        public List<PalletType> PalletTypes { get; } = new List<PalletType>();
        public List<SerialInfoRecord> SerialLocates { get; } = new List<SerialInfoRecord>();
        public List<Activity> Activities { get; } = new List<Activity>();
        public List<Work_center> WorkCenters { get; } = new List<Work_center>();
        public List<Employee_Department> Departments { get; } = new List<Employee_Department>();
    }
}
