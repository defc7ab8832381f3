// Stands in for the warehouse application's ApplicationState.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public static class ApplicationState
    {
        public const string ERROR_ALERT_TITLE = "Error";
        public const string INVALID_SERIAL = "Invalid Serial Number";
        public const string INVALID_LOT_FIELD = "Invalid Lot";
        public const string WINDOW_SERIAL_LOOKUP = "Serial Lookup";
        public const string LOT_TO_SERIAL = "LOT";

        public const int ITEM_CODE_INDEX = 0;
        public const int LOCATION_CODE_INDEX = 1;
        public const int LOT_INDEX = 2;

        public const int WORKCENTER = 1;
        public const int EMP_DEPT = 2;
        public const int DEPARTMENT = 3;

        public const string QC_CHECK = "QC";
        public const string RECEIVING = "R";
        public const string SERIAL = "Serial";

        public const string Wiz_QUALITY_CHECKLIST = "Wiz_QUALITY_CHECKLIST";
        public const string Wiz_RECEIVING = "Wiz_RECEIVING";

        public const string ASN_DATA = "ASN_DATA";
        public const string PALLET_DATA = "PALLET_DATA";
        public const string STR_DATA = "STR_DATA";
        public const string PICK_TICKET_DATA = "PICK_TICKET_DATA";
        public const string INVOICE_REVIEW = "INVOICE_REVIEW";
        public const string BATCH_INVOICE_REVIEW = "BATCH_INVOICE_REVIEW";
        public const string PACK_SLIP_REVIEW = "PACK_SLIP_REVIEW";
        public const string ITEM_PICK = "ITEM_PICK";
        public const string ITEM_XFER = "ITEM_XFER";
        public const string LOT_XFER = "LOT_XFER";
        public const string LOT_NUMBER_XFER = "LOT_NUMBER_XFER";
        public const string PALLET_XFER = "PALLET_XFER";
        public const string SERIALTRF = "SERIALTRF";
        public const string STANDARD_COST_CHANGE = "STANDARD_COST_CHANGE";
        public const string ITEM_LOOK_UP = "ITEM_LOOK_UP";
        public const string PICK_WO = "PICK_WO";
    }
}
