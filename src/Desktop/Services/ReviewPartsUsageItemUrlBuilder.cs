/*
 * Builds the GET URI for the DeletePartsUsageItemLookup endpoint of the current company. The query
 * carries warehouse, user, the numeric transaction code, a work ticket, and the current company's
 * application module.
 */
using Evtetro.WMS.Desktop.Extensions;
using Evtetro.WMS.Desktop.Utilities;
using System;
using System.Collections.Specialized;

namespace Evtetro.WMS.Desktop.Services
{
	public class ReviewPartsUsageItemUrlBuilder : UriBuilderBase
	{
		const string PATH_PATT = "api/Delete/{0}/DeletePartsUsageItemLookup";

		readonly string _companyCode;
		readonly string _warehouseCode;
		readonly string _userid;
		readonly string _orderNo;
		readonly string _workTicket;
		readonly ExtensionMethod.TransactionCode _code;
		public ReviewPartsUsageItemUrlBuilder(string webAddres,
										  string warehouseCode,
										  string userId,
										  ExtensionMethod.TransactionCode code, string workTicket)
		: base(webAddres)
		{
			var companyCode = DeviceSettings.CurrentCompany.ERPCode;

			Assert.True(!string.IsNullOrWhiteSpace(companyCode));
			// The warehouse may be blank only for RMAReceipt; the work ticket is not checked.
			if (code != ExtensionMethod.TransactionCode.RMAReceipt)
			{
				Assert.True(!string.IsNullOrWhiteSpace(warehouseCode));
			}
			Assert.True(!string.IsNullOrWhiteSpace(userId));

			_companyCode = companyCode;
			_warehouseCode = warehouseCode;
			_userid = userId;
			_code = code;
			_workTicket = workTicket;
			_path = String.Format(PATH_PATT, _companyCode);
		}

		protected override NameValueCollection GetParameters()
		{
			// appModule is read from DeviceSettings each time GetUri runs.
			var parameters = new NameValueCollection
			{
				{ "warehouseCode", _warehouseCode },
				{ "userID", _userid },
				{"tranCode", ((Int32)_code).ToString() },
				 { "workTicket", _workTicket },
				 { "appModule", DeviceSettings.CurrentCompany.ApplicationModule.ToString() }
			};

			return parameters;
		}
	}

}
