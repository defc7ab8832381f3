/*
 * Builds the request for a warehouse's freeze items with a multi-bin flag. The caller gives the
 * company code for the path, and the warehouse code and flag go out as parameters.
 */
using System.Collections.Specialized;
namespace Evtetro.WMS.Desktop.Services
{
	public class WarehouseFreezeItemsUrlBuilder : UriBuilderBase
	{
		private const string PATH_PATT = "api/PCbyItem/{0}/GetFreezeItems";
		private readonly string _companyCode;
		private readonly string _warehouseCode;
		private readonly bool _useMultiBin;
		
		public WarehouseFreezeItemsUrlBuilder(string webAddres, string companyCode, string warehouseCode, bool useMultiBin):base(webAddres)
		{
			Utilities.Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
			Utilities.Assert.True(!string.IsNullOrWhiteSpace(warehouseCode), "");
			
			_companyCode = companyCode;
			_warehouseCode = warehouseCode;
			_useMultiBin = useMultiBin;
			_path = string.Format(PATH_PATT, _companyCode);
		}

		protected override NameValueCollection GetParameters()
		{
			var parameters = new NameValueCollection();
			parameters.Add("warehouseCode", _warehouseCode);
			// For example, useMultiBin true is sent as "true", not "True", because of ToLower.
			parameters.Add("useMultiBin", _useMultiBin.ToString().ToLower());
			return parameters;
		}
	}
}
