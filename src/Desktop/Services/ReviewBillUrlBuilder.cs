/*
 * Builds the GET URI for the DeleteBillLookupFull endpoint. The path is keyed by the current
 * company's ERP code, and the query carries warehouse, user and the transaction code as a number.
 */
using Evtetro.WMS.Desktop.Extensions;
using Evtetro.WMS.Desktop.Utilities;
using System;
using System.Collections.Specialized;

namespace Evtetro.WMS.Desktop.Services
{
    public class ReviewBillUrlBuilder: UriBuilderBase
    {
        const string PATH_PATT = "api/Delete/{0}/DeleteBillLookupFull";

        readonly string _companyCode;
        readonly string _warehouseCode;
        readonly string _userid;
        readonly ExtensionMethod.TransactionCode _code;
        public ReviewBillUrlBuilder(string webAddres,
                                          string warehouseCode,
                                          string userId, ExtensionMethod.TransactionCode code)
            : base(webAddres)
        {
            // The company comes from DeviceSettings.CurrentCompany, not from a parameter, so it
            // has to be set before construction or the assertion below fails.
            var companyCode = DeviceSettings.CurrentCompany.ERPCode;

            Assert.True(!string.IsNullOrWhiteSpace(companyCode));
            Assert.True(!string.IsNullOrWhiteSpace(warehouseCode));
            Assert.True(!string.IsNullOrWhiteSpace(userId));

            _companyCode = companyCode;
            _warehouseCode = warehouseCode;
            _userid = userId;
            _code = code;
            _path = String.Format(PATH_PATT, _companyCode);
        }

        protected override NameValueCollection GetParameters()
        {
            // tranCode is the enum's underlying integer as text, e.g. a code whose value is 5 is
            // sent as "5".
            var parameters = new NameValueCollection
            {
                { "warehouseCode", _warehouseCode },
                { "userID", _userid },
                {"tranCode", ((Int32)_code).ToString() }
            };

            return parameters;
        }
    }
}
