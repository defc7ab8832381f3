/*
 * Builds an address with the company code in the path and the work ticket, employee number and
 * current company's application module in the query. The path pattern is the labor-entry
 * ValidateEmployeeNumber action, for example "api/LaborEntry/01/ValidateEmployeeNumber".
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.Utilities;

namespace Evtetro.WMS.Desktop.Services
{
    public sealed class UpdateLaborStatusUrlBuilder : UriBuilderBase
    {
        private readonly string _companyCode;
        private readonly string CurrentEmployeeNum;

        private readonly string _workTicket;
        private const string PATH_PATT = "api/LaborEntry/{0}/ValidateEmployeeNumber";

        public UpdateLaborStatusUrlBuilder(string webAddres, string companyCode, string workTicket, string employeeNum) : base(webAddres)
        {
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
            _companyCode = companyCode;
            CurrentEmployeeNum = employeeNum;

            _workTicket = workTicket;
            _path = string.Format(PATH_PATT, _companyCode);
        }

        protected override NameValueCollection GetParameters()
        {
            // appModule is read from DeviceSettings when the parameters are built, not when the
            // builder is constructed.
            var values = new NameValueCollection
            {
                { "workTicket", _workTicket},
                { "employeeNum",CurrentEmployeeNum },
                {"appModule", DeviceSettings.CurrentCompany.ApplicationModule.ToString()}
            };
            return values;
        }
    }
}
