/*
 * Builds the GET URI for the DeleteItemLookupFull endpoint of the current company. The query
 * carries warehouse, user, the numeric transaction code and an order number.
 */
using Evtetro.WMS.Desktop.Extensions;
using Evtetro.WMS.Desktop.Utilities;
using System;
using System.Collections.Specialized;

namespace Evtetro.WMS.Desktop.Services
{
	public class ReviewItemUrlBuilder : UriBuilderBase
	{
		const string PATH_PATT = "api/Delete/{0}/DeleteItemLookupFull";

		readonly string _companyCode;
		readonly string _warehouseCode;
		readonly string _userid;
		readonly string _orderNo;
		readonly ExtensionMethod.TransactionCode _code;
		public ReviewItemUrlBuilder(string webAddres,
										  string warehouseCode,
										  string userId,
										  ExtensionMethod.TransactionCode code, string orderNo = "")
		: base(webAddres)
		{
			var companyCode = DeviceSettings.CurrentCompany.ERPCode;

			Assert.True(!string.IsNullOrWhiteSpace(companyCode));

			// The warehouse may be blank only for RMAReceipt; every other code asserts it is
			// present.
			if(code!= ExtensionMethod.TransactionCode.RMAReceipt)
            {
				Assert.True(!string.IsNullOrWhiteSpace(warehouseCode));
			}
			Assert.True(!string.IsNullOrWhiteSpace(userId));

			_companyCode = companyCode;
			_warehouseCode = warehouseCode;
			_userid = userId;
			_code = code;
			_orderNo = orderNo;
			_path = String.Format(PATH_PATT, _companyCode); ;
		}

		protected override NameValueCollection GetParameters()
		{
			// orderNo is always sent, as an empty value when the caller gave none.
			var parameters = new NameValueCollection
			{
				{ "warehouseCode", _warehouseCode },
				{ "userID", _userid },
				{"tranCode", ((Int32)_code).ToString() },
				{"orderNo", _orderNo}
			};

			return parameters;
		}
	}

}
