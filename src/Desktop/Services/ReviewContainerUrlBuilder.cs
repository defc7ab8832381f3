/*
 * Builds the GET URI for the DeleteContainerItemLookup endpoint of the current company, sending
 * only the container id and the user as query parameters.
 */
using Evtetro.WMS.Desktop.Extensions;
using Evtetro.WMS.Desktop.Utilities;
using System;
using System.Collections.Specialized;

namespace Evtetro.WMS.Desktop.Services
{
	public class ReviewContainerUrlBuilder: UriBuilderBase
    {
        const string PATH_PATT = "api/Delete/{0}/DeleteContainerItemLookup";

        readonly string _companyCode;
        readonly string _containerID;
        readonly string _userid;
        public ReviewContainerUrlBuilder(string webAddres,
                                          string containerID,
                                          string userId)
            : base(webAddres)
        {
            // Company, container and user must all be non-blank, and the company is read from
            // DeviceSettings.CurrentCompany at construction.
            var companyCode = DeviceSettings.CurrentCompany.ERPCode;

            Assert.True(!string.IsNullOrWhiteSpace(companyCode));
            Assert.True(!string.IsNullOrWhiteSpace(containerID));
            Assert.True(!string.IsNullOrWhiteSpace(userId));

            _companyCode = companyCode;
            _containerID = containerID;
            _userid = userId;

            _path = String.Format(PATH_PATT, _companyCode);
        }

        protected override NameValueCollection GetParameters()
        {
            // No warehouse or transaction code is sent for containers.
            var parameters = new NameValueCollection
            {
                { "containerID", _containerID },
                { "userID", _userid }
            };

            return parameters;
        }
    }
}
