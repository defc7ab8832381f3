/*
 * Models a scanned item in two shapes: CurrentItemModel, the working item for a warehouse scan
 * with print and unit-of-measure counts, and DelItemLookupFull, a flat transaction line carrying
 * item, bin, lot or serial, order, job and user-defined fields. Both keep their data in plain
 * properties. The few computed members read Valuation or the alternate item code to choose a
 * label, a display code or a print count. CurrentItemModel's valuation check goes through a
 * virtual property, so a subclass that overrides Valuation changes what QtyToPrint returns.
 */
using System;
using SQLite;

namespace Evtetro.WMS.Desktop.DataAccess
{
    /// <summary>
    /// Entity model to provide information about currently scanned items
    /// </summary>
    public class CurrentItemModel : IBusinessStringEntity
    {
        public CurrentItemModel()
        {
        }

        /// <summary>
        /// The warehouse wizard's item: the code scanned, in the given warehouse and company.
        /// </summary>
        public CurrentItemModel(string itemCode, string warehouseCode, string companyInfo, ERP.ErpProfile profile)
        {
            // The warehouse code is kept only inside the new Item and Location objects, not on
            // this model itself, and ID and the quantity fields stay at their defaults.
            ItemCode = itemCode;
            CompanyCode = companyInfo;
            Item = new ERP.ItemRecord { ItemCode = itemCode, WarehouseCode = warehouseCode };
            Location = new ERP.ItemLocation { WarehouseCode = warehouseCode };
        }

        public ERP.ItemRecord Item { get; set; }
        public ERP.ItemLocation Location { get; set; }
        public bool UseItemBasedLot { get; set; }
        /// <summary>
        /// Starts false and can only become true through Finish. Nothing in this class sets it
        /// back, so a finished item stays finished for the life of the object.
        /// </summary>
        public bool IsFinished { get; private set; }

        public void Finish()
        {
            IsFinished = true;
        }

        public virtual string ID { get; set; }
        public virtual string CompanyCode { get; set; }
        public virtual string ItemCode { get; set; }
        public virtual string ItemCodeDesc { get; set; }
        public virtual string Valuation { get; set; }
        public virtual string ProductType { get; set; }
        public virtual decimal QtyScanned { get; set; }
        public virtual decimal AliasQty { get; set; }
        public virtual string AliasDescription { get; set; }
        public virtual string StandardUnitOfMeasure { get; set; }
        public bool MultiBinDisabled { get; set; }
        public virtual bool InActiveItem { get; set; }
        /// <summary>
        /// Both backing counts default to 1 rather than 0, so a freshly built model reports one
        /// unit per barcode and one copy to print.
        /// </summary>
        private decimal _uomEachQty = 1;

        decimal _QtyToPrint = 1;

        /// <summary>
        /// This will be used to Print specified quantity of similar barcodes.
        /// </summary>
        public virtual decimal QtyToPrint
        {
            get
            {
                // Valuation may be null here. For valuation "6", which DelItemLookupFull
                // labels "Serial No.", the stored count is ignored and 1 is always returned.
                if (Valuation == "6")
                {
                    return 1;
                }
                return _QtyToPrint;
            }
            // The setter stores the value even when Valuation is "6". If Valuation later changes
            // to anything else, for example "5", the getter returns this stored count again
            // instead of 1.
            set { _QtyToPrint = value; }
        }

        /// <summary>
        /// Used to keep track of the quantity of each barcode type the user wants to print.
        /// </summary>
        public virtual decimal UomEachQty
        {
            get { return _uomEachQty; }
            set { _uomEachQty = value; }
        }
    }

    /// <summary>
    /// Flat record of one transaction line that mixes item, quantity, warehouse, bin, lot or
    /// serial, order, job, labour and user-defined fields. Dates are held as strings, and no member
    /// here validates them.
    /// </summary>
    public class DelItemLookupFull : IBusinessStringEntity
    {
        public DelItemLookupFull()
        {
        }

        public string ID { get; set; }
        public string UserId { get; set; }
        public string HeaderKey { get; set; }
        public string ItemCode { get; set; }
        public string ItemDescription { get; set; }

        public decimal TransactionQuantity { get; set; }
        public string TransactionUnitOfMeasure { get; set; }
        public string TransactionDate { get; set; }
        public string DetailKey { get; set; }
        public string DistributionKey { get; set; }

        public string BinLocation { get; set; }
        public string AlternateBinLocation { get; set; }
        public string AlternateItemCode { get; set; }

        public string LotSerialNo { get; set; }
        public string WarehouseCode { get; set; }
        public string ToWarehouseCode { get; set; }

        public string CompanyCode { get; set; }
        public string ImageFile { get; set; }
        public string Valuation { get; set; }
        public string ImageUrl { get; set; }
        public bool IsDirty { get; set; }
        public bool IsScrap { get; set; }
        public bool IsMarkedForDelete { get; set; }
        public int LineCount { get; set; }

        public string PurchaseOrderNo { get; set; }
        public string SalesOrderNo { get; set; }

        public string SOInvoiceNo { get; set; }

        public string BatchNo { get; set; }
        public string JobNo { get; set; }
        public string CostCode { get; set; }
        public string GLAcc { get; set; }
        public virtual string RMANo { get; set; }
        public virtual string ReasonCode { get; set; }

        /// <summary>
        /// Maps Valuation to the caption for the lot/serial field: "5" gives "Lot No.", "6" gives
        /// "Serial No.", and any other value, including null, gives an empty string, so callers can
        /// test the result for emptiness to hide the field.
        /// </summary>
        public string LotSerialLabel
        {
            get
            {
                if (Valuation == "5")
                {
                    return "Lot No.";
                }
                if (Valuation == "6")
                {
                    return "Serial No.";
                }
                return "";
            }
        }

        public virtual int SOScanTierDistKey { get; set; }
        public virtual int SOLineSyncKey { get; set; }

        public virtual string PalletID { get; set; }

        public virtual string BillNo { get; set; }
        public virtual string Revision { get; set; }
        public virtual string Options { get; set; }
        public virtual string PackageNo { get; set; }
        public virtual string PutAwayListNo { get; set; }
        public virtual string PalletType { get; set; }
        public virtual decimal TotalCost { get; set; }
        public virtual decimal AliasQty { get; set; }
        public virtual bool MultiBinDisabled { get; set; }

        public virtual string ContainerID { get; set; }
        /// <summary>
        /// Has no storage of its own: reading or writing CountCardNo reads or writes PutAwayListNo,
        /// so setting one overwrites the other.
        /// </summary>
        public virtual string CountCardNo { get { return PutAwayListNo; } set { PutAwayListNo = value; } }
        public virtual string ScheduleNo { get; set; }

        public virtual string VendorLot { get; set; }
        public virtual string VendorExpDate { get; set; }

        public virtual string WorkTicketNo { get; set; }
        public virtual string WorkTicketStep { get; set; }
        public virtual string IsCompleted { get; set; }
        public virtual string CostMethod { get; set; }
        public virtual string EmployeeNo { get; set; }
        public virtual string EmployeeName { get; set; }
        /// <summary>
        /// Prefers the alternate item code whenever it has text. When AlternateItemCode is null or
        /// empty it falls back to ItemCode, which may itself be null.
        /// </summary>
        public string ItemCode2Display
        {
            get
            {
                if (!AlternateItemCode.IsNullOrEmpty())
                {
                    return AlternateItemCode;
                }
                else
                {
                    return ItemCode;
                }
            }
        }


        public virtual string LineKey { get; set; }
        public virtual string UDF_1 { get; set; }
        public virtual string UDF_2 { get; set; }
        public virtual string UDF_3 { get; set; }
        public virtual string UDF_4 { get; set; }
        public virtual string UDF_5 { get; set; }

        public virtual decimal UDF_N1 { get; set; }
        public virtual decimal UDF_N2 { get; set; }
        public virtual decimal UDF_N3 { get; set; }
        public virtual decimal UDF_N4 { get; set; }
        public virtual decimal UDF_N5 { get; set; }

        public virtual string TransactionName { get; set; }
        public virtual int TransactionCode { get; set; }
        public virtual int TransactionCount { get; set; }

        public virtual string DepartmentWorkedIn { get; set; }
        public virtual string WorkCenter { get; set; }
        public virtual string ActivityCode { get; set; }
        public virtual string StatusCode { get; set; }

        public virtual string Comment { get; set; }
        public virtual decimal HoursWorked { get; set; }
    }
}
