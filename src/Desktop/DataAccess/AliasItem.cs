using SQLite;
using Evtetro.WMS.Sync.Model;

namespace Evtetro.WMS.Desktop.DataAccess
{
    /// <summary>
    /// An alias number of an item. Stored in the local AliasItem table.
    /// </summary>
    public class AliasItem : ISyncEntity
    {
        [PrimaryKey]
        public string ID { get; set; }
        public long RowID { get; set; }
        public bool IsDeleteRow { get; set; }
        public string CompanyCode { get; set; }
        public string ItemCode { get; set; }
        public string AliasItemNo { get; set; }
        public string AliasItemDesc { get; set; }
        public decimal UDF_Alias_Qty { get; set; }
    }
}
