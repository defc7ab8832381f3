/*
 * Maps one product line to a SQLite table keyed by ID, with its code, description and cost of
 * goods sold account key. MultiBinDisabled is kept as a string, not a boolean.
 */
using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// A product line and its accounts ("productline" dataset).
    /// </summary>
    public class ProductLine : ISyncEntity
    {
        [PrimaryKey]
        public string ID { get; set; }
        public string CompanyCode { get; set; }
        public long RowID { get; set; }
        public bool IsDeleteRow { get; set; }
        public string ProductLineCode { get; set; }
        public string ProductLineDesc { get; set; }
        public string CostOfGoodsSoldAcctKey { get; set; }
        public string MultiBinDisabled { get; set; }
    }
}
