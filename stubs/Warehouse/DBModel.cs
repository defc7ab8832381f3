// Stands in for the warehouse application's DBModel.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class DBModel
    {
        public DBModel()
        {
        }

        public DBModel(bool isReview)
        {
            IsReview = isReview;
        }

        public bool IsReview { get; set; }
        public string WarehouseCode { get; set; }
        public string CompanyInfo { get; set; }
        public int ProgramCode { get; set; }
        public PitypeCode PiTypeCode { get; set; }
        public string ItemPickBatchKey { get; set; }

        public void ResetValues()
        {
            ProgramCode = 0;
            PiTypeCode = default(PitypeCode);
            ItemPickBatchKey = null;
        }
    }
}
