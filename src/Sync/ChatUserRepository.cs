/*
 * Keeps an in-memory roster of chat users, plus a live filtered view of it that hides the local
 * user. Server updates arrive through UpdateUserStatus and UpdateConnectedUsers, which add unknown
 * users and copy status fields onto known ones. They also arrive through the
 * AddInsertConnectedUser overloads, which create or refresh connection details and derive OnLine.
 * Setting UserId or ThisUser replaces the view's filter, so one of them must be set for the local
 * user to be excluded.
 */
namespace Evtetro.WMS.Sync
{
	using MyToolkit.Collections;
	using Evtetro.WMS.Sync.Helpers;
	using Evtetro.WMS.Sync.Model;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;

	public class ChatUserRepository
	{
		ChatUser _thisUser;

		/// <summary>
		/// Master list of every known user; nothing here removes entries from it.
		/// </summary>
		ObservableCollection<ChatUser> _allUsers = new ObservableCollection<ChatUser>();
		/// <summary>
		/// View over _allUsers, built in the constructor; its filter hides the local user.
		/// </summary>
		ObservableCollectionView<ChatUser> _connectedUsers;


		string _userId;
		bool _allowGroupSend;

		public ChatUserRepository()
		{
			_connectedUsers = new ObservableCollectionView<ChatUser>(_allUsers);
		}

		/// <summary>
		/// A non-null id hides that user from ConnectedUsers. Null shows everyone again and forgets
		/// ThisUser.
		/// </summary>
		public string UserId 
		{ 
			get { return _userId; }
			set
			{
				_userId = value;

				if (value != null)
				{
					_connectedUsers.Filter = (u) => { return u.UserId != value; };
				}
				else
				{
					_connectedUsers.Filter = null;
					_thisUser = null;
				}
					
			}
		}

		/// <summary>
		/// The setter only stores the flag; it does not affect the view.
		/// </summary>
		public bool AllowGroupSelect
		{
			get { return _allowGroupSend; }
			set { if(_allowGroupSend != value) { _allowGroupSend = value; } }
		}

		public ChatUser ThisUser 
		{ 
			get { return _thisUser; }
			set
			{
				_thisUser = value;
				// The filter changes only when the assigned user has a UserId. The lambda reads
				// the _thisUser field, so it compares against whichever user is current when the
				// filter runs. Assigning null leaves the earlier filter in place.
				if (_thisUser != null && !_thisUser.UserId.IsNullOrEmpty())
				{
					_connectedUsers.Filter = (u) => { return u.UserId != _thisUser.UserId; };
				}
			}
		}

		public ObservableCollectionView<ChatUser> ConnectedUsers
		{
			get
			{
				// A null view is replaced with a new empty one instead of returning null.
				_connectedUsers = _connectedUsers ?? new ObservableCollectionView<ChatUser>();

				return _connectedUsers;
			}
		}

		/// <summary>
		/// Matches on exact, case-sensitive UserId; users without a UserId are ignored.
		/// </summary>
		public void UpdateUserStatus(ChatUser user)
		{
			if (user == null) return;
			if (user.UserId.IsNullOrEmpty()) { return; }
			var thisUser = _allUsers.FirstOrDefault(u => u.UserId == user.UserId);
		
			if (thisUser == null)
			{
				// An unknown user gets a generated ID if it has none and is stored as-is, so the
				// comparisons below find nothing to change for it.
				if (user.ID.IsNullOrEmpty())
				{
					user.ID = System.Guid.NewGuid().ToString();
				}
				thisUser = user;
				_allUsers.Add(user);
			}

			// Each field is assigned only when it differs from the incoming value.
			if (thisUser.ActivityName != user.ActivityName) thisUser.ActivityName = user.ActivityName;
			if (thisUser.Activity != user.Activity) thisUser.Activity = user.Activity;
			if (thisUser.ActiveCompany != user.ActiveCompany) thisUser.ActiveCompany = user.ActiveCompany;
			if (thisUser.ActiveSubTarget != user.ActiveSubTarget) thisUser.ActiveSubTarget = user.ActiveSubTarget;
			if (thisUser.ActiveTarget != user.ActiveTarget) thisUser.ActiveTarget = user.ActiveTarget;
			if (thisUser.ActiveWarehouse != user.ActiveWarehouse)  thisUser.ActiveWarehouse = user.ActiveWarehouse;
			if (thisUser.OnLine != user.OnLine) thisUser.OnLine = user.OnLine;
			if (thisUser.LoggedIn != user.LoggedIn) thisUser.LoggedIn = user.LoggedIn;
			if (thisUser.ConnectionId != user.ConnectionId) thisUser.ConnectionId = user.ConnectionId;
			if (thisUser.DeviceId != user.DeviceId) thisUser.DeviceId = user.DeviceId;
				
			// Logs the count of the filtered view, which excludes the local user.
			Console.WriteLine("Update Users on line: {0}", _connectedUsers.Count());
			
		}

		/// <summary>
		/// Upsert keyed by case-insensitive UserId, so "abc" matches "ABC". A new user is online
		/// only with a non-empty connectionId and loggedIn true, e.g. connectionId "" gives OnLine
		/// false.
		/// </summary>
		public void AddInsertConnectedUser(string connectionId, bool onLine, string deviceId = "", string userId = "", string name = "", bool loggedIn = false,  bool noupdate = false)
		{
			if (string.IsNullOrEmpty(userId)) { return; }

			var theUser = _allUsers.FirstOrDefault(u => u.UserId.ToUpper() == userId.ToUpper());
			
			if (theUser == null)
			{
				theUser = new ChatUser
				{
					ID = System.Guid.NewGuid().ToString(),
					UserId = userId,
					DeviceId = deviceId,
					ConnectionId = connectionId,
					Name = name,
					LoggedIn = loggedIn,
					OnLine = !connectionId.IsNullOrEmpty() && loggedIn
				};
				_allUsers.Add(theUser);
			}
			else
			{
				// With noupdate true, the stored connection details are kept and only OnLine is
				// recomputed from them.
				if (!noupdate)
				{
					theUser.ConnectionId = connectionId;
					theUser.DeviceId = deviceId;
					theUser.Name = name;
					theUser.LoggedIn = loggedIn;
				}
				theUser.OnLine = !theUser.ConnectionId.IsNullOrEmpty() && theUser.LoggedIn;	
			}
			Console.WriteLine("Add Users on line: {0}", _allUsers.Count());
		}

		public void UpdateConnectedUsers(List<ChatUser> users)
		{

			// A null or empty list does nothing.
			if (users == null  || !users.Any()) { return; }

			foreach (var user in users)
			{
				UpdateUserStatus(user);
			}	
		}

		/// <summary>
		/// Searches only the filtered view, so the local user never matches. Matches by
		/// ConnectionId and overwrites the activity fields unconditionally.
		/// </summary>
		public void UpdateUserStatusOrg(ChatUser user)
		{
			if (user == null || user.ConnectionId.IsNullOrEmpty())
			{
				return;
			}
			var theUser = _connectedUsers.FirstOrDefault(u => u.ConnectionId == user.ConnectionId);
			if (theUser == null)
			{
				return;
			}
			theUser.ActivityName = user.ActivityName;
			theUser.Activity = user.Activity;
			theUser.ActiveCompany = user.ActiveCompany;
			theUser.ActiveSubTarget = user.ActiveSubTarget;
			theUser.ActiveTarget = user.ActiveTarget;
			theUser.ActiveWarehouse = user.ActiveWarehouse;
		}

		public void AddInsertConnectedUser(ChatUser user)
		{
			// Requires both ConnectionId and UserId, and always runs a full update with noupdate
			// false.
			if (user == null || user.ConnectionId.IsNullOrEmpty() || user.UserId.IsNullOrEmpty()) { return; }
			AddInsertConnectedUser(user.ConnectionId, user.OnLine, user.DeviceId, user.UserId, user.Name, user.LoggedIn, false);
		}

		/// <summary>
		/// Searches a snapshot of the view by exact UserId, then DeviceId, then ConnectionId;
		/// whichever user is found is updated below.
		/// </summary>
		public void AddInsertConnectedUserOrg(string connectionId, bool onLine, string deviceId = "", string userId = "", string name = "", bool loggedIn = false)
		{
			if (string.IsNullOrEmpty(userId)) { return; }
			ChatUser theUser = null;

			var localUsers = _connectedUsers.ToList();
			if (!string.IsNullOrEmpty(userId))
			{
				theUser = localUsers.FirstOrDefault(u => u.UserId == userId);
			}

			if (theUser == null && !string.IsNullOrEmpty(deviceId))
			{
				theUser = localUsers.FirstOrDefault(u => u.DeviceId == deviceId);
			}

			if (theUser == null)
			{
				theUser = localUsers.FirstOrDefault(u => u.ConnectionId == connectionId);
				if (theUser == null)
				{
					theUser = new ChatUser
					{
						ConnectionId = connectionId,
						UserId = userId,
						DeviceId = deviceId,
						Name = name,
						LoggedIn = loggedIn,
						OnLine = onLine,
					};

					// A new entry whose id equals the repository's UserId, ignoring case, becomes
					// ThisUser instead of being added to the view.
					if (UserId != null && UserId.ToUpper() == userId.ToUpper())
					{
						ThisUser = theUser;
					}
					else
					{
						_connectedUsers.Add(theUser);
					}
					
				}	
			}
			// A change in online state stamps ConnectStateTime with local time.
			if (theUser.OnLine != onLine)
			{
				theUser.ConnectStateTime = DateTime.Now;
				theUser.OnLine = onLine;
			}
			
			if (!string.IsNullOrEmpty(deviceId) && theUser.DeviceId != deviceId)
			{
				theUser.DeviceId = deviceId;
			}

			if (!string.IsNullOrEmpty(userId))
			{
				// Name falls back to userId only when name is null; the default "" is kept as-is.
				theUser.Name = name ?? userId;

				if (theUser.UserId != userId)
				{
					theUser.UserId = userId;
				}
				
				if (theUser.LoggedIn != loggedIn)
				{
					theUser.LoggedIn = loggedIn;
				}
			}
		}

		/// <summary>
		/// Checks ThisUser first, ignoring case, then looks for an exact match in the full list;
		/// returns null when neither matches.
		/// </summary>
		public ChatUser FindByUserId(string userId)
		{
			if (ThisUser != null && ThisUser.UserId.ToUpper() == userId.ToUpper()) { return ThisUser; }
			return _allUsers.FirstOrDefault(i => i.UserId == userId);
		}
	}
}
