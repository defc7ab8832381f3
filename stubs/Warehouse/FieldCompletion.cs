// Stands in for the warehouse application's field completion command (an entry of PiField.Completions).
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class FieldCompletion
    {
        public string FieldCode { get; set; }
        public string Value { get; set; }
    }
}
