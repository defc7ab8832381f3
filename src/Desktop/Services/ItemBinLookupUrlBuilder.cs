/*
 * Builds the item lookup request scoped to one warehouse and one bin. The company code comes from
 * the current device settings and fills the path. The warehouse and bin codes are sent as query
 * parameters.
 */
using System.Collections.Specialized;

namespace Evtetro.WMS.Desktop.Services
{
	public class ItemBinLookupUrlBuilder:UriBuilderBase
	{
		private const string PATH_PATT = "api/IMRcptItem/{0}/ItemBinLookup";
		private readonly string _companyCode;
		private readonly string _warehouseCode;
		private readonly string _binCode;
		
		public ItemBinLookupUrlBuilder(string webAddres, string warehouseCode, string binCode)
			:base(webAddres)
		{
            var companyCode = DeviceSettings.CurrentCompany.ERPCode;

            Utilities.Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
			Utilities.Assert.True(!string.IsNullOrWhiteSpace(warehouseCode), "");
			// The bin code is asserted here as well. A bin must be given, which is not the case
			// for the similar freeze bin builder.
			Utilities.Assert.True(!string.IsNullOrWhiteSpace(binCode), "");
			
			_companyCode = companyCode;
			_warehouseCode = warehouseCode;
			_binCode = binCode;
			_path = string.Format(PATH_PATT, _companyCode);
		}
		
		protected override NameValueCollection GetParameters()
		{
			var nameValueCollection = new NameValueCollection();
			
			nameValueCollection.Add("warehouseCode", _warehouseCode);
			nameValueCollection.Add("binCode", _binCode);
			
			return nameValueCollection;
		}
	}
}
