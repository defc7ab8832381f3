// Stands in for the warehouse application's FieldType.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public enum FieldType
    {
        PALLET,
        PO,
        ACTIVITYCODE,
        WORKCENTER,
        DEPARTMENT,
    }
}
