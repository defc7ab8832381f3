/*
 * Extends the scanned-item model with catalogue data: costs, prices, sales and purchase units with
 * their conversion factors, flags, images, user-defined fields, and alias and lot/serial lists.
 * Two computed members interpret that data. TypedValuation turns the valuation string into an
 * enum, and UOMList assembles the units the item can be handled in.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace Evtetro.WMS.Desktop.DataAccess
{
    public class Item : CurrentItemModel, IBusinessStringEntity
    {
        public Item() { }
        public double StandardUnitCost { get; set; }
        public double StandardUnitPrice { get; set; }
        public string PurchaseUnitOfMeasure { get; set; }
        public string SalesUnitOfMeasure { get; set; }
        public decimal SalesUMConvFctr { get; set; }
        public decimal PurchaseUMConvFctr { get; set; }

        public string TaxClass { get; set; }
        /// <summary>
        /// Overrides the base property, so the base class's QtyToPrint check for valuation "6"
        /// reads this value.
        /// </summary>
        public override string Valuation { get; set; }
        public string AllowBackOrders { get; set; }
        public string AllowReturns { get; set; }
        public string AllowDiscount { get; set; }
        public string ItemType { get; set; }

        public string ImageFile { get; set; }


        public string ExtendedDescription { get; set; }
        public string DefaultWarehouseCode { get; set; }
        public bool ManualInputItem { get; set; }

        public double QuantityOnHand { get; set; }
        public int LotSerialCount { get; set; }

        public double QuantityAllocated { get; set; }

        public override string ProductType { get; set; }

        public string ProductLine { get; set; }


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

        public DateTime LastLocalSync { get; set; }

        public List<AliasItem> AliasItems { get; set; }
        public List<ItemLotSerial> ItemLotSerials { get; set; }

        public byte[] Image { get; set; }

        public DateTime DateUpdated { get; set; }
        public double TimeUpdated { get; set; }
        public string ImageUrl { get; set; }

        /// <summary>
        /// A blank or whitespace valuation gives ValuationType.None. Any other text goes through
        /// int.Parse, so non-numeric text throws FormatException, and a number with no matching
        /// enum member is cast through unchanged.
        /// </summary>
        public ValuationType TypedValuation
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Valuation))
                    return ValuationType.None;
                return (ValuationType)int.Parse(Valuation);
            }
        }

        /// <summary>
        /// Builds a new list on every read, so edits to the returned list are lost. The standard
        /// unit comes first with factor 1, then the sales and purchase units, each skipped when
        /// blank or already listed under the same case-sensitive code. Example: standard "EA",
        /// sales "EA" and purchase "BX" with factor 12 give EA 1 and BX 12.
        /// </summary>
        public virtual List<UnitOfMeasure> UOMList
        {
            get
            {
                var uomList = new List<UnitOfMeasure>();
                if (!string.IsNullOrWhiteSpace(StandardUnitOfMeasure))
                    uomList.Add(new UnitOfMeasure
                    {
                        UOM = StandardUnitOfMeasure,
                        ConversionFactor = 1
                    });
                if (!string.IsNullOrWhiteSpace(SalesUnitOfMeasure) &
                    !uomList.Exists(u => u.UOM.Equals(SalesUnitOfMeasure)))
                    uomList.Add(new UnitOfMeasure
                    {
                        UOM = SalesUnitOfMeasure,
                        ConversionFactor = SalesUMConvFctr
                    });

                if (!string.IsNullOrWhiteSpace(PurchaseUnitOfMeasure) &
                    !uomList.Exists(u => u.UOM.Equals(PurchaseUnitOfMeasure)))
                    uomList.Add(new UnitOfMeasure
                    {
                        UOM = PurchaseUnitOfMeasure,
                        ConversionFactor = PurchaseUMConvFctr
                    });

                return uomList;
            }
        }

        /// <summary>
        /// Declares a new property that hides CurrentItemModel.MultiBinDisabled rather than
        /// overriding it, so code holding the object as a CurrentItemModel reads and writes a
        /// different value.
        /// </summary>
        public bool MultiBinDisabled { get; set; }
    }
}
