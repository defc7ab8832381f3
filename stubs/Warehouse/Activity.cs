// Stands in for the warehouse application's Activity.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class Activity
    {
        public string ActivityCode { get; set; }
    }
}
