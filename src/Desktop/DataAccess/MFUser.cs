/*
 * Holds one user's login data, assigned profile and company modifications, and keeps the desktop
 * messaging hub in step with it. Assigning MFProfile copies the group-send permission to the hub.
 * Changing LoggedIn announces the user to the hub, and on logout it first clears the hub's message
 * state. Hub updates are skipped whenever DesktopClient.Hub or its connection hub is null.
 */
using System.Collections.Generic;
using System.Linq;
using Evtetro.Common;
using Evtetro.WMS.Desktop.Services;

namespace Evtetro.WMS.Desktop.DataAccess
{
	/// <summary>
	/// Define class object
	/// </summary>
	public class MFUser : IBusinessStringEntity
	{
		#region Constructor

		public MFUser()
		{
		}

		#endregion Constructor

		#region Properties
		
		public string ID { get; set; }

		public string UserCode { get; set; }
		public string Name { get; set; }
		public string Password { get; set; }
		public string CompanyCode { get; set; }
		public bool Active { get; set; }
		public string DefaultCompanyCode { get; set; }
		public string DefaultWarehouseCode { get; set; }
		public int ProfileId { get; set; }

		private MFProfile _mfProfile;

		/// <summary>
		/// A non-null profile pushes AllowEnterpriseMessagingGroupSend to both the hub's group send
		/// and group select flags; assigning null only clears the field and leaves the hub flags as
		/// they were.
		/// </summary>
		public MFProfile MFProfile
		{
			get { return _mfProfile; }
			set
			{
				_mfProfile = value;
				if (_mfProfile != null && DesktopClient.Hub != null && DesktopClient.Hub.ConnectItConnectionHub != null)
				{
					DesktopClient.Hub.ConnectItConnectionHub.Messages.AllowGroupSend = _mfProfile.AllowEnterpriseMessagingGroupSend;
					DesktopClient.Hub.ConnectItConnectionHub.Users.AllowGroupSelect = _mfProfile.AllowEnterpriseMessagingGroupSend;
				}
			}
		}
		public string PasswordText { get; set; }

		/// <summary>
		/// Internal use only
		/// </summary>
		private List<Modification> _mods;
		/// <summary>
		/// Company modifications
		/// </summary>
		public List<Modification> CompanyModifications
		{
			get { return _mods; }
			set
			{
				_mods = value;
			}
		}

		private bool _loggedIn;
		/// <summary>
		/// Acts only on a real change, so setting the same value again sends nothing. With a user
		/// code, SignalR not disabled and a hub present, a logout first clears the hub's company,
		/// messages and user ids and raises the unread count change. Both directions then record
		/// this user as the chat user and announce it, passing the device name on login and an
		/// empty string on logout.
		/// </summary>
		public bool LoggedIn
		{
			get { return _loggedIn; }
			set
			{
				if (_loggedIn != value)
				{
					_loggedIn = value;
					if (!string.IsNullOrEmpty(UserCode) && !GlobalProgramSettings.Settings.Default.DisableSignalR)
					{
						if (DesktopClient.Hub != null && DesktopClient.Hub.ConnectItConnectionHub != null)
						{
							if (!_loggedIn)
							{
								DesktopClient.Hub.UpdateUserCompany(null);
								DesktopClient.Hub.ConnectItConnectionHub.Messages.Clear();
								DesktopClient.Hub.ConnectItConnectionHub.Messages.CurrentUserId = null;
								DesktopClient.Hub.ConnectItConnectionHub.Users.UserId = null;
								DesktopClient.Hub.ConnectItConnectionHub.Messages.RaiseTotalUnreadCountChange();
							}
							DesktopClient.Hub.CurrentChatUser.UserId = UserCode;
							DesktopClient.Hub.CurrentChatUser.Name = Name;
							DesktopClient.Hub.AnnounceUser(_loggedIn ? DeviceSettings.DeviceName : "", UserCode, Name, _loggedIn, "");
						}
					}
				}
			}
		}

		#region Helpers

		/// <summary>
		/// Joins with commas the ERP codes, each passed through PadSingleQuotes, of the profile
		/// warehouses whose CompanyERPCode equals companyCode. Returns empty when there is no
		/// profile or no warehouse; a null Warehouses list would throw.
		/// </summary>
		public string ProfileWarehouseList(string companyCode)
		{
			string _profileWarehouseList = string.Empty;
			if (_mfProfile != null && _mfProfile.Warehouses.Any())
			{
				_profileWarehouseList = string.Join(",", _mfProfile.Warehouses.Where(p => p.CompanyERPCode == companyCode)
					.Select(w => w.ERPCode.PadSingleQuotes()));
			}
			return _profileWarehouseList;
		}

		#endregion

		#endregion
	}
}
