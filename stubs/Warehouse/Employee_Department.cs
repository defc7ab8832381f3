// Stands in for the warehouse application's Employee_Department.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class Employee_Department
    {
        public int Employee_department { get; set; }
    }
}
