// Stands in for the warehouse application's wizard field (the type of PiCurrentField).
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class PiField
    {
        public int FieldID { get; set; }
        public string Value { get; set; }
        public bool FieldValidated { get; set; }
        public EvtetroFieldType EvtetroFieldType { get; set; }
        public List<FieldCompletion> Completions { get; } = new List<FieldCompletion>();
    }
}
