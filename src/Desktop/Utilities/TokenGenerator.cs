/*
 * Builds a token by joining the current user's code, password and device id with colons, then
 * Base64-encoding the UTF-8 bytes. For user A, password p and device d, the token is the Base64 of
 * "A:p:d".
 */
using System;
using System.Text;
using Evtetro.WMS.Desktop.Services;

namespace Evtetro.WMS.Desktop.Utilities
{
    public class TokenGenerator
    {
        public TokenGenerator()
        {

        }

        public string GetToken()
        {
            string userCode = DeviceSettings.CurrentUser.UserCode.NullToEmptyString();
            string password = DeviceSettings.CurrentUser.PasswordText.NullToEmptyString();
            string deviceId = DeviceSettings.DeviceId.NullToEmptyString();

            var rawString = string.Format("{0}:{1}:{2}", userCode, password, deviceId);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(rawString));
        }
    }
}
