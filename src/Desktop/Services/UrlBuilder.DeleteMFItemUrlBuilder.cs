/*
 * Builds the DeleteMFItem request, which identifies the line by item code and the item's work
 * ticket number.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Services
{
    public class DeleteMFItemUrlBuilder : DeleteBase
    {
        #region <<        Construction        >>

        private const string PATH_PATT = "api/Delete/{0}/DeleteMFItem";
        public DeleteMFItemUrlBuilder(string webAddres, string companyCode, string erpCode, string warehouse, DelItemLookupFull item, ExtensionMethod.TransactionCode code)
            : base(webAddres, companyCode, erpCode, warehouse, item, PATH_PATT, code)
        {
        }

        #endregion

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            parameters.Add("warehouseCode", _warehouse);
            parameters.Add("userId", _erpCode);
            parameters.Add("itemCode", _item.ItemCode.NullToEmptyString());
            parameters.Add("tranCode", ((int)_code).ToString());
            // The work ticket number is sent where DeleteItemUrlBuilder sends an order number and
            // a lot/serial number.
            parameters.Add("workTicket", _item.WorkTicketNo.NullToEmptyString());
            return parameters;
        }
    }
}
