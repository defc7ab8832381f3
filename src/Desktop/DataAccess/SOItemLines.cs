/*
 * Describes a sales order line item on top of CurrentItemModel, adding quantities, warehouse and
 * bin, user-defined fields and kit data. Two groups hold logic. The unit-of-measure group derives
 * UomEachQty and UOMList from the standard and sales units. The kit group parses a raw kit key
 * whose last character may carry a Y or N flag. SalesKitLineKey returns the key with that flag
 * removed, while KitParentItem reads the flag from the raw field together with QuantityPerBill.
 * All other members are plain properties.
 */
using Evtetro.Common;
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop.DataAccess
{
    public class SOItemLines: CurrentItemModel
    {

        #region Members

        /// <summary>
        /// Holds the kit key exactly as set, possibly ending in a Y or N flag. SalesKitLineKey and
        /// KitParentItem each read this field directly.
        /// </summary>
        private string _salesKitLineKey;

        #endregion

        #region Uom

        public override string ItemCode { get; set; }
        public override string ItemCodeDesc { get; set; }
        public override string Valuation { get; set; }
        public virtual string SalesUnitOfMeasure { get; set; }

        /// <summary>
        /// The base class's UomEachQty is answered with the sales conversion factor, so it always
        /// equals SalesUMConvFctr.
        /// </summary>
        public override decimal UomEachQty
        {
            get
            {
                return SalesUMConvFctr;
            }
        }

        public virtual decimal SalesUMConvFctr { get; set; }

        /// <summary>
        /// Builds a new list on every read, so changes made to the returned list are not kept. For
        /// example, standard "EA" with sales "BOX" at factor 12 gives EA (factor 1, Standard) then
        /// BOX (factor 12, Sales). A sales unit of "EA" gives only the EA entry.
        /// </summary>
        public virtual List<UnitOfMeasure> UOMList
        {
            get
            {
                List<UnitOfMeasure> uomList = new List<UnitOfMeasure>();

                if (!string.IsNullOrWhiteSpace(StandardUnitOfMeasure))
                {
                    uomList.Add(new UnitOfMeasure()
                    {
                        UOM = StandardUnitOfMeasure,
                        ConversionFactor = decimal.One,
                        UOMType = UnitOfMeasure.Type.Standard
                    });
                }
                // The sales unit is added only if no entry already has the same code.
                // string.Equals is ordinal and case-sensitive here. If the standard unit is blank,
                // the sales unit is the only entry.
                if (!string.IsNullOrWhiteSpace(SalesUnitOfMeasure) && (!uomList.Exists(u => u.UOM.Equals(SalesUnitOfMeasure))))
                {
                    uomList.Add(new UnitOfMeasure()
                    {
                        UOM = SalesUnitOfMeasure,
                        ConversionFactor = SalesUMConvFctr,
                        UOMType = UnitOfMeasure.Type.Sales
                    });
                }

                return uomList;
            }
        } 

        #endregion

        public string LineKey { get; set; }

        public decimal QuantityOrdered { get; set; }

        public decimal QuantityShipped { get; set; }

        public virtual decimal QuantityBackOrdered { get; set; }
        public virtual decimal QuantityAllocated { get; set; }
        public virtual decimal QuantityAvailable { get; set; }

        public string WarehouseCode { get; set; }

        public string WhseBinLocation { get; set; }

        public override string ProductType { get; set; }

        public virtual string UDF_UOM_Name {get; set;}
        public virtual decimal UDF_UOM_Factor {get; set;}

        public virtual string UDF_Comment { get; set; }
        public virtual string UDF_Box { get; set; }

        public virtual string WorkTicket { get; set; }
        public virtual string CreateLevel { get; set; }
        public virtual string ShippingInterface { get; set; }
        public virtual string CreateServiceItem { get; set; }
        public virtual string ProductLine { get; set; }

        public virtual bool KitParentItem
        {
            get
            {
                // True only when the trimmed, upper-cased raw key ends in Y and QuantityPerBill is
                // exactly 0. For example, "000123Y" with QuantityPerBill 0 gives true; with
                // QuantityPerBill 1 it gives false.
                return ((_salesKitLineKey.NullToEmptyString().Trim().ToUpper().EndsWith("Y")) && (QuantityPerBill == 0));
            }
        }

        public virtual string SalesKitLineKey
        {
            get
            {
                if (_salesKitLineKey.IsNullOrEmpty())
                {
                    return string.Empty;
                }

                // The flag test is case-insensitive through ToUpper. A key with no trailing Y or
                // N, such as "000123", is returned trimmed.
                if (_salesKitLineKey.Trim().ToUpper().EndsWith("Y") || _salesKitLineKey.Trim().ToUpper().EndsWith("N"))
                {
                    // Drops the last character and trims again, so a space before the flag does
                    // not remain: " 00012 y " becomes "00012".
                    return _salesKitLineKey.Trim().Remove(_salesKitLineKey.Trim().Length - 1, 1).Trim();
                }
                return _salesKitLineKey.Trim();
            }
            set { _salesKitLineKey = value; }
        }

        public virtual decimal QuantityPerBill { get; set; }

        public virtual string WTParent { get; set; }

        public virtual string UDF_SerialRequired { get; set; }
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

        public virtual bool IsScrap { get; set; }
    }
}
