/*
 * Adds bin location and lot or serial number to SOItemLines and overrides QuantityAvailable;
 * SOLineDist builds on that with sync and distribution keys, quantities, a primary-bin flag and a
 * sort code.
 */
namespace Evtetro.WMS.Desktop.DataAccess
{
    public class SOItemLinesDist : SOItemLines
    {
        public virtual string BinLocation { get; set; }
        public virtual string LotSerialNo { get; set; }
        public override decimal QuantityAvailable { get; set; }
    }

    public class SOLineDist : SOItemLinesDist
    {
        public virtual int LineSyncKey { get; set; }
        public virtual int LineDistKey { get; set; }
        /// <summary>
        /// A separate auto-property from the inherited QuantityAvailable, so setting one leaves the
        /// other unchanged.
        /// </summary>
        public virtual decimal QtyAvailable { get; set; }
        public virtual decimal QtyAllocated { get; set; }
        public virtual bool PrimaryBinLocation { get; set; }
        public virtual string SortCode { get; set; }
    }
}
