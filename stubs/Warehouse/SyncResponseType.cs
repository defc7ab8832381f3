// Stands in for the warehouse application's SyncResponseType.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public enum SyncResponseType
    {
        INTRO,
    }
}
