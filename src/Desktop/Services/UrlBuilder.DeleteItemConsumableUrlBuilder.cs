/*
 * Builds the DeleteMFRecord request for a work ticket. The same path is used by the employee
 * builder, and the transaction code is supplied by the caller.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Services
{
    /// <summary>
    /// 删除工单记录--SU工单
    /// </summary>
    public class DeleteWorkTicketUrlBuilder : DeleteBase
    {
        private const string PATH_PATT = "api/Delete/{0}/DeleteMFRecord";

        #region <<        Construction        >>
        public DeleteWorkTicketUrlBuilder(string webAddres, string companyCode, string userID, DelWorkTicketLookup workTicket, ExtensionMethod.TransactionCode tranCode)
            : base(webAddres, companyCode, userID, workTicket, PATH_PATT, tranCode)
        {
        }
        #endregion

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();
            // _erpCode holds the user ID from the work-ticket constructor, and both keys come from
            // CurrentWorkTicket. _item is null here.
            parameters.Add("userID", _erpCode);
            parameters.Add("tranCode", ((int)_code).ToString());
            parameters.Add("headerKey", CurrentWorkTicket.HeaderKey.NullToEmptyString());
            parameters.Add("detailKey", CurrentWorkTicket.DetailKey.NullToEmptyString());
            return parameters;
        }
    }
}
