/*
 * Builds the receipt item lookup request for one warehouse. It takes the company code from the
 * current device settings for the path and sends the warehouse code as its single parameter.
 */
using System.Collections.Specialized;
namespace Evtetro.WMS.Desktop.Services
{
	public class ItemLookupUrlBuilder:UriBuilderBase
	{
		private const string PATH_PATT = "api/IMRcptItem/{0}/ItemLookup";
		private readonly string _companyCode;
		private readonly string _warehouseCode;
		
		public ItemLookupUrlBuilder(string webAddres, string warehouseCode):base(webAddres)
        {
            // The company code is captured here, once, and both codes must be non-blank.
            var companyCode = DeviceSettings.CurrentCompany.ERPCode;

            Utilities.Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
			Utilities.Assert.True(!string.IsNullOrWhiteSpace(warehouseCode), "");
			
			_companyCode = companyCode;
			_warehouseCode = warehouseCode;
			_path = string.Format(PATH_PATT, _companyCode);
		}
		
		protected override NameValueCollection GetParameters()
		{
			var nameValueCollection = new NameValueCollection();
			
			nameValueCollection.Add("warehouseCode", _warehouseCode);
			
			return nameValueCollection;
		}
	}
}
