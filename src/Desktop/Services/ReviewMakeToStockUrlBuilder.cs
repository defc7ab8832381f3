/*
 * Builds the GET URI for the DeleteMakeToStockWorkTicketLookup endpoint of the current company.
 * The query carries warehouse, user and the current company's application module.
 */
using Evtetro.WMS.Desktop.Extensions;
using Evtetro.WMS.Desktop.Utilities;
using System;
using System.Collections.Specialized;

namespace Evtetro.WMS.Desktop.Services
{
	public class ReviewMakeToStockUrlBuilder : UriBuilderBase
	{
		const string PATH_PATT = "api/Delete/{0}/DeleteMakeToStockWorkTicketLookup";

		readonly string _companyCode;
		readonly string _warehouseCode;
		readonly string _userid;
		public ReviewMakeToStockUrlBuilder(string webAddres,
										  string warehouseCode,
										  string userId)
			: base(webAddres)
		{
			var companyCode = DeviceSettings.CurrentCompany.ERPCode;

			Assert.True(!string.IsNullOrWhiteSpace(companyCode));
			Assert.True(!string.IsNullOrWhiteSpace(userId));

			_companyCode = companyCode;
			// The warehouse is optional here and is not asserted; it goes through
			// NullToEmptyString.
			_warehouseCode = warehouseCode.NullToEmptyString();
			_userid = userId;
			_path = String.Format(PATH_PATT, _companyCode);
		}

		protected override NameValueCollection GetParameters()
		{
			// appModule is read from the current company each time the URI is built, not at
			// construction.
			var parameters = new NameValueCollection
			{
				{ "warehouseCode", _warehouseCode },
				{ "userID", _userid },
				{"appModule", DeviceSettings.CurrentCompany.ApplicationModule.ToString() }
			};

			return parameters;
		}
	}

}
