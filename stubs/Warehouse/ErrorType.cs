// Stands in for the warehouse application's ErrorType.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public enum ErrorType
    {
        NONE,
    }
}
