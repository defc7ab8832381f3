/*
 * Common base for label print requests. It carries printer selection, label file and count, user,
 * company, warehouse and item values, plus prompt substitutions. The subclasses only add fields
 * for their own document types. Most members are virtual so a subclass can override them.
 */
using System.Collections.Generic;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop {
    /// <summary>
    /// Abstract, so a print request is always one of the typed subclasses.
    /// </summary>
    public abstract class PrintData {
        /// <summary>
        /// Starts as an empty list, so a new instance never returns null from PromptSubstitutions
        /// unless a caller assigns null.
        /// </summary>
        private List<PrintPromptSubstitution> _promptSubstitutions = new List<PrintPromptSubstitution>();

        public string PrintDirector { get; set; }

        public string PrinterName { get; set; }

        public int PrinterID { get; set; }

        public string LabelFileName { get; set; }

        public int LabelsQty { get; set; }

        public virtual bool RememberLastUsedLabel { get; set; }

        public string UserID { get; set; }

        public string CompanyCode { get; set; }

        public string WarehouseCode { get; set; }

        public string ItemCode { get; set; }

        public string ItemDescription { get; set; }

        public string UOM { get; set; }

        public string BinLocation { get; set; }

        public string LotSerial { get; set; }

        public decimal Quantity { get; set; }

        public string BatchNo { get; set; }

        public virtual string JobNo { get; set; }

        public virtual string BadgeNo { get; set; }

        public virtual string Vendor { get; set; }

        public virtual string Expiration { get; set; }

        public virtual string ManufactureDate { get; set; }

        public virtual string DeviceID { get; set; }

        public virtual int RangeQty { get; set; }

        public virtual string WorkTicket { get; set; }

        public virtual string WTStep { get; set; }

        public virtual string OrderNo { get; set; }

        public virtual string EmployeeNo { get; set; }

        public virtual string EmployeeDept { get; set; }

        public virtual string EmployeeName { get; set; }

        public virtual string CostMethod { get; set; }

        public virtual string ActivityCode { get; set; }

        public virtual string StatusCode { get; set; }

        /// <summary>
        /// The getter hands out the stored list itself. Items added through it change this object.
        /// The setter accepts any list, including null, and the getter returns it unchanged.
        /// </summary>
        public virtual List<PrintPromptSubstitution> PromptSubstitutions {
            get { return _promptSubstitutions; }
            set { _promptSubstitutions = value; }
        }
    }
}
