/*
 * Builds the request for api/MFSetup/Get through the UriBuilderBase GetParameters override,
 * sending the device id, a Base64 form of the default setup's "WebAddress:Port" text and the force
 * flag as query parameters.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Services
{
    public class SetupUrlBuilder : UriBuilderBase
    {
        private const string PATH = @"api/MFSetup/Get";

        private readonly string _deviceId;
        private readonly bool _forceReload;

        public SetupUrlBuilder(string webAddres, string deviceId, bool forceReload = false) : base(webAddres)
        {
            // The device id must not be blank.
            Evtetro.WMS.Desktop.Utilities.Assert.True(!String.IsNullOrWhiteSpace(deviceId), "");
            _deviceId = deviceId;
            _forceReload = forceReload;
            _path = PATH;
        }

        protected override NameValueCollection GetParameters()
        {
            // The WebAddress and Port are joined with ':' and encoded as UTF-8 bytes, which the
            // next line turns into Base64.
            var addressBytes = Encoding.UTF8.GetBytes(String.Format("{0}:{1}", DeviceSettings.DefaultSetup.WebAddress, DeviceSettings.DefaultSetup.Port));
            var addressString = Convert.ToBase64String(addressBytes);

            var nv = new System.Collections.Specialized.NameValueCollection();
            nv.Add("deviceId", _deviceId);
            nv.Add("address", addressString);
            // bool.ToString gives "True" or "False".
            nv.Add("force", _forceReload.ToString());

            return nv;
        }
    }
}
