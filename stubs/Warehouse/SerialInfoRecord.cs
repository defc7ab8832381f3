// Stands in for the warehouse application's SerialInfoRecord.
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class SerialInfoRecord
    {
        public string ItemCode { get; set; }
        public string SerialNumber { get; set; }
        public List<string> Pallet { get; set; } = new List<string>();
        public List<PalletLocate> PalletLocates { get; set; } = new List<PalletLocate>();
    }

    public class PalletLocate
    {
        public string Lpn { get; set; }
    }
}
