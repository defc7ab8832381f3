/*
 * Builds the DeletePutAwayLotSerial request for a put-away line that carries a lot/serial number.
 * It sends the item code and lot/serial number plus the list number, destination warehouse, bins
 * and pallet data.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Services
{
    public class DeletePutAwayLotSerialUrlBuilder : DeleteBase
    {
        #region <<        构造       >>

        public DeletePutAwayLotSerialUrlBuilder(string webAddres, string companyCode, string erpCode, string warehouse, DelItemLookupFull item, ExtensionMethod.TransactionCode code,  string listNo, string whsTo, string binFrom, string binTo, string palletID, string palletType)
            : base(webAddres, companyCode, erpCode, warehouse, item, PATH_PATT, code)
        {
            _listNo = listNo;
            // Values are stored exactly as given and are converted with NullToEmptyString only
            // when the parameters are built.
            _whseTo = whsTo;
            _binFrom = binFrom;
            _binTo = binTo;
            _palletID = palletID;
            _palletType = palletType;
        }

        #endregion

        #region <<        局部变量        >>

        // ReSharper disable once InconsistentNaming
        private const string PATH_PATT = "api/Delete/{0}/DeletePutAwayLotSerial";
        private readonly string _listNo;
        private readonly string _whseTo;
        private readonly string _binFrom;
        private readonly string _binTo;
        private readonly string _palletID;
        private readonly string _palletType;
        #endregion

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            parameters.Add("warehouseCode", _warehouse);
            parameters.Add("userId", _erpCode);
            parameters.Add("itemCode", _item.ItemCode.NullToEmptyString());
            parameters.Add("tranCode", ((int)_code).ToString());
            // The lot/serial number comes from the item, and DeletePutAwayReviewItem picks this
            // builder whenever that number is non-empty, before it checks the detail key.
            parameters.Add("lotSn", _item.LotSerialNo.NullToEmptyString());
            parameters.Add("listNo", _listNo.NullToEmptyString());
            parameters.Add("warehouseTo", _whseTo.NullToEmptyString());
            // binFrom and binTo come from the item's BinLocation and AlternateBinLocation when
            // called from DeletePutAwayReviewItem.
            parameters.Add("binFrom", _binFrom.NullToEmptyString());
            parameters.Add("binTo", _binTo.NullToEmptyString());
            parameters.Add("palletID", _palletID.NullToEmptyString());
            parameters.Add("palletType", _palletType.NullToEmptyString());
            return parameters;
        }
    }
}
