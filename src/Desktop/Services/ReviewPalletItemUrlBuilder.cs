/*
 * Builds the GET URI for the same DeleteItemLookupFull endpoint as ReviewItemUrlBuilder. Instead
 * of an order number, it sends a requireCountPalletItems flag along with warehouse, user and the
 * numeric transaction code.
 */
using Evtetro.WMS.Desktop.Extensions;
using Evtetro.WMS.Desktop.Utilities;
using System;
using System.Collections.Specialized;

namespace Evtetro.WMS.Desktop.Services
{
	public class ReviewPalletItemUrlBuilder : UriBuilderBase
	{
		const string PATH_PATT = "api/Delete/{0}/DeleteItemLookupFull";

		readonly string _companyCode;
		readonly string _warehouseCode;
		readonly string _userid;
		readonly string _orderNo;
		readonly bool _requireCountPalletItems;
		readonly ExtensionMethod.TransactionCode _code;
		public ReviewPalletItemUrlBuilder(string webAddres,
										  string warehouseCode,
										  string userId,
										  ExtensionMethod.TransactionCode code,  bool requireCountPalletItems)
		: base(webAddres)
		{
			var companyCode = DeviceSettings.CurrentCompany.ERPCode;

			Assert.True(!string.IsNullOrWhiteSpace(companyCode));

			// The warehouse may be blank only for RMAReceipt.
			if (code != ExtensionMethod.TransactionCode.RMAReceipt)
			{
				Assert.True(!string.IsNullOrWhiteSpace(warehouseCode));
			}
			Assert.True(!string.IsNullOrWhiteSpace(userId));

			_companyCode = companyCode;
			_warehouseCode = warehouseCode;
			_userid = userId;
			_code = code;
			_requireCountPalletItems = requireCountPalletItems;
			_path = String.Format(PATH_PATT, _companyCode);
		}

		protected override NameValueCollection GetParameters()
		{
			// The flag is formatted with bool.ToString, so it is sent as "True" or "False".
			var parameters = new NameValueCollection
			{
				{ "warehouseCode", _warehouseCode },
				{ "userID", _userid },
				{"tranCode", ((Int32)_code).ToString() },
				 { "requireCountPalletItems", _requireCountPalletItems.ToString() }
			};

			return parameters;
		}
	}

}
