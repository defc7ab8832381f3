/*
 * Builds the GET URI for the DeleteComponentLookupFull endpoint of the current company. The query
 * carries warehouse, user, the numeric transaction code, and the bill number and revision that
 * pick out one bill's components. All values are checked and fixed at construction; only the
 * company comes from DeviceSettings.
 */
using Evtetro.WMS.Desktop.Extensions;
using Evtetro.WMS.Desktop.Utilities;
using System;
using System.Collections.Specialized;

namespace Evtetro.WMS.Desktop.Services
{
    public class ReviewComponentUrlBuilder: UriBuilderBase
    {
        const string PATH_PATT = "api/Delete/{0}/DeleteComponentLookupFull";

        readonly string _companyCode;
        readonly string _warehouseCode;
        readonly string _userid;
        readonly ExtensionMethod.TransactionCode _code;
        readonly string _billNo;
        readonly string _revision;
        public ReviewComponentUrlBuilder(string webAddres,
                                          string warehouseCode,
                                          string userId,
                                          ExtensionMethod.TransactionCode code, string billNo, string revision)
            : base(webAddres)
        {
            // The company ERP code is read from the current company once, at construction, and
            // only goes into the path.
            var companyCode = DeviceSettings.CurrentCompany.ERPCode;

            Assert.True(!string.IsNullOrWhiteSpace(companyCode));
            Assert.True(!string.IsNullOrWhiteSpace(warehouseCode));
            Assert.True(!string.IsNullOrWhiteSpace(userId));
            // Bill number and revision must also be non-blank, unlike the bill-level builder.
            Assert.True(!string.IsNullOrWhiteSpace(billNo));
            Assert.True(!string.IsNullOrWhiteSpace(revision));

            _companyCode = companyCode;
            _warehouseCode = warehouseCode;
            _userid = userId;
            _code = code;
            _billNo = billNo;
            _revision = revision;

            _path = String.Format(PATH_PATT, _companyCode);
        }

        protected override NameValueCollection GetParameters()
        {
            // tranCode is sent as the enum's integer value; all five keys are always present.
            var parameters = new NameValueCollection
            {
                { "warehouseCode", _warehouseCode },
                { "userID", _userid },
                {"tranCode", ((Int32)_code).ToString() },
                 { "billNo", _billNo },
                  { "revision", _revision }
            };

            return parameters;
        }
    }
}
