/*
 * Builds the request for the frozen items of one warehouse. The company code is read from the
 * current device settings and placed in the path. The warehouse code is the only query parameter.
 */
using System.Collections.Specialized;

namespace Evtetro.WMS.Desktop.Services
{
	public class FreezeItemsLookupUrlBuilder:UriBuilderBase
	{
		private const string PATH_PATT = "api/PCbyItem/{0}/GetItemsInFreeze";
		private readonly string _companyCode;
		private readonly string _warehouseCode;
		
		public FreezeItemsLookupUrlBuilder(string webAddres, string warehouseCode):base(webAddres)
		{
            // Both the company code and the warehouse code must be non-blank. The company code is
            // captured at construction and not read again later.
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
