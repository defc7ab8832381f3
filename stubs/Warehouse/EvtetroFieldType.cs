// Stands in for the warehouse application's EvtetroFieldType.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public enum EvtetroFieldType
    {
        PALLET = FieldType.PALLET,
        PO = FieldType.PO,
        ACTIVITYCODE = FieldType.ACTIVITYCODE,
        WORKCENTER = FieldType.WORKCENTER,
        DEPARTMENT = FieldType.DEPARTMENT,
        QCCODE,
        RECEIVINGCODE,
    }
}
