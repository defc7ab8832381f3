// Stands in for the warehouse application's StringResources.
using System.Globalization;

namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public static class StringResources
    {
        public static string LblBatch { get; set; } = "Batch";
        public static string LblEmployeeProduction { get; set; } = "Employee Production";
        public static CultureInfo ResourceCulture { get; set; } = CultureInfo.CurrentCulture;
    }
}
