// Stands in for the warehouse application's PitypeCode.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public enum PitypeCode
    {
        ITEM_PICK,
    }
}
