/*
 * Builds the GET URI for one company's PopulateUtilTransaction endpoint, carrying alias item, item
 * code, user and device id as query parameters, plus a description when one is given. The
 * constructor checks the inputs and fixes the path once. UriBuilderBase.GetUri calls GetParameters
 * each time a URI is produced, so the device id is read from DeviceSettings at that moment, not at
 * construction.
 */
using Evtetro.WMS.Desktop.Utilities;
using Xamarin.Forms;
using System;
using System.Collections.Specialized;
using Evtetro.WMS.Desktop.Extensions;

namespace Evtetro.WMS.Desktop.Services
{
    public class PopulateAliasItemTransactionUrlBuilder: UriBuilderBase
    {
        /// <summary>
        /// {0} receives the company code, e.g. company "C1" gives
        /// api/Populate/C1/PopulateUtilTransaction.
        /// </summary>
        const string PATH_PATT = "api/Populate/{0}/PopulateUtilTransaction";

        readonly string _companyCode;
        readonly string _itemCode;
        readonly string _userId;
        readonly string _aliasItem;
        readonly string _description;

        public PopulateAliasItemTransactionUrlBuilder(string webAddres,
                                          string companyCode,
                                          string userId,
                                          string itemCode,
                                          string aliasItem,
                                          string description)
            : base(webAddres)
        {
            // Company, item, user and alias must be non-blank; the description is not checked.
            Assert.True(!string.IsNullOrWhiteSpace(companyCode));
            Assert.True(!string.IsNullOrWhiteSpace(itemCode));
            Assert.True(!string.IsNullOrWhiteSpace(userId));
            Assert.True(!string.IsNullOrWhiteSpace(aliasItem));

            _companyCode = companyCode;
            _itemCode = itemCode;
            _userId = userId;
            _aliasItem = aliasItem;
            // The description goes through NullToEmptyString, and an empty result makes
            // GetParameters leave the description key out.
            _description = description.NullToEmptyString();

            _path = String.Format(PATH_PATT, _companyCode);
        }

        protected override NameValueCollection GetParameters()
        {
            var parameters = default(NameValueCollection);

            // Only a non-empty description adds the description key; otherwise the query has just
            // the four other keys.
            if (!string.IsNullOrEmpty(_description))
            {
                parameters = new NameValueCollection
                    {
                        { "aliasItem", _aliasItem },
                        { "itemCode", _itemCode },
                        { "masUserID", _userId },
                        { "deviceId", DeviceSettings.DeviceId },
                        { "description",  _description }
                    };

            }
            else
            {
                parameters = new NameValueCollection
                    {
                        { "aliasItem", _aliasItem },
                        { "itemCode", _itemCode },
                        { "masUserID", _userId },
                        { "deviceId", DeviceSettings.DeviceId },
                    };
            }
            return  parameters ;
        }
    }
}
