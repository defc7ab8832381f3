/*
 * Builds the paged request for one company's item list. The constructor puts the company code into
 * the path. GetParameters sends the sync date along with the CurrentPage and PageSize that
 * PagedUriBuilder holds.
 */
using System.Collections.Specialized;
using System;

namespace Evtetro.WMS.Desktop.Services
{
	public class AllItemsUrlBuilder:PagedUriBuilder
	{
		private const string PATH_PATT = "api/Item/{0}/GetItemsWMS";
		private readonly string _companyCode;
		private readonly DateTime _syncDate;
		
		public AllItemsUrlBuilder(string webAddres, string companyCode,DateTime syncDate):base(webAddres)
		{
			Utilities.Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
			_companyCode = companyCode;
			_syncDate = syncDate;
			_path = string.Format(PATH_PATT, _companyCode);
		}

		protected override NameValueCollection GetParameters()
		{
			var parameters = new NameValueCollection();
			// The "s" format gives yyyy-MM-ddTHH:mm:ss with no offset suffix, so the text stays
			// the same whatever Culture is set.
			parameters.Add("syncDate", _syncDate.ToString("s", Culture));
			parameters.Add("currentPage", CurrentPage.ToString());
			parameters.Add("pageSize", PageSize.ToString());
			return parameters;
		}
	}
}
