/*
 * Maps one bin location of a warehouse to a SQLite table keyed by ID, with WarehouseCode and
 * BinLocation naming the bin and DisablePutAway stored as a boolean flag.
 */
using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// A bin location of a multi-bin warehouse ("multibin" dataset).
    /// </summary>
    public class MultiBin : ISyncEntity
    {
        [PrimaryKey]
        public string ID { get; set; }
        public string CompanyCode { get; set; }
        public long RowID { get; set; }
        public bool IsDeleteRow { get; set; }
        public string WarehouseCode { get; set; }
        public string BinLocation { get; set; }
        public string BinLocationDesc { get; set; }
        public string LocationType { get; set; }
        public bool DisablePutAway { get; set; }
    }
}
