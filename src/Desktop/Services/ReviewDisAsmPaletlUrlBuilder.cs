/*
 * Builds the GET URI for the DeleteDisAmPalletLookup endpoint of the current company, sending the
 * user and the transaction code as its integer value.
 */
using Evtetro.WMS.Desktop.Extensions;
using Evtetro.WMS.Desktop.Utilities;
using System;
using System.Collections.Specialized;

namespace Evtetro.WMS.Desktop.Services
{
	public class ReviewDisAsmPaletlUrlBuilder : UriBuilderBase
	{
		const string PATH_PATT = "api/Delete/{0}/DeleteDisAmPalletLookup";

		readonly string _companyCode;
		readonly string _userid;
		readonly ExtensionMethod.TransactionCode _code;
		public ReviewDisAsmPaletlUrlBuilder(
										string webAddres,
										string userId, ExtensionMethod.TransactionCode code)
			: base(webAddres)
		{
			var companyCode = DeviceSettings.CurrentCompany.ERPCode;

			Assert.True(!string.IsNullOrWhiteSpace(companyCode));
			Assert.True(!string.IsNullOrWhiteSpace(userId));
			_companyCode = companyCode;
			_userid = userId;
			_code = code;
			_path = String.Format(PATH_PATT, _companyCode);
		}

		protected override NameValueCollection GetParameters()
		{
			// No warehouse is sent; the query has only these two keys.
			var parameters = new NameValueCollection
			{
				{ "userID", _userid },
				{"tranCode", ((Int32)_code).ToString() }
			};

			return parameters;
		}
	}

}
