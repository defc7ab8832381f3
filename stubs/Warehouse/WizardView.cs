// Stands in for the warehouse application's wizard view base (the review views below derive from it).
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class WizardView
    {
        public WizardView(int programCode, string state, bool isPopup, DBModel model, int loadType = 0)
        {
            ProgramCode = programCode;
            State = state;
            IsPopup = isPopup;
            DBModel = model;
            CurrentPage = new WizardPage(new PageInfo { ProgramCode = programCode, LoadType = loadType, DBModel = model });
        }

        public int ProgramCode { get; }
        public string State { get; }
        public bool IsPopup { get; }
        public DBModel DBModel { get; }
        public WizardPage CurrentPage { get; }
    }
}
