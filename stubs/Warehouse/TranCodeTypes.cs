// Stands in for the warehouse application's TranCodeTypes.
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public static class TranCodeTypes
    {
        public static List<int> ErpTranCodes { get; } = new List<int>();

        public static bool IsErp(int tranCode)
        {
            return ErpTranCodes.Contains(tranCode);
        }
    }
}
