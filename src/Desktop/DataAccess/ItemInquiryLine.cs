/*
 * Holds item inquiry results. ItemInquiryLine extends the shared current-item model with company,
 * units of measure, stock quantities, lot/serial, bin and warehouse data, plus a list of aliases.
 * ItemInquiryLineMicro is a slim code-and-details row. Neither type has logic beyond the
 * constructor.
 */
using System.Collections.Generic;
using Evtetro.Common.Model;

namespace Evtetro.WMS.Desktop.DataAccess
{
    public class ItemInquiryLine : CurrentItemModel
    {
        public ItemInquiryLine()
        {
            // Starts as an empty list so aliases can be added at once, but the public setter can
            // still replace it with another list or null.
            Aliases = new List<string>();
        }

        public string Company { get; set; }

        public string SalesUnitOfMeasure { get; set; }

        public string PurchaseUnitOfMeasure { get; set; }

        public string CommentText { get; set; }

        public string ImageFile { get; set; }

        public string LotSerialNo { get; set; }

        public string WarehouseCode { get; set; }

        public int LotSerialCount { get; set; }

        public decimal? QuantityOnHand { get; set; }

        public decimal? QuantityAllocated { get; set; }

        public string BinLocation { get; set; }

        public int LineCount { get; set; }

        public List<string> Aliases { get; set; }
    }
    public class ItemInquiryLineMicro
    {
        public string ID { get; set; }

        public string Code { get; set; }

        public string Details { get; set; }

        public string LineCount { get; set; }
    }

}
