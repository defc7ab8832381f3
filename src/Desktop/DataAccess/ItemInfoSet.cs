/*
 * Extends the inherited item model with unit-of-measure, quantity, cost, bin and user-defined
 * field values for one item, mostly as settable properties. Two read-only properties derive values
 * from the others: UOMList turns the standard, sales and purchase unit settings into a list of
 * UnitOfMeasure entries, and TypedValuation converts the Valuation text into a ValuationType. Both
 * are recomputed on each read, so they reflect the current property values.
 */
using System.Collections.Generic;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.DataAccess
{
    public class ItemInfoSet : CurrentItemModel
    {
        /// <summary>
        /// Valuation Number
        /// </summary>
        public override string Valuation { get; set; }

        public string SalesUnitOfMeasure { get; set; }

        /// <summary>
        /// Factor paired with SalesUnitOfMeasure; UOMList copies it unchanged into the sales entry.
        /// </summary>
        public decimal SalesUMConvFctr { get; set; }

        public string PurchaseUnitOfMeasure { get; set; }

        /// <summary>
        /// Factor paired with PurchaseUnitOfMeasure; UOMList copies it unchanged into the purchase
        /// entry.
        /// </summary>
        public decimal PurchaseUMConvFctr { get; set; }

        ///<summary>
        ///Where item is stored.
        ///</summary>
        public string WhseBinLocation { get; set; }

        public decimal QuantityOnHand { get; set; }

        public virtual decimal QuantityCollected { get; set; }

        /// <summary>
        /// Typed as a whole number, unlike the other quantity properties, which are decimals.
        /// </summary>
        public virtual int QuantityCounted { get; set; }

        public virtual decimal QuantityOnPO { get; set; }

        public virtual decimal QuantityOnSO { get; set; }

        public virtual decimal QuantityOnBO { get; set; }

        public virtual decimal QuantityOnOrder { get; set; }

        public virtual decimal QuantityPerBill { get; set; }

        public virtual string Comment { get; set; }

        public virtual string PrimaryVendorNo { get; set; }

        /// <summary>
        /// Builds a new list on every read in a fixed order: standard, sales, purchase. Any unit
        /// whose name is null, empty or whitespace is skipped. The standard entry always gets
        /// factor 1.0, and the other two take their own factor fields unchanged, even when zero.
        /// For example, standard "EA", sales "CS" with factor 12 and a blank purchase unit yield
        /// two entries: EA at 1.0 and CS at 12. Changes made to the returned list are not kept.
        /// </summary>
        public virtual List<UnitOfMeasure> UOMList
        {
            get
            {
                var lUOM = new List<UnitOfMeasure>();
                if (!string.IsNullOrWhiteSpace(this.StandardUnitOfMeasure))
                {
                    lUOM.Add(new UnitOfMeasure
                        {
                            UOM = this.StandardUnitOfMeasure,
                            ConversionFactor = 1.0M,
                            UOMType = UnitOfMeasure.Type.Standard
                        });
                }


                if (!string.IsNullOrWhiteSpace(this.SalesUnitOfMeasure))
                {
                    lUOM.Add(new UnitOfMeasure
                        {
                            UOM = this.SalesUnitOfMeasure,
                            ConversionFactor = this.SalesUMConvFctr,
                            UOMType = UnitOfMeasure.Type.Sales
                        });
                }

                if (!string.IsNullOrWhiteSpace(this.PurchaseUnitOfMeasure))
                {
                    lUOM.Add(new UnitOfMeasure
                        {
                            UOM = this.PurchaseUnitOfMeasure,
                            ConversionFactor = this.PurchaseUMConvFctr,
                            UOMType = UnitOfMeasure.Type.Purchase
                        });
                }

                return lUOM;
            }
        }

        /// <summary>
        /// Blank or whitespace Valuation maps to ValuationType.None. Otherwise the text is parsed
        /// with int.Parse and cast to the enum, so non-numeric text throws FormatException on read.
        /// </summary>
        public ValuationType TypedValuation
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.Valuation))
                    return ValuationType.None;
                else
                    return (ValuationType)int.Parse(this.Valuation);

            }
        }

        public virtual PalletInfoSet Pallet { get; set; }
        
        public virtual string ProductLine { get; set; }

        //----从Sage拿到的User-Defined Fields信息
        public virtual string UDF_UOM_Name { get; set; }

        public virtual decimal UDF_UOM_Factor { get; set; }

        public virtual string UDF_Comment { get; set; }

        public virtual decimal UDF_STD_SHIP_QTY { get; set; }

        public virtual decimal UDF_CARTON_QUANTITY { get; set; }

        public virtual string UDF_DEFAULT_COST_CODE { get; set; }

        public virtual string UDF_DEFAULT_COST_TYPE { get; set; }
        //----从Sage拿到的User-Defined Fields信息

        //用于物流操作的Item额外信息
        public virtual decimal StandardUnitCost { get; set; }

        public virtual decimal AverageUnitCost { get; set; }

        public virtual decimal UnitCost { get; set; }

        public virtual string LastPhysCountDate { get; set; }

        public virtual decimal ReorderPointQty { get; set; }

        public virtual decimal QuantityInShipping { get; set; }

        public virtual decimal StandardUnitPrice { get; set; }

        public virtual string Cycle { get; set; }

        public virtual string LastSoldDate { get; set; }

        public virtual string LastReceiptDate { get; set; }

        public virtual decimal QuantityMin { get; set; }

        public virtual decimal QuantityMax { get; set; }

        public virtual string PrimaryBin { get; set; }

        public virtual bool MultiBinDisabledTo { get; set; }

        /// <summary>
        /// Ten free-form text slots, UDF_1 to UDF_10, are followed by ten decimal slots, UDF_D1 to
        /// UDF_D10. The decimal slots read as 0 until set.
        /// </summary>
        public virtual string UDF_1 { get; set; }

        public virtual string UDF_2 { get; set; }
      
        public virtual string UDF_3 { get; set; }
      
        public virtual string UDF_4 { get; set; }
      
        public virtual string UDF_5 { get; set; }
      
        public virtual string UDF_6 { get; set; }
      
        public virtual string UDF_7 { get; set; }
      
        public virtual string UDF_8 { get; set; }
       
        public virtual string UDF_9 { get; set; }
      
        public virtual string UDF_10 { get; set; }
      
        public virtual decimal UDF_D1 { get; set; }
      
        public virtual decimal UDF_D2 { get; set; }
      
        public virtual decimal UDF_D3 { get; set; }
      
        public virtual decimal UDF_D4 { get; set; }
      
        public virtual decimal UDF_D5 { get; set; }
      
        public virtual decimal UDF_D6 { get; set; }
      
        public virtual decimal UDF_D7 { get; set; }
      
        public virtual decimal UDF_D8 { get; set; }
       
        public virtual decimal UDF_D9 { get; set; }
      
        public virtual decimal UDF_D10 { get; set; }

        public virtual string ScannedAliasItemNo { get; set; }

        public decimal QtyInScanning { get; set; }

        #region Constructor
        /// <summary>
        /// Assigns nothing, so strings start null and numbers start at zero until assigned.
        /// </summary>
        public ItemInfoSet() 
        {
           
        }
        #endregion
    }
}
