/*
 * Builds the DeletePutAwayItemEachRecord request for a put-away line identified by detail key.
 * Along with the key it carries the list number, the destination warehouse, source and destination
 * bins, and pallet data. DeletePutAwayReviewItem fills binFrom from the item's BinLocation and
 * binTo from its AlternateBinLocation.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Services
{
    public class DeletePutAwayItemEachUrlBuilder : DeleteBase
    {
        #region <<        构造       >>

        /// <summary>
        /// This builder applies NullToEmptyString at construction to every value except listNo.
        /// GetParameters therefore adds those fields directly, while listNo is still converted when
        /// sent.
        /// </summary>
        public DeletePutAwayItemEachUrlBuilder(string webAddres, string companyCode, string erpCode, string warehouse, DelItemLookupFull item, ExtensionMethod.TransactionCode code,  string listNo, string whsTo, string binFrom, string binTo, string palletID, string palletType)
            : base(webAddres, companyCode, erpCode, warehouse, item, PATH_PATT, code)
        {
            _listNo = listNo;
            _whseTo = whsTo.NullToEmptyString();
            _binFrom = binFrom.NullToEmptyString();
            _binTo = binTo.NullToEmptyString();
            _palletID = palletID.NullToEmptyString();
            _palletType = palletType.NullToEmptyString();
        }

        #endregion

        #region <<        局部变量        >>

        // ReSharper disable once InconsistentNaming
        private const string PATH_PATT = "api/Delete/{0}/DeletePutAwayItemEachRecord";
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
            parameters.Add("tranCode", ((int)_code).ToString());
            // The line is identified by detail key alone; unlike the in-bin and lot/serial
            // put-away builders, no item code is sent.
            parameters.Add("detailKey", _item.DetailKey.NullToEmptyString());
            parameters.Add("listNo", _listNo.NullToEmptyString());
            parameters.Add("warehouseTo", _whseTo);
            parameters.Add("binFrom", _binFrom);
            parameters.Add("binTo", _binTo);
            parameters.Add("palletID", _palletID);
            parameters.Add("palletType", _palletType);
            return parameters;
        }
    }
}
