// Stands in for the warehouse application's PalletType.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class PalletType
    {
        public string TypeCode { get; set; }
    }
}
