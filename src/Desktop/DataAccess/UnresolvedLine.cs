/*
 * Describes a sales order line's shipping state: quantities ordered, shipped, backordered,
 * allocated, available and left to ship, plus item, kit, unit-of-measure, bin and comment data.
 * QtyLeft2Ship is stored as set, not computed from the other quantities. ItemDescription,
 * SalesKitLineKey and SmartPartNo pass their field through NullToEmptyString on read.
 * UnitOfMeasure returns its field unchanged, so it can come back null.
 */
using Evtetro.Common;
namespace Evtetro.WMS.Desktop.DataAccess
{
    public class UnresolvedLine
    {

        #region Members

        private string itemDescription;

        private string salesKitLineKey;

        private string unitOfMeasure;

        private string smartPartNo; 

        #endregion

        public virtual string LineKey { get; set; }

        public virtual string ItemCode { get; set; }

        public virtual decimal QtyLeft2Ship { get; set; }
        public virtual decimal QtyOrdered { get; set; }
        public virtual decimal QtyBackordered { get; set; }
        public virtual decimal QtyShipped { get; set; }
        public virtual decimal QtyAllocated { get; set; }

        public virtual string ItemDescription
        {
            get { return itemDescription.NullToEmptyString(); }
            set { itemDescription = value; }
        }

        public virtual string SalesKitLineKey
        {
            // Unlike SOItemLines.SalesKitLineKey, the stored key is returned with no trimming and
            // no removal of a trailing Y or N flag.
            get { return salesKitLineKey.NullToEmptyString(); }
            set { salesKitLineKey = value; }
        }
        
        public virtual string WarehouseCode { get; set; }
        public virtual string UnitOfMeasure
        {
            get { return unitOfMeasure; }
            set { unitOfMeasure = value; }
        }
        
        /// <summary>
        /// This is the only property here that is not virtual, so a derived class cannot override
        /// it.
        /// </summary>
        public decimal UnitOfMeasureConvFactor { get; set; }
        
        public virtual string SmartPartNo
        {
            get { return smartPartNo.NullToEmptyString(); }
            set { smartPartNo = value; }
        }

        public virtual decimal QtyAvailable { get; set; }        

        /// <summary>
        /// This is the working default bin
        /// </summary>
        public virtual string DefaultBinLocation { get; set; }

        public virtual string CommentText { get; set; }

        public virtual bool IsScrap { get; set; }
    }
}
