/*
 * Gets the device's MFSetup, either from the copy stored on the device when not in live mode, or
 * from the server endpoint that SetupUrlBuilder builds. Problems are reported inside the returned
 * object through ErrorDescription and are not thrown: a missing offline copy, a 401 body, a body
 * that deserializes to null, or an exception message. On the live path that reaches the end, a
 * null Modifications list is replaced by an empty one.
 */
using RestSharp;
using RestSharp.Serialization.Json;
using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Services;
using Evtetro.WMS.Native;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using XLabs.Ioc;

namespace Evtetro.WMS.Desktop.Services
{
    public class MFSetupService : RestSharpServiceBase
    {
        public async Task<Evtetro.WMS.Desktop.DataAccess.MFSetup> GetMFSetupAsync(int timeout = 90000, bool forceReload = false)
        {
            // Fallback result with CustomerId -1, returned when the server gives no usable body.
            Evtetro.WMS.Desktop.DataAccess.MFSetup setup = new DataAccess.MFSetup() { CustomerId = -1 };
            try
            {
                // The offline branch returns before the timeout or any request is used.
                if (!DesktopClient.AppHeaderModel.IsLiveMode)
                {
                    var offlineSetup = Resolver.Resolve<ICurrentService>().LoadMFSetup();
                    if (offlineSetup == null)
                    {
                        offlineSetup = new DataAccess.MFSetup()
                        {
                            ErrorDescription = "No previous Setup file was loaded."
                        };
                    }
                    return offlineSetup;
                }

                var builder = new SetupUrlBuilder(BaseAddress, DeviceId, forceReload);
                // The caller's timeout, 90000 ms by default, is stored in TIMEOUT_MS before the
                // request is made.
                TIMEOUT_MS = timeout;
                var response = await this.GetResponseAsync(builder);

                LogWriterClass.WriteLog("GetMFSetupAsync", String.Format("Server response: {0}", response.ResponseStatus), "None");

                // A non-200 status is only logged here. Processing continues, so the branches
                // below still decide the result.
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    LogWriterClass.WriteErrorLog("GetMFSetupAsync", String.Format("Server error: {0}", response.ErrorMessage), "None");
                }

                // A 401 returns at once with the server's body as ErrorDescription, without the
                // empty Modifications default.
                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new DataAccess.MFSetup()
                    {
                        ErrorDescription = response.Content
                    };
                }
                else if (response.StatusCode != System.Net.HttpStatusCode.InternalServerError && response.ResponseStatus == ResponseStatus.Completed && response.Content != null && response.Content.Length > 0 && response.Content != "null")
                {
                    // Reached only when the status is not 500, the call completed and the body is
                    // non-empty and not the literal "null". Other non-200 statuses with a body are
                    // deserialized too.
                    JsonDeserializer deserializer = new JsonDeserializer();
                    var mfSetup = deserializer.Deserialize<Evtetro.WMS.Desktop.DataAccess.MFSetup>(response);
                    if (mfSetup != null)
                        setup = mfSetup;
                    else
                        setup.ErrorDescription = response.Content.NullToEmptyString();
                }

                // An empty list still lets the screens open when no setup could be retrieved.
                if (setup.Modifications == null)
                    setup.Modifications = new List<Modification>(); // in case we were unable to retrieve a setup, we should still open the screens
            }
            catch (Exception exp)
            {
                // Any exception, including one from loading the offline copy, becomes a fresh
                // setup that carries only the message.
                return new DataAccess.MFSetup()
                {
                    ErrorDescription = exp.Message
                };
            }

            return setup;
        }
    }
}
