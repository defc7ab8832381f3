// Stands in for the warehouse application's EmployeeWorkCenterWorkOrderLaborProduction.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class EmployeeWorkCenterWorkOrderLaborProduction : WizardView
    {
        public EmployeeWorkCenterWorkOrderLaborProduction(int programCode, string state, bool isPopup, DBModel model)
            : base(programCode, state, isPopup, model)
        {
        }
    }
}
