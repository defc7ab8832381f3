using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Services
{
    public class DeletePutAwayItemInBinUrlBuilder : DeleteBase
    {
        #region <<        构造       >>

        /// <summary>
        /// Used for put-away entries with neither a lot/serial number nor a detail key. Arguments
        /// are stored as given, nulls included, unlike DeletePutAwayItemEachUrlBuilder.
        /// </summary>
        public DeletePutAwayItemInBinUrlBuilder(string webAddres, string companyCode, string erpCode, string warehouse, DelItemLookupFull item, ExtensionMethod.TransactionCode code,  string listNo, string whsTo, string binFrom, string binTo, string palletID, string palletType)
            : base(webAddres, companyCode, erpCode, warehouse, item, PATH_PATT, code)
        {
            _listNo = listNo;
            _whseTo = whsTo;
            _binFrom = binFrom;
            _binTo = binTo;
            _palletID = palletID;
            _palletType = palletType;
        }

        #endregion

        #region <<        局部变量        >>

        // ReSharper disable once InconsistentNaming
        private const string PATH_PATT = "api/Delete/{0}/DeletePutAwayItemBinRecord";
        private readonly string _listNo;
        private readonly string _whseTo;
        private readonly string _binFrom;
        private readonly string _binTo;
        private readonly string _palletID;
        private readonly string _palletType;
        #endregion
    }
}
