using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// A unit of measure ("unitofmeasure" dataset).
    /// </summary>
    public class UnitsOfMeasure : ISyncEntity
    {
        [PrimaryKey]
        public string ID { get; set; }
        public string CompanyCode { get; set; }
        public long RowID { get; set; }
        public bool IsDeleteRow { get; set; }
    }
}
