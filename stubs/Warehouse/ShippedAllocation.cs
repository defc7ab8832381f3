// Stands in for the warehouse application's ShippedAllocation.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class ShippedAllocation
    {
    }
}
