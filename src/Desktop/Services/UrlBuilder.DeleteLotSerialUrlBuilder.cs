using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Services
{
    public class DeleteLotSerialUrlBuilder : DeleteBase
    {
        #region <<        构造       >>

        private const string PATH_PATT = "api/Delete/{0}/DeleteLotSerial";
        private readonly string _orderNo;
        /// <summary>
        /// In DeleteReviewComponent the bill number arrives here as orderNo.
        /// </summary>
        public DeleteLotSerialUrlBuilder(string webAddres, string companyCode, string erpCode, string warehouse, DelItemLookupFull item, ExtensionMethod.TransactionCode code, string orderNo)
            : base(webAddres, companyCode, erpCode, warehouse, item, PATH_PATT, code)
        {
            _orderNo = orderNo;
        }

        #endregion
    }
}
