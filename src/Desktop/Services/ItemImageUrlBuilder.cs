/*
 * Builds the request that fetches an item's image by item code. The path holds the company code
 * taken from the current device settings. The item code is passed as the only parameter.
 */
using System.Collections.Specialized;

namespace Evtetro.WMS.Desktop.Services
{
	public class ItemImageUrlBuilder:UriBuilderBase
	{
		private const string PATH_PATT = "api/Item/{0}/GetImageFromCode";
		private readonly string _companyCode;
		private readonly string _itemCode;
		
		public ItemImageUrlBuilder(string webAddres, string itemCode):base(webAddres)
		{
            var companyCode = DeviceSettings.CurrentCompany.ERPCode;
            
            Utilities.Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
			Utilities.Assert.True(!string.IsNullOrWhiteSpace(itemCode), "");
			
			_companyCode = companyCode;
			_itemCode = itemCode;
			_path = string.Format(PATH_PATT, _companyCode);
		}
		
		protected override NameValueCollection GetParameters()
		
		{
			var nameValueCollection =new NameValueCollection();
			// The item code is sent unchanged. Its non-blank check in the constructor is the only
			// guard on it.
			nameValueCollection.Add("itemCode", _itemCode);
			
			return nameValueCollection;
		}
	}
}
