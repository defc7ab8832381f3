/*
 * A SQLite-mapped row holding one invoice line's distribution details: lot or serial, bin, pallet,
 * item, warehouse and quantity. It implements the sync and string-keyed entity interfaces.
 */
using Evtetro.WMS.Sync.Helpers;
using Evtetro.WMS.Sync.Services;
using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    public class InvoiceTierDist : ISyncEntity, IBusinessStringEntity
    {
        public long RowID { get; set; }
        public bool IsDeleteRow { get; set; }
        /// <summary>
        /// Rows are keyed by this string ID rather than by RowID.
        /// </summary>
        [PrimaryKey]
        public string ID { get; set; }
        public string CompanyCode { get; set; }
        public string InvoiceNo { get; set; }
        public string LineKey { get; set; }
        public string LotSerialNo { get; set; }
        public string BinLocation { get; set; }
        public string PalletID { get; set; }
        public string ItemCode { get; set; }
        public string WarehouseCode { get; set; }
        public decimal QuantityOrdered { get; set; }
        public decimal UnitOfMeasureConvFactor { get; set; }
    }
}
