/*
 * Builds the batch-number validation address used by
 * LaborEntryBindingService.ValidateBatchNumberAsync. The path is fixed, and the batch number,
 * company code, employee record and current company's application module are all sent in the
 * query.
 */
using Evtetro.WMS.Desktop.Utilities;
using System.Collections.Specialized;

namespace Evtetro.WMS.Desktop.Services
{
    public class ValidateBatchNumberUriBuilder : UriBuilderBase
    {
        private readonly string _companyCode;
        private readonly string _batchNumber;
        private readonly string _employee;

        private const string PATH = "api/LaborEntry/ValidateBatchNumber";

        public ValidateBatchNumberUriBuilder(string webAddres, string companyCode, string batchNumber, string employee) : base(webAddres)
        {
            // All three inputs are required to be non-blank here, before the path is set or any
            // parameters are built.
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
            Assert.True(!string.IsNullOrWhiteSpace(batchNumber), "");
            Assert.True(!string.IsNullOrWhiteSpace(employee), "");
            _companyCode = companyCode;
            _batchNumber = batchNumber;
            _employee = employee;
            _path = PATH;
        }

        protected override NameValueCollection GetParameters()
        {
            var values = new NameValueCollection
            {
                { "batchNo", _batchNumber},
                { "companyCode", _companyCode},
                { "employeeRecord", _employee},
                {"appModule" , DeviceSettings.CurrentCompany.ApplicationModule.ToString()}
            };
            return values;
        }
    }
}
