using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// A pallet and the pallet it is linked into ("pallet" dataset); pallets made offline are inserted by the mapper.
    /// </summary>
    public class Pallet : ISyncEntity
    {
        [PrimaryKey]
        public string ID { get; set; }
        public string CompanyCode { get; set; }
        public long RowID { get; set; }
        public bool IsDeleteRow { get; set; }
        public string PalletID { get; set; }
        public string PalletType { get; set; }
        public string ToPalletIDLink { get; set; }
        public string WarehouseCode { get; set; }
        public string BinLocation { get; set; }
    }
}
