/*
 * Models printer setup as a tree. A print director holds printers, and each printer holds settings
 * and labels that map a transaction type to a label pattern. Each label holds prompt
 * substitutions. LastUsedLabel records the pattern last picked for a director, printer and
 * transaction type.
 */
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop.DataAccess
{
    public class PrintDirector
    {
        public string ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Printers, Settings and Labels are not initialised and stay null until assigned.
        /// </summary>
        public List<Printer> Printers { get; set; }
    }

    public class Printer
    {
        public int ID { get; set; }
        public string Name { get; set; }

        public List<PrinterSetting> Settings { get; set; }
        public List<PrintLabel> Labels { get; set; }
    }

    public class PrinterSetting
    {
        public string TranType { get; set; }
        public string LabelPattern { get; set; }
    }

    public class PrintLabel
    {
        public int ID { get; set; }
        public string UserID { get; set; }
        public string WarehouseCode { get; set; }
        public string TranType { get; set; }
        public string LabelPattern { get; set; }
        public bool IsDefault { get; set; }

        /// <summary>
        /// Starts as an empty list, so a new label can take substitutions without a null check.
        /// </summary>
        private List<PrintPromptSubstitution> _promptSubstitutions = new List<PrintPromptSubstitution>();
        public List<PrintPromptSubstitution> PromptSubstitutions
        {
            get { return _promptSubstitutions; }
            set { _promptSubstitutions = value; }
        } 
    }

    public class LastUsedLabel
    {
        public int ID { get; set; }
        /// <summary>
        /// Typed to match the string ID of PrintDirector and the int ID of Printer.
        /// </summary>
        public string PrintDirectorID { get; set; }
        public int PrinterID { get; set; }
        public string TranType { get; set; }
        public string LastUseLabelPattern { get; set; }
    }

    public class PrintPromptSubstitution
    {
        public string ID { get; set; }
        public string PromptMessage { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public string ReplacementText { get; set; }
        public string Formatting { get; set; }
    }
}
