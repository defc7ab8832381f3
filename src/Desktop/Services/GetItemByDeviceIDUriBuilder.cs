/*
 * Builds the wave-pick request that asks for an item by device id. The caller supplies both the
 * company code, which goes into the path, and the device id, which is the single query parameter.
 */
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Services
{
	public class GetItemByDeviceIDUriBuilder: UriBuilderBase
	{
		private const string PATH_PATT = "api/WavePick/{0}/GetItemByDeviceID";
		private readonly string _companyCode;
		private readonly string _deviceID;
		
		/// <summary>
		/// Unlike the builders that read DeviceSettings.CurrentCompany, this one takes the company
		/// code as an argument, so the caller picks the company.
		/// </summary>
		public GetItemByDeviceIDUriBuilder(string webAddress, string companyCode, string deviceID)
			: base(webAddress)
		{
			Utilities.Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
			Utilities.Assert.True(!string.IsNullOrWhiteSpace(deviceID), "");
			
			_companyCode = companyCode;
			_deviceID = deviceID;
			_path = string.Format(PATH_PATT, _companyCode);
		}
		
		protected override NameValueCollection GetParameters()
		{
			var nameValueCollection = new NameValueCollection();
			
			nameValueCollection.Add("deviceID", _deviceID);
			
			return nameValueCollection;
		}
	}
}
