// Stands in for the warehouse application's Iropt1T.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class Iropt1T
    {
        public string ItemPickBatchKey { get; set; }
    }
}
