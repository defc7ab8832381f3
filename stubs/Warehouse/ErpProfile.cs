// Stands in for the warehouse application's ERP profile (the type of ERPProfile).
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class ErpProfile
    {
        public bool CompareSerialQtyToScanned { get; set; }
        public bool UpdateERP_InProgress { get; set; }
        public bool UpdateWithErpAllowed { get; set; }
    }
}
