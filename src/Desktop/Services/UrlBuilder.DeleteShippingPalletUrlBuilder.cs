/*
 * Builds the DeletePallet request under the api/Shipping path. It removes a shipping pallet by
 * order number and pallet ID.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Services
{
    public class DeleteShippingPalletUrlBuilder : DeleteBase
    {
        #region <<        构造       >>

        private const string PATH_PATT = "api/Shipping/{0}/DeletePallet";
        private readonly string _orderNo;
        private readonly string _palletId;
        public DeleteShippingPalletUrlBuilder(string webAddres, string companyCode, string erpCode, string warehouse, DelItemLookupFull item, ExtensionMethod.TransactionCode code, string order, string palletID)
            : base(webAddres, companyCode, erpCode, warehouse, item, PATH_PATT, code)
        {
            _palletId = palletID;
            _orderNo = order;
        }

        #endregion

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            parameters.Add("warehouseCode", _warehouse);
            parameters.Add("userId", _erpCode);
            parameters.Add("tranCode", ((int)_code).ToString());
            // Order and pallet ID are added without NullToEmptyString. DeleteReviewItem selects
            // this builder only when both are non-empty, and no item fields are sent.
            parameters.Add("orderNo", _orderNo);
            parameters.Add("palletID", _palletId);
            return parameters;
        }
    }
}
