// Stands in for the warehouse application's UomRecord.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class UomRecord
    {
        public string UOM { get; set; }
    }
}
