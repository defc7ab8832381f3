// Stands in for the warehouse application's CMDString.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public static class CMDString
    {
        public const string ClickEnter = "ClickEnter";
    }
}
