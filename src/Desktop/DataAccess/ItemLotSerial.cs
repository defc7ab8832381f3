using System;

namespace Evtetro.WMS.Desktop.DataAccess
{
    /// <summary>
    /// Every property other than the timestamp is a string or decimal, so unset quantities read as
    /// zero, not as missing.
    /// </summary>
    public class ItemLotSerial : IBusinessStringEntity
    {
        public ItemLotSerial()
        {
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        ///
        /// <value>
        /// The identifier.
        /// </value>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the code of the item.
        /// </summary>
        ///
        /// <value>
        /// The code of the item.
        /// </value>
        public string ItemCode { get; set; }

        /// <summary>
        /// Gets or sets the lot serial no.
        /// </summary>
        ///
        /// <value>
        /// The lot serial no.
        /// </value>
        public string LotSerialNo { get; set; }

        /// <summary>
        /// Gets or sets the warehouse code.
        /// </summary>
        ///
        /// <value>
        /// The warehouse code.
        /// </value>
        public string WarehouseCode { get; set; }

        /// <summary>
        /// Gets or sets the quantity on hand.
        /// </summary>
        ///
        /// <value>
        /// The quantity on hand.
        /// </value>
        public decimal QuantityOnHand { get; set; }

        /// <summary>
        /// Gets or sets the quantity allocated.
        /// </summary>
        ///
        /// <value>
        /// The quantity allocated.
        /// </value>
        public decimal QuantityAllocated { get; set; }

        /// <summary>
        /// Gets or sets the bin location.
        /// </summary>
        ///
        /// <value>
        /// The bin location.
        /// </value>
        public string BinLocation { get; set; }
        /// <summary>
        /// Only a description; the WarehouseCode above is the value that identifies the warehouse.
        /// </summary>
        public string WarehouseDesc { get; set; }

        public string CompanyCode { get; set; }
        /// <summary>
        /// The UDF_1 to UDF_10 slots are plain strings with no type or format enforced here, so any
        /// parsing is left to whoever reads them.
        /// </summary>
        public string UDF_1 { get; set; }
        public string UDF_2 { get; set; }
        public string UDF_3 { get; set; }
        public string UDF_4 { get; set; }
        public string UDF_5 { get; set; }
        public string UDF_6 { get; set; }
        public string UDF_7 { get; set; }
        public string UDF_8 { get; set; }
        public string UDF_9 { get; set; }
        public string UDF_10 { get; set; }

        /// <summary>
        /// Defaults to DateTime.MinValue when never set, so a record never synced compares earlier
        /// than any real sync time.
        /// </summary>
        public DateTime LastLocalSync { get; set; }
    }

    /// <summary>
    /// LotSerialQty and UtilLotSnLookup declare the same members; UtilLotSnLookup makes all of them
    /// virtual, while LotSerialQty keeps the first three non-virtual.
    /// </summary>
    public class LotSerialQty
    {
        public string LotSerialNo { get; set; }
        public decimal QtyOnHand { get; set; }
        public decimal QtyAllocated { get; set; }
        /// <summary>
        /// Expiry is held as text, so sorting or comparing these values orders them as strings, not
        /// by date.
        /// </summary>
        public virtual string ExpDate { get; set; }
        public virtual string VendorLotSerialNo { get; set; }
        public virtual decimal QtyInScanning { get; set; }
        public virtual string LotLocation { get; set; }
    }

    public class BinLotSerialQty
    {
        public string LotSerialNo { get; set; }
        public decimal QuantityOnHand { get; set; }
        public string BinLocation { get; set; }
    }

    /// <summary>
    /// Here the expiry property is named ExpireDate, not ExpDate as in the other lot classes, so
    /// mapping code must use the matching name.
    /// </summary>
    public class LotSnLookup
    {
        public string LotSerialNo { get; set; }
        public decimal QtyOnHand { get; set; }
        public virtual decimal QtyAllocated { get; set; }
        public virtual string ExpireDate { get; set; }
        public virtual string Details { get; set; }
    }

    public class UtilLotSnLookup
    {
        public virtual string LotSerialNo { get; set; }
        public virtual decimal QtyOnHand { get; set; }
        public virtual decimal QtyAllocated { get; set; }
        public virtual string ExpDate { get; set; }
        public virtual string VendorLotSerialNo { get; set; }
        public virtual decimal QtyInScanning { get; set; }
        public virtual string LotLocation { get; set; }
    }
}
