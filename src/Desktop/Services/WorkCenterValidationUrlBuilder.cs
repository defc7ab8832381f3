/*
 * Builds the URL that checks a single work center. The company code, which must not be blank, goes
 * into the path, and the work center becomes the only query value.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.Utilities;

namespace Evtetro.WMS.Desktop.Services
{
    /// <summary>
    /// e.g. http://localhost/api/LaborEntry/TrainerL01/ValidateWorkCenter?workcenter=MAINT     
    /// </summary>
    public sealed class WorkCenterValidationUrlBuilder : UriBuilderBase
    {
        private const string PATH_PATT = "api/LaborEntry/{0}/ValidateWorkCenter";

        private readonly string _companyCode;
        private readonly string _workCenter;

        public WorkCenterValidationUrlBuilder(string webAddres, string companyCode, string workCenter) : base(webAddres)
        {
            Assert.True(!string.IsNullOrWhiteSpace(companyCode), "One of the params is invalid.");
            _companyCode = companyCode;
            _workCenter = workCenter;
            // For example, company C1 gives api/LaborEntry/C1/ValidateWorkCenter.
            _path = string.Format(PATH_PATT, _companyCode);
        }

        protected override NameValueCollection GetParameters()
        {
            var parameters = new NameValueCollection();

            // The parameter key is workCenter. The work center itself isn't checked here, so a
            // blank or null value is passed on as it is.
            parameters.Add("workCenter", _workCenter);

            return parameters;
        }
    }
}
