/*
 * Authenticates a user by combining three sources: the locally cached user list, the device setup
 * when the app is not in live mode, and a server call through StartLoginUrlBuilder. An empty
 * MFUser is built first and filled in only when a password hash matches. Failures come back in the
 * same object, with a message placed in its Password field.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Repositories;
using RestSharp;
using RestSharp.Deserializers;
using RestSharp.Serializers;
using RestSharp.Validation;
using Evtetro.WMS.Desktop;

namespace Evtetro.WMS.Desktop.Services
{
	public class LoginService : RestSharpServiceBase
	{
		public LoginService() : base(20000)
		{
		}

        /// <summary>
        /// On a successful match, PasswordText holds the plain password that was typed and ID is
        /// set to UserCode. Callers should check the result's fields, since no exception is thrown
        /// for a bad login.
        /// </summary>
        public async Task<MFUser> GetMFUserAsync(string userid, string password)
        {
            var user = new MFUser();

            // The cache match compares both UserCode and Name against the input, ignoring case. A
            // cached record whose Password contains that message text is skipped, and no hash
            // check is made for it.
            if (UserRepository.Items.Count > 0)
            {
                var tempMFUser = UserRepository.Items.FirstOrDefault(u => u.UserCode.ToUpper() == userid.ToUpper() || u.Name.ToUpper() == userid.ToUpper());
                if(tempMFUser != null)
                    if (!tempMFUser.Password.Contains("The connection to your database has been interrupted"))
                        if (HashValidator.ValidateHash(password, tempMFUser.Password))
                        {
                            user = tempMFUser;
                            user.PasswordText = password;
                        }
            }

            // In offline mode the server is never called. A user code found in the setup list
            // returns whatever the cache step produced, which may still be the empty user.
            if (!DesktopClient.AppHeaderModel.IsLiveMode && DeviceSettings.Setup.Users.Any())
            {
                var tempuser = DeviceSettings.Setup.Users.FirstOrDefault(u => u.UserCode.ToUpper() == userid.ToUpper());
                if (tempuser != null)
                {
                    user.ID = user.UserCode;
                    return user;
                }
                // When offline and the code is not in the setup list, this message goes back in
                // Password in place of a hash.
                user.Password = "User not found";
                return user;
            }

            // The typed user id is sent as the "userid" parameter together with this device's id.
            var urlBuilder = new StartLoginUrlBuilder(BaseAddress, DeviceId, userid);

            TIMEOUT_MS = 20000;

            var json = await GetResponseAsync(urlBuilder, CompressionRequestMode.Compress);

            // The response is parsed only when the request completed and the content is not null.
            // Otherwise the error message is returned in Password.
            if (json.ResponseStatus.Equals(ResponseStatus.Completed) && json.Content != null)
            {

                try
                {
                    var tempUser = new RestSharp.Serialization.Json.JsonDeserializer().Deserialize<Lookup<MFUser>>(json);
                    
                    if (tempUser != null)
                    {
                        if (tempUser.RecordList.Count > 0)
                        {
                           // Only the first record is checked. If its hash does not match, any
                           // earlier cache match is kept.
                           if( tempUser.RecordList[0].UserCode != null && HashValidator.ValidateHash(password, tempUser.RecordList[0].Password.NullToEmptyString()))
                            {
                                // ToList forces the lambda to run, which sets ID from UserCode on
                                // every returned record.
                                tempUser.RecordList.Select(u =>
                                {
                                    u.ID = u.UserCode;
                                    return u;
                                }).ToList();

                                user = tempUser.RecordList[0];

                                user.PasswordText = password;
                                user.ID = user.UserCode;
                            }
						}
						else
						{
							// An empty record list returns the cache result unchanged, as if the
							// server had not been asked.
							return user;
						}

					}
                }
                catch (Exception)
                {
                    // Any exception while parsing leaves the current user as is, so a cache match
                    // still counts.
                    return user;
                }
            }
            else
            {
				user.Password = json.ErrorMessage;
            }

            return user;
        }
		
	}
}
