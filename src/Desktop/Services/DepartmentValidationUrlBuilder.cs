/*
 * Builds the address that validates a department entry for a company. The company code is placed
 * in the path, and the value to check is sent as the miscellaneousCode query parameter together
 * with the current company's application module.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.Utilities;

namespace Evtetro.WMS.Desktop.Services
{
    public sealed class DepartmentValidationUrlBuilder : UriBuilderBase
    {
        private readonly string _companyCode;
        private readonly string _miscellaneousCode;
        private const string PATH_PATT = "api/LaborEntry/{0}/ValidateDepartment";

        public DepartmentValidationUrlBuilder(string webAddres, string companyCode, string miscellaneousCode)
            : base(webAddres)
        {
            // Only the company code is required here; a null or blank miscellaneous code is passed
            // on unchanged.
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
            _companyCode = companyCode;
            _miscellaneousCode = miscellaneousCode;

            _path = string.Format(PATH_PATT, _companyCode);
        }

        protected override NameValueCollection GetParameters()
        {
            var values = new NameValueCollection
            {
                { "miscellaneousCode", _miscellaneousCode },
                { "appModule", DeviceSettings.CurrentCompany.ApplicationModule.ToString()}
            };
            return values;
        }
    }
}
