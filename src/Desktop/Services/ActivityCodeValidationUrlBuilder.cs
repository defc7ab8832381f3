/*
 * Builds the address that asks the labor-entry API to validate one activity code for a company.
 * The company code goes in the path, and the activity code, plus an optional work center, go in
 * the query.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.Utilities;

namespace Evtetro.WMS.Desktop.Services
{
	public sealed class ActivityCodeValidationUrlBuilder : UriBuilderBase
	{
		private readonly string _companyCode;
		private readonly string _activityCode;
        private readonly string _workCenter;
		private const string PATH_PATT = "api/LaborEntry/{0}/ValidateActivityCode";

		/// <summary>
		/// workCenter defaults to an empty string, which GetParameters treats as absent and leaves
		/// out of the query.
		/// </summary>
		public ActivityCodeValidationUrlBuilder(string webAddres, string companyCode, string activityCode, string workCenter = "") : base(webAddres)
		{
			Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
			_companyCode = companyCode;
			_activityCode = activityCode;
            _workCenter = workCenter;

			_path = string.Format(PATH_PATT, _companyCode);
		}
		protected override NameValueCollection GetParameters()
		{
			var values = new NameValueCollection { { "activityCode", _activityCode } };
            if (!_workCenter.IsNullOrEmpty())
                values.Add("workCenter", _workCenter);
            return values;

		}
	}
}
