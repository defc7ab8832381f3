// Stands in for the warehouse application's WarehouseSetupFunctions.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public static class WarehouseSetupFunctions
    {
        public static int TranCode { get; set; }
    }
}
