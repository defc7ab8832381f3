// Stands in for the warehouse application's BatchProceed.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class BatchProceed
    {
        public BatchProceed(WizardPage page, DBModel model, string companyInfo, bool isErp)
        {
            Page = page;
            DBModel = model;
            CompanyInfo = companyInfo;
            IsErp = isErp;
        }

        public WizardPage Page { get; }
        public DBModel DBModel { get; }
        public string CompanyInfo { get; }
        public bool IsErp { get; }
    }
}
