/*
 * Builds the request address for the labor-entry activity-code lookup. The company code goes into
 * the path and the filter goes into the query, plus the work center when one is given. For company
 * "01" the path is "api/LaborEntry/01/ActivityCodeLookup".
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.Utilities;

namespace Evtetro.WMS.Desktop.Services
{
	public sealed class ActivityCodeLookupUrlBuilder : UriBuilderBase
	{
		private readonly string _companyCode;
		private readonly string _filter;
		private readonly string _workCenter;
		private const string PATH_PATT = "api/LaborEntry/{0}/ActivityCodeLookup";

		public ActivityCodeLookupUrlBuilder(string webAddres, string companyCode, string filter, string workCenter) : base(webAddres)
		{
			Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
			_companyCode = companyCode;
			_filter = filter;
            _workCenter = workCenter;

			_path = string.Format(PATH_PATT, _companyCode);
		}
		protected override NameValueCollection GetParameters()
		{
			var values = new NameValueCollection { { "filter", _filter } }; 

            // The workCenter pair is added only when IsNullOrEmpty is false, so a caller without a
            // work center sends just the filter.
            if (!_workCenter.IsNullOrEmpty())
                values.Add("workCenter", _workCenter);
            return values;
		}
	}
}
