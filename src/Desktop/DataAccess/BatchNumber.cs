namespace Evtetro.WMS.Desktop.DataAccess
{
    /// <summary>
    /// A batch, or the batch-entry setting of one company, module and batch type.
    /// </summary>
    public class BatchNumber
    {
        public string CompanyCode { get; set; }
        public string ModuleCode { get; set; }
        public string BatchType { get; set; }
        public string SubBatchType { get; set; }
        public bool EnableBatchEntry { get; set; }
        public string BatchNo { get; set; }
        public string Comment { get; set; }
    }
}
