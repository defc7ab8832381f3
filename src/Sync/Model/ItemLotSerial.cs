/*
 * Offline-store row holding one item's stock per warehouse, bin, pallet and lot or serial,
 * alongside the ID, CompanyCode, RowID and IsDeleteRow sync fields shared by the other ISyncEntity
 * rows.
 */
using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// Stock of one item per warehouse, bin, pallet and lot/serial ("itemlotserial" dataset).
    /// </summary>
    public class ItemLotSerial : ISyncEntity
    {
        [PrimaryKey]
        public string ID { get; set; }
        public string CompanyCode { get; set; }
        public long RowID { get; set; }
        public bool IsDeleteRow { get; set; }
        public string ItemCode { get; set; }
        public string WarehouseCode { get; set; }
        public string BinLocation { get; set; }
        /// <summary>
        /// GetTrueChildPalletCount joins this to Pallet by PalletId and WarehouseCode, summing
        /// QuantityOnHand of pallets linked below another.
        /// </summary>
        public string PalletID { get; set; }
        public string LotSerialNo { get; set; }
        public decimal QuantityOnHand { get; set; }
        public decimal QuantityAllocated { get; set; }
    }
}
