// Stands in for the warehouse application's Work_center.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class Work_center
    {
        public string WorkCenter { get; set; }
    }
}
