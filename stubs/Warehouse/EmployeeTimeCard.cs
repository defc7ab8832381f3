// Stands in for the warehouse application's employee time card record (the result of GetEmployeeTimeCard).
using System;

namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class EmployeeTimeCard
    {
        public string WarehouseCode { get; set; }
        public string EmployeeNo { get; set; }
        public DateTime ZFild20 { get; set; }
    }
}
