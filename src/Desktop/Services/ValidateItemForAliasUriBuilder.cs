/*
 * Builds the request that validates an item code for alias use. The caller supplies the company
 * code, which fills the path, and the item code, which is the only parameter.
 */
using System.Collections.Specialized;

namespace Evtetro.WMS.Desktop.Services
{
	public class ValidateItemForAliasUriBuilder: UriBuilderBase
	{
		private const string PATH_PATT = "api/Utilities/{0}/ValidateItem";
		private readonly string _companyCode;
		private readonly string _itemCode;
		
		public ValidateItemForAliasUriBuilder(string webAddress, string companyCode, string itemCode)
			:base(webAddress)
		{
			// Both codes must be non-blank. The company is not read from DeviceSettings here.
			Utilities.Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
			Utilities.Assert.True(!string.IsNullOrWhiteSpace(itemCode), "");
			
			_companyCode = companyCode;
			_itemCode = itemCode;
			_path = string.Format(PATH_PATT, _companyCode);
		}
		
		protected override NameValueCollection GetParameters()
		{
			var nameValueCollection = new NameValueCollection();
			
			nameValueCollection.Add("itemCode", _itemCode);
			
			return nameValueCollection;
		}
	}
}
