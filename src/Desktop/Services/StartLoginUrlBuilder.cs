/*
 * Builds the first login request. Its fixed path has no company segment. The device id and the
 * user id are sent as parameters, and LoginService supplies the user id the person typed.
 */
using Evtetro.WMS.Desktop.Utilities;
using System.Collections.Specialized;

namespace Evtetro.WMS.Desktop.Services
{
    public class StartLoginUrlBuilder : UriBuilderBase
    {
        /// <summary>
        /// This path is public and has no placeholder, so no company code is needed before login.
        /// </summary>
        public const string PATH = "api/LoginMFUser/Get";
        private readonly string _deviceId;
        private readonly string _erpCode;

        public StartLoginUrlBuilder(string webAddres, string deviceId, string erpCode)
            : base(webAddres)
        {
            Assert.True(!string.IsNullOrWhiteSpace(deviceId), Strings.error_empty_Code);
            Assert.True(!string.IsNullOrWhiteSpace(erpCode), Strings.error_empty_Code);

            _deviceId = deviceId;
            _erpCode = erpCode;

            _path = PATH;
        }

        protected override NameValueCollection GetParameters()
        {
            var nameValueCollection = new NameValueCollection();
            nameValueCollection.Add("deviceId", _deviceId);
            // The constructor argument named erpCode is sent under the key "userid".
            nameValueCollection.Add("userid", _erpCode);

            return nameValueCollection;
        }
    }
}
