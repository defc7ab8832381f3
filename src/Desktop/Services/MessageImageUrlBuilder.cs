/*
 * Builds the request that downloads a media file by name for the current company. The company code
 * from the device settings fills the path, and the file name is sent as the parameter.
 */
using System.Collections.Specialized;

namespace Evtetro.WMS.Desktop.Services
{
	public class MessageImageUrlBuilder:UriBuilderBase
	{
		private const string PATH_PATT = "api/Enterprise/{0}/GetMediaFile";
		private readonly string _companyCode;
		private readonly string _filename;
		
		public MessageImageUrlBuilder(string webAddres, string filename):base(webAddres)
		{
			var companyCode = DeviceSettings.CurrentCompany.ERPCode;
			Utilities.Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
			Utilities.Assert.True(!string.IsNullOrWhiteSpace(filename), "");
			
			_companyCode = companyCode;
			_filename = filename;
			_path = string.Format(PATH_PATT, _companyCode);
		}
		
		protected override NameValueCollection GetParameters()
		{
			var nameValueCollection =new NameValueCollection();
			// The file name goes out under the key "id", not "filename".
			nameValueCollection.Add("id", _filename);
			
			return nameValueCollection;
		}
	}
}
