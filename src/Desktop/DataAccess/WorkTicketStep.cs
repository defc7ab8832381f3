/*
 * Data holders for a work ticket step, its distribution lines by bin and lot, and a lookup pair
 * for steps. The step works out its distributed total and remaining quantity from the distribution
 * list on each read rather than storing them.
 */
using System.Collections.Generic;
using System.Linq;

namespace Evtetro.WMS.Desktop.DataAccess
{
    public class WorkTicketStep
    {
        public string StepNo { get; set; }

        public string WarehouseCode { get; set; }

        public string ItemCode { get; set; }

        public string ItemCodeDesc { get; set; }

        public string Valuation { get; set; }

        public string UnitOfMeasure { get; set; }

        public decimal UnitOfMeasureConvFactor { get; set; }

        public string LineKey { get; set; }

        public decimal QuantityRequired { get; set; }

        public decimal QuantityIssued { get; set; }

        public decimal QuantityLeft
        {
            get
            {
                // Required minus distributed, not minus QuantityIssued. For example, required 10
                // with distributions of 3 and 4.5 leaves 2.5, and the result goes negative when
                // more is distributed than required.
                return this.QuantityRequired - this.TotalDistQuantity;
            }
        }

        public decimal RequiredCompQtyPerParentQty { get; set; }

        public decimal WarehouseQuantityAvailable { get; set; }

        public decimal TotalDistQuantity
        {
            get
            {
                // Zero when the list is null or empty; this sums DistQuantity, not
                // DistQuantityStandardUom.
                decimal total = 0;
                if (this.StepDistribution != null)
                {
                    total = this.StepDistribution.Sum(c => c.DistQuantity);
                }

                return total;
            }
        }

        public bool IsMultiBinEnabled { get; set; }

        public List<WorkTicketStepDist> StepDistribution { get; set; }

        public decimal CurrentBinQuantityAvailable { get; set; }
    }

    public class WorkTicketStepDist
    {
        public string BinLocation { get; set; }

        public string LotSerialNo { get; set; }

        public decimal DistQuantity { get; set; }
        
        public decimal DistQuantityStandardUom { get; set; }
    }

    public sealed class WTStepLookup
    {
        public string ID { get; set; }

        public string WTStep { get; set; }
    }
}
