/*
 * Builds the request for the employee lookup used in delete review. It sends the user id and a
 * transaction code. The company code comes from the current device settings and fills the path.
 */
using System.Collections.Specialized;

namespace Evtetro.WMS.Desktop.Services
{
	public class ReviewEmployeeUrlBuilder:UriBuilderBase
	{
		private const string PATH_PATT = "api/Delete/{0}/DeleteEmployeeLookup";
		private readonly string _companyCode;
		private readonly string _userid;
		private readonly ExtensionMethod.TransactionCode _code;
		
		public ReviewEmployeeUrlBuilder(string webAddres, string userId, ExtensionMethod.TransactionCode code)
			:base(webAddres)
		{
			var companyCode = DeviceSettings.CurrentCompany.ERPCode;
			Utilities.Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");
			Utilities.Assert.True(!string.IsNullOrWhiteSpace(userId), "");
			_companyCode = companyCode;
			_userid = userId;
			_code = code;
			_path = string.Format(PATH_PATT, _companyCode);
		}
		
		protected override NameValueCollection GetParameters() 
		{
			var nameValueCollection = new NameValueCollection();
			
			nameValueCollection.Add("userID", _userid);
			// The enum goes out as its numeric value, not its name. For example, a member whose
			// value is 3 is sent as "3".
			nameValueCollection.Add("tranCode", ((int)_code).ToString());
			
			return nameValueCollection;
		}
	}
}
