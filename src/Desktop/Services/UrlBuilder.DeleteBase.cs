/*
 * Forms the common base for the delete request builders. It checks its inputs, stores the codes
 * and the record being deleted, and builds the request path by putting the company code into the
 * pattern's {0} slot. Three constructors serve item, employee and work-ticket deletes, and each
 * fills only the fields for its own record type.
 */
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Utilities;

namespace Evtetro.WMS.Desktop.Services
{
    public abstract class DeleteBase : UriBuilderBase
    {
        #region <<        Local Vars        <<

        protected readonly string _companyCode;
        /// <summary>
        /// Every caller shown passes the user code here, and the subclasses send it as userId or
        /// userID.
        /// </summary>
        protected readonly string _erpCode;
        protected readonly string _warehouse;
        protected readonly ExtensionMethod.TransactionCode _code;
        /// <summary>
        /// Set only by the item constructor. It stays null in employee and work-ticket builders, so
        /// their GetParameters must not read it.
        /// </summary>
        protected readonly DelItemLookupFull _item;
        /// <summary>
        /// Set only by the employee constructor.
        /// </summary>
        protected readonly DelEmployeeLookup CurrentEmployee;
        /// <summary>
        /// Set only by the work-ticket constructor.
        /// </summary>
        protected readonly DelWorkTicketLookup CurrentWorkTicket;
        #endregion

        #region <<        Construction        >>

        public DeleteBase(string webAddres, string companyCode, string erpCode, string warehouse, DelItemLookupFull item, string pathPattern, ExtensionMethod.TransactionCode code)
            : base(webAddres)
        {
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
            Assert.True(!string.IsNullOrWhiteSpace(erpCode), "");
            Assert.True(!string.IsNullOrWhiteSpace(warehouse), "");
            Assert.NotNull(item, "");
            Assert.True(!string.IsNullOrWhiteSpace(pathPattern), "");
            _companyCode = companyCode;
            _erpCode = erpCode;
            _warehouse = warehouse;
            _item = item;
            _code = code;
            // Example: pattern "api/Delete/{0}/DeleteItem" with company "C1" gives the path
            // "api/Delete/C1/DeleteItem".
            _path = string.Format(pathPattern, _companyCode);
        }
        public DeleteBase(string webAddres, string companyCode, string userID, DelEmployeeLookup employee, string pathPattern, ExtensionMethod.TransactionCode code)
            : base(webAddres)
        {
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
            Assert.True(!string.IsNullOrWhiteSpace(userID), "");
            Assert.NotNull(employee, "");
            Assert.True(!string.IsNullOrWhiteSpace(pathPattern), "");
            _companyCode = companyCode;
            // The user ID goes into _erpCode, which the subclasses send as the user parameter.
            // _warehouse and _item stay null on this path.
            _erpCode = userID;
            CurrentEmployee = employee;
            _code = code;
            _path = string.Format(pathPattern, _companyCode);
        }
        public DeleteBase(string webAddres, string companyCode, string userID, DelWorkTicketLookup workTicket, string pathPattern, ExtensionMethod.TransactionCode code)
            : base(webAddres)
        {
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
            Assert.True(!string.IsNullOrWhiteSpace(userID), "");
            Assert.NotNull(workTicket, "");
            Assert.True(!string.IsNullOrWhiteSpace(pathPattern), "");
            _companyCode = companyCode;
            _erpCode = userID;
            CurrentWorkTicket = workTicket;
            _code = code;
            _path = string.Format(pathPattern, _companyCode);
        }
        #endregion
    }
}
