// Stands in for the warehouse application's PoFunctions.
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public static class PoFunctions
    {
        public static Dictionary<string, string> PoTypes { get; } = new Dictionary<string, string>();

        public static string GetPoTypeDesc(string poNumber)
        {
            PoTypes.TryGetValue(poNumber, out var desc);
            return desc ?? string.Empty;
        }
    }
}
