/*
 * Carries the settings for one batch or item posting request. These cover company, user, device
 * and warehouse context; the item with its quantities, bin, lot and order references; pallet data;
 * ten user-defined text fields; three groups of extra header, line and distribution values; and
 * options that steer how records are created. Most members are plain settable properties. Three
 * options get non-default starting values from their backing fields.
 */
namespace Evtetro.WMS.Desktop.DataAccess  
{
    public class PopulateItem
    {
        #region Getter Setters
        /// <summary>
        /// Starts as true rather than the bool default of false.
        /// </summary>
        private bool _getQtyCounted = true;
        /// <summary>
        /// Starts at -1 rather than 0, and the setter accepts any int value.
        /// </summary>
        private int _qtyRange = -1;

        private bool _oneHeader = true; //  Determines whether to create one record in Evtetro.Sage_To_Hdr or one each

        public string BatchNo { get; set; }

        public string CompanyCode { get; set; }

        public string MasUserID { get; set; }

        public string DeviceID { get; set; }

        public string WarehouseCode { get; set; }

        public string ItemCode { get; set; }

        public string ItemCodeDesc { get; set; }

        public string Valuation { get; set; }

        public string UOM { get; set; }

        /// <summary>
        /// Qty and AliasQty are separate decimals that default to 0, and nothing here converts one
        /// into the other.
        /// </summary>
        public decimal Qty { get; set; }

        public decimal AliasQty { get; set; }

        public bool AccumulateQty { get; set; }

        public string BinLocation { get; set; }

        public string Lotsn { get; set; }

        public string LineKey { get; set; }

        public string OrderNo { get; set; }

        public bool AllowMultiUser { get; set; }

        public string PalletID { get; set; }

        public string PalletType { get; set; }

        public bool GetQtyCounted
        {
            get { return this._getQtyCounted; }
            set { this._getQtyCounted = value; }
        }

        public int QtyRange
        {
            get { return this._qtyRange; }
            set { this._qtyRange = value; }
        }

        #region user defined fields
        //int User Defined Fields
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
        #endregion

        #region BinMovement related fields

        /// <summary>
        /// Header group, made of five text slots MD_Hdr_S1 to S5 and five decimal slots MD_Hdr_N1
        /// to N5. The line and distribution groups below repeat the same five-and-five layout.
        /// </summary>
        public string MD_Hdr_S1 { get; set; }

        public string MD_Hdr_S2 { get; set; }

        public string MD_Hdr_S3 { get; set; }

        public string MD_Hdr_S4 { get; set; }

        public string MD_Hdr_S5 { get; set; }
        public decimal MD_Hdr_N1 { get; set; }
        public decimal MD_Hdr_N2 { get; set; }
        public decimal MD_Hdr_N3 { get; set; }
        public decimal MD_Hdr_N4 { get; set; }
        public decimal MD_Hdr_N5 { get; set; }


        /// <summary>
        /// Line-level group, with the same layout as the header group.
        /// </summary>
        public string MD_Line_S1 { get; set; }

        public string MD_Line_S2 { get; set; }

        public string MD_Line_S3 { get; set; }

        public string MD_Line_S4 { get; set; }

        public string MD_Line_S5 { get; set; }

        public decimal MD_Line_N1 { get; set; }

        public decimal MD_Line_N2 { get; set; }

        public decimal MD_Line_N3 { get; set; }

        public decimal MD_Line_N4 { get; set; }

        public decimal MD_Line_N5 { get; set; }


        /// <summary>
        /// Distribution-level group, with the same layout again.
        /// </summary>
        public string MD_Dist_S1 { get; set; }

        public string MD_Dist_S2 { get; set; }

        public string MD_Dist_S3 { get; set; }

        public string MD_Dist_S4 { get; set; }

        public string MD_Dist_S5 { get; set; }

        public decimal MD_Dist_N1 { get; set; }

        public decimal MD_Dist_N2 { get; set; }

        public decimal MD_Dist_N3 { get; set; }

        public decimal MD_Dist_N4 { get; set; }

        public decimal MD_Dist_N5 { get; set; }

        #endregion

        /// <summary>
        /// Public wrapper for _oneHeader, which starts as true.
        /// </summary>
        public bool OneHeader
        {
            get { return this._oneHeader; }
            set { this._oneHeader = value; }
        }

        public string BatchComment { get; set; }

        /// <summary>
        /// Virtual, unlike most members here, so a derived class can override it; it defaults to
        /// false.
        /// </summary>
        public virtual bool EnableAutoSend { get; set; }

        public virtual string EmployeeNumber { get; set; }

        #endregion

        #region Constructor
        public PopulateItem()
        { }
        #endregion
    }
}
