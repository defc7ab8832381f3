/*
 * Builds the address that validates one status code for a company, with the company code in the
 * path and the code as the statusCode query value. Only the company code is required to be
 * non-blank; the status code passes through as given.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.Utilities;

namespace Evtetro.WMS.Desktop.Services
{
    public sealed class StatusCodeValidationUrlBuilder : UriBuilderBase
    {
        private readonly string _companyCode;
        private readonly string _statusCode;
        private const string PATH_PATT = "api/LaborEntry/{0}/ValidateStatusCode";

        public StatusCodeValidationUrlBuilder(string webAddres, string companyCode, string statusCode)
            : base(webAddres)
        {
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
            _companyCode = companyCode;
            _statusCode = statusCode;

            _path = string.Format(PATH_PATT, _companyCode);
        }

        protected override NameValueCollection GetParameters()
        {
            return new NameValueCollection { { "statusCode", _statusCode } };
        }
    }
}
