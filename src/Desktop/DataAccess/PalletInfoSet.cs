/*
 * Models pallets for lookup and inquiry. PalletInfoSet carries one pallet's type, place, size and
 * contents, and can hold nested pallets of its own type, which forms a tree. PalletItemLookup rows
 * describe stock on a pallet. The micro, form and inquiry types are short list rows that point at
 * a pallet ID.
 */
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop.DataAccess
{
    public class PalletInfoSet
    {
        public string PalletID { get; set; }

        /// <summary>
        /// The pallet's code, which is its ID.
        /// </summary>
        public string PalletCode => PalletID;

        public string PalletType { get; set; }

        public string PalletTypeDesc { get; set; }

        public string WarehouseCode { get; set; }

        public string BinLocation { get; set; }

        /// <summary>
        /// Not initialised, so it stays null until a caller assigns it.
        /// </summary>
        public List<string> Items { get; set; }

        /// <summary>
        /// Each child is itself a PalletInfoSet and may hold further children; the list is null
        /// until assigned.
        /// </summary>
        public List<PalletInfoSet> NestedPallet { get; set; }

        /// <summary>
        /// Set on its own rather than derived from NestedPallet, so callers must keep the two
        /// consistent.
        /// </summary>
        public virtual bool HasNestedPallets { get; set; }

        public decimal TotalQty { get; set; }

        public virtual string Alias { get; set; }

        public virtual string ToPalletIDLink { get; set; }

        public virtual string PalletDesc { get; set; }

        public virtual bool HasRcvdItems { get; set; }

        public virtual decimal Length { get; set; }

        public virtual decimal Width { get; set; }

        public virtual decimal Height { get; set; }

        public virtual decimal Weight { get; set; }

        /// <summary>
        /// Initialised to an empty list, so PalletItems on a new instance is not null unless a
        /// caller sets null.
        /// </summary>
        private List<PalletItemLookup> _palletItems = new List<PalletItemLookup>();
        public List<PalletItemLookup> PalletItems
        {
            get { return _palletItems; }
            set { _palletItems = value; }
        }

    }

    public class PalletItemLookup
    {
        public string ItemCode { get; set; }

        public string WarehouseCode { get; set; }

        public decimal QuantityAllocated { get; set; }

        public decimal QuantityAllocatedOther { get; set; }

        public decimal QuantityOnHand { get; set; }

        public string PalletId { get; set; }
        public string ToPalletIDLink { get; set; }

        public bool IsOnSalesOrder { get; set; }

        public string SalesOrderNo { get; set; }

        public string LotSerialNo { get; set; }

        public string BinLocation { get; set; }

        public string ItemCodeDesc { get; set; }

        public string Valuation { get; set; }
    }

    public class PalletLookupMicro
    {
        public string PalletID { get; set; }

        public string Details { get; set; }

        /// <summary>
        /// A string here, unlike the int LineCount on item inquiry lines.
        /// </summary>
        public string LineCount { get; set; }

        public long Index { get; set; }
    }
    
    public class PalletInquiryLine : IBusinessStringEntity
    {
        public string CompanyCode { get; set; }

        public string ID { get; set; }

        public string PalletID { get; set; }
    }

    public class PalletLookupFormMicro : PalletLookupMicro
    {
        /// <summary>
        /// Adds its own string ID next to the inherited PalletID.
        /// </summary>
        public string ID { get; set; }
        public string FONT_COLOR { get; set; }

    }

}
