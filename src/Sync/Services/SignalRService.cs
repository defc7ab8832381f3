/*
 * Keeps one SignalR hub connection to the server address held by the current service. It registers
 * the client methods the server calls and exposes connection, device and user login state as
 * bindable properties with matching status colors. Connect builds the hub and proxy when needed,
 * binds the server callbacks once per proxy and starts the connection. State-change events then
 * re-announce the logged-in user, refresh the user list, resend queued chat messages, or retry
 * every 15 seconds while reconnecting. The UpdateUser* methods change the shared CurrentChatUser
 * and push it with "UpdateUserStatus" while connected. Server results reach the rest of the app as
 * Xamarin.Forms MessagingCenter messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using MyToolkit.Collections;
using SignalRMessaging.SignalR;
using SignalRMessaging.SignalR.Models;
using Xamarin.Forms;
using Evtetro.WMS.Sync.Messages;
using Evtetro.WMS.Sync.Model;
using Evtetro.WMS.Sync.Helpers;
using Evtetro.WMS.Sync.Services;
using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using System.Threading;
using Evtetro.WMS.Native;
using XLabs.Ioc;

namespace Evtetro.WMS.Sync.Services
{
  public class SignalRService : ISignalRService, INotifyPropertyChanged
  {
        /// <summary>
        /// Set from the device service's DeviceName at the start of each Connect and used as this
        /// device's identity in server calls; it is null until Connect has run once.
        /// </summary>
        private string _deviceId;
        /// <summary>
        /// The live hub connection. Connect replaces it and Disconnect sets it to null, so callers
        /// that reach the server check it for null and for the Connected state first.
        /// </summary>
        private SignalRMessageItHub _connectItConnectionHub;
        /// <summary>
        /// Proxy for "ConnectItHub" on the current hub; it is created again whenever the hub is.
        /// </summary>
        private IHubProxy _proxy;
        /// <summary>
        /// Records which proxy already has the server callbacks bound, so Connect registers them
        /// once per proxy and not on every call.
        /// </summary>
        private IHubProxy _handlersProxy;
        private IDataService _dataService;
        private ICurrentService _currentService;
        private IDeviceService _deviceService;
        private IFileServiceShared _fileService;

        /// <summary>
        /// Status colors are changed only through their property setters, which raise
        /// PropertyChanged; all three start as Transparent.
        /// </summary>
        private Color serverColor = Color.Transparent;
        private Color deviceColor = Color.Transparent;
        private Color userColor = Color.Transparent;
        private bool isConnected = false;
        private bool isAuthenticated = false;
        private bool isUserAuthenticated = false;

        /// <summary>
        /// Names used by FindUsersNameFromUserId for recipients that are not connected; it starts
        /// empty and can be replaced as a whole through OfflineNames.
        /// </summary>
        private List<OfflineName> _offlineNames = new List<OfflineName>();

        /// <summary>
        /// The user this device presents to the server. SetChatUser replaces the whole object, and
        /// the UpdateUser* methods change its fields in place.
        /// </summary>
        private ChatUser _currentChatUser = new ChatUser();


        public event EventHandler<string> OnMessageReceived;
        int count = 0;

        private string _reconnectUrl = string.Empty;

        /// <summary>
        /// Installs the certificate callback, then resolves services through the XLabs Resolver. A
        /// hub and proxy are built only when the default setting's web address is non-empty; the
        /// check reads the data service's setting while the hub URL comes from the current service.
        /// Server callbacks are not bound here, because Connect binds them when _handlersProxy
        /// still differs from _proxy.
        /// </summary>
        public SignalRService()
        {
            count++;
            CertificateTrust();

            _deviceService = Resolver.Resolve<IDeviceService>();
            _dataService = Resolver.Resolve<IDataService>();
            _currentService = Resolver.Resolve<ICurrentService>();
            _fileService = Resolver.Resolve<IFileServiceShared>();

            if (!string.IsNullOrEmpty(_dataService.DefaultSetting.WebAddress))
            {
                _connectItConnectionHub = new SignalRMessageItHub(_currentService.WebAddress);
                SetEventHandlers();
                _proxy = _connectItConnectionHub.CreateHubProxy("ConnectItHub");
            }
        }

        /// <summary>
        /// Setting this drives ServerColor (true gives Green, false gives Transparent). Transparent
        /// in turn clears DeviceColor, so losing the connection also blanks the device indicator
        /// before PropertyChanged is raised.
        /// </summary>
        public bool IsConnected
        {
            get { return isConnected; }
            set
            {
                count++;
                isConnected = value;
                ServerColor = isConnected ? Color.Green : Color.Transparent;
                OnPropertyChanged("IsConnected");
            }
        }

        /// <summary>
        /// DeviceColor depends on both flags: connected and authenticated gives Green, connected
        /// but not authenticated gives Red, and not connected gives Transparent whatever this flag
        /// holds. For example, IsConnected false with IsAuthenticated set to true still gives
        /// Transparent.
        /// </summary>
        public bool IsAuthenticated
        {
            get
            {
                return isAuthenticated;
            }
            set
            {
                isAuthenticated = value;
                DeviceColor = IsConnected ? (isAuthenticated ? Color.Green : Color.Red) : Color.Transparent;
                OnPropertyChanged("IsAuthenticated");
            }
        }

        /// <summary>
        /// The user indicator is Green only while a user has passed ValidateUser; Connect clears it
        /// on each successful start.
        /// </summary>
        public bool IsUserAuthenticated
        {
            get { return isUserAuthenticated; }
            set
            {
                isUserAuthenticated = value;
                UserColor = isUserAuthenticated ? Color.Green : Color.Transparent;
                OnPropertyChanged("IsUserAuthenticated");
            }
        }

        /// <summary>
        /// A Transparent server color cascades to DeviceColor, so one IsConnected = false resets
        /// both indicators.
        /// </summary>
        public Color ServerColor
        {
            get { return serverColor; }
            set
            {
                serverColor = value;
                OnPropertyChanged("ServerColor");
                if (value == Color.Transparent)
                {
                    DeviceColor = value;
                }
            }
        }

        /// <summary>
        /// Raises change events for both the color and DeviceColorName, so bindings on the string
        /// form refresh together with the color.
        /// </summary>
        public Color DeviceColor
        {
            get { return deviceColor; }
            set
            {
                deviceColor = value;
                OnPropertyChanged("DeviceColor");
                OnPropertyChanged("DeviceColorName");
            }
        }

        /// <summary>
        /// Maps the current device color to a string for bindings. Any color other than Green or
        /// Red reads as "Transparent".
        /// </summary>
        public String DeviceColorName
        {
            get
            {
                if (DeviceColor == Color.Green) { return "Green"; }
                else if (DeviceColor == Color.Red) { return "Red"; }
                return "Transparent";
            }
        }

        public Color UserColor
        {
            get { return userColor; }
            set { userColor = value; OnPropertyChanged("UserColor"); }
        }

        public SignalRMessageItHub ConnectItConnectionHub
        {
            get
            {
                return _connectItConnectionHub;
            }
            set
            {
                _connectItConnectionHub = value;
            }
        }

        /// <summary>
        /// The setter swaps the list reference; FindUsersNameFromUserId always reads the list that
        /// is current at call time.
        /// </summary>
        public List<OfflineName> OfflineNames
        {
            get
            {
                return _offlineNames;
            }
            set
            {
                _offlineNames = value;
            }
        }

        /// <summary>
        /// Read-only here; the object is replaced only through SetChatUser, which AnnounceUser
        /// calls.
        /// </summary>
        public ChatUser CurrentChatUser
        {
            get
            {
                return _currentChatUser;
            }
        }

        /// <summary>
        /// AnnounceUser stores its groupName argument here, while the server call in AnnounceUser
        /// passes an empty string in that position.
        /// </summary>
        public string GroupName { get; set; }

        private int _pickingQueue;
        /// <summary>
        /// Updated by the "EnterpriseQueuedPicking" callback, and only for counts addressed to the
        /// current chat user and company.
        /// </summary>
        public int PickingQueue
        {
            get { return _pickingQueue; }
            set
            {
                _pickingQueue = value;
                OnPropertyChanged("PickingQueue");
            }
        }

        private int _packingQueue;
        /// <summary>
        /// Updated by the "EnterpriseQueuedPacking" callback under the same user and company
        /// filter.
        /// </summary>
        public int PackingQueue
        {
            get { return _packingQueue; }
            set
            {
                _packingQueue = value;
                OnPropertyChanged("PackingQueue");
            }
        }

        private int _receivingQueue;
        /// <summary>
        /// Updated by the "EnterpriseQueuedReceiving" callback under the same user and company
        /// filter.
        /// </summary>
        public int ReceivingQueue
        {
            get { return _receivingQueue; }
            set
            {
                _receivingQueue = value;
                OnPropertyChanged("ReceivingQueue");
            }
        }

        /// <summary>
        /// Adds each non-null user to the hub's user list, keyed by UserCode or by ID when UserCode
        /// is null. Each add has its own try, so one failing user does not stop the rest; with no
        /// hub every add fails and is dropped.
        /// </summary>
        public void AddMFUsers(List<MFUser> users)
        {
            foreach (var u in users.Where(u => u != null))
            {
                try
                {
                    _connectItConnectionHub.Users.AddInsertConnectedUser("", false, "", u.UserCode ?? u.ID, u.Name, u.LoggedIn, true);
                }
                catch (Exception) { }
            }
        }

        internal SynchronizationContext SyncContext { get; set; }

        /// <summary>
        /// Acts only when a hub exists and IsConnected is true. Event handlers are detached before
        /// Stop, so the Closed and StateChanged events raised while stopping do not reach this
        /// service. For the same reason IsConnected keeps its value. Clearing the hub makes the
        /// next Connect build a fresh one.
        /// </summary>
        public async Task Disconnect()
        {
            if (_connectItConnectionHub != null && IsConnected)
            {
                _connectItConnectionHub.StateChanged -= Connection_StateChanged;
                _connectItConnectionHub.Closed -= Connection_Closed;
                _connectItConnectionHub.Error -= Connection_Error;
                _connectItConnectionHub.Stop();
                _connectItConnectionHub = null;
            }
        }

        /// <summary>
        /// Returns true when the hub started and false when Start threw. Callers use it both for a
        /// first connect and for reconnecting after Disconnect.
        /// </summary>
        public async Task<bool> Connect()
        {
            _deviceId = _deviceService.DeviceName;

            // A new hub is built when there is none, when the server address changed, or when the
            // old hub never got a connection id. Only the hub URL is lowercased, so it matches
            // only when WebAddress is already lowercase.
            if (_connectItConnectionHub == null || _connectItConnectionHub.Url.ToLower() != _currentService.WebAddress || _connectItConnectionHub.ConnectionId == null)
            {
                // The old hub's handlers are detached first so its shutdown cannot flip
                // IsConnected on this service.
                if (_connectItConnectionHub != null)
                {
                    _connectItConnectionHub.StateChanged -= Connection_StateChanged;
                    _connectItConnectionHub.Closed -= Connection_Closed;
                    _connectItConnectionHub.Error -= Connection_Error;
                    // Stop blocks until the old connection ends, so it runs off the caller's thread.
                    var oldHub = _connectItConnectionHub;
                    Task.Run(() => oldHub.Stop());
                    _connectItConnectionHub = null;
                }
                _connectItConnectionHub = new SignalRMessageItHub(_currentService.WebAddress);
                SetEventHandlers();
                // A fresh proxy differs from _handlersProxy, which makes the block below bind
                // every server callback to it.
                _proxy = null;
                _proxy = _connectItConnectionHub.CreateHubProxy("ConnectItHub");
            }

            // The registration block runs once per proxy. Calling Connect again on the same hub
            // skips it, so no callback is bound twice.
            if (_handlersProxy != _proxy)
            {
            _handlersProxy = _proxy;
            // Server pushes a single chat message, which is added to the hub's message collection.
            _proxy.On<ChatMessage>("displayMessage", message =>
            {
                ConnectItConnectionHub.Messages.Add(message);
            });

            // Server sends the full connected-user list, which replaces the local one through
            // UpdateConnectedUsers.
            _proxy.On<List<ChatUser>>("ReceiveUsers", (users) =>
            {
                _connectItConnectionHub.Users.UpdateConnectedUsers(users);
            });

            // Server sends one user, which is inserted or updated in the local list.
            _proxy.On<ChatUser>("UpdateUser", user =>
            {
                _connectItConnectionHub.Users.AddInsertConnectedUser(user);
            });

            _proxy.On<ChatUser>("UpdateUserStatus", user =>
            {
                _connectItConnectionHub.Users.UpdateUserStatus(user);
            });

            // Server sends a batch of this user's messages, which is merged into the local
            // collection.
            _proxy.On<List<ChatMessage>>("ReceiveMyMessages", (messages) =>
            {
                _connectItConnectionHub.Messages.UpdateMessages(messages);
            });

            // Raises OnMessageReceived with the two arguments joined, so ("Android", "Ready")
            // becomes "Android: Ready".
            _proxy.On<string, string>("messageReceived", (platform, message) =>
            {
                if (OnMessageReceived != null)
                    OnMessageReceived(this, string.Format("{0}: {1}", platform, message));
            });

            // The server asks which device this is. The reply is sent only while connected, and
            // any error is dropped so the callback never throws back into the client library.
            _proxy.On("requestUserId", async () =>
            {
                try
                {
                    if (_connectItConnectionHub != null && _connectItConnectionHub.State == ConnectionState.Connected)
                    {
                        await _proxy.Invoke("AnnounceDeviceId", _deviceId);
                    }
                }
                catch (Exception)
                {
                }
            });

            // Forwards the file name as the Url of a DownloadMessage; the download itself is left
            // to the message's subscriber.
            _proxy.On("SyncFileIsReady", (string filename) =>
            {
                MessagingCenter.Send(new DownloadMessage { Url = $"{filename}" }, "DownloadMessage");
            });
            // Clears the saved sync file name and persists it, puts a "Sync Finished" entry at the
            // top of the background sync log, then sends CancelledMessage so listeners stop
            // waiting.
            _proxy.On("SyncFileWasEmpty", (string filename) =>
            {
                _dataService.DefaultSetting.SyncFileName = string.Empty;
                _dataService.SaveDefaultSetting();
                Resolver.Resolve<IBackgroundSyncTask>().Log.Insert(0, new Sync100Log { Detail = $"No changes found for sync {DateTime.Now}", Company = "All", RecordType = "Sync Finished" });
                MessagingCenter.Send(new CancelledMessage(), "CancelledMessage");
            });
            // Forwards build progress text unchanged as a DownloadBuildMessage.
            _proxy.On("BuildProgressMessage", (string message) =>
            {
                MessagingCenter.Send(new DownloadBuildMessage(message), "DownloadBuildMessage");
            });

            // Queue counts are accepted only when they name the current chat user and the current
            // company. Any other model, or a null one, is ignored, so counts sent for other users
            // do not overwrite this device's values.
            _proxy.On<EnterpriseQueue>("EnterpriseQueuedPicking", (model) =>
            {
                if (model != null && model.UserId == CurrentChatUser.UserId && model.CompanyCode == _currentService.CurrentCompanyCode)
                {
                    PickingQueue = model.Count;
                    MessagingCenter.Send(new EnterprisePickingQueueCount(model.Count), "EnterprisePickingQueueCount");
                }
            });
            _proxy.On<EnterpriseQueue>("EnterpriseQueuedPacking", (model) =>
            {
                if (model != null && model.UserId == CurrentChatUser.UserId && model.CompanyCode == _currentService.CurrentCompanyCode)
                {
                    PackingQueue = model.Count;
                    MessagingCenter.Send(new EnterprisePackingQueueCount(model.Count), "EnterprisePackingQueueCount");
                }
            });
            _proxy.On<EnterpriseQueue>("EnterpriseQueuedReceiving", (model) =>
            {
                if (model != null && model.UserId == CurrentChatUser.UserId && model.CompanyCode == _currentService.CurrentCompanyCode)
                {
                    ReceivingQueue = model.Count;
                    MessagingCenter.Send(new EnterpriseReceivingQueueCount(model.Count), "EnterpriseReceivingQueueCount");
                }
            });
            }

            // Start failure is reported by exception. Clearing all three flags also returns all
            // three colors to Transparent through the setters.
            try
            {
                await _connectItConnectionHub.Start();
            }
            catch (Exception)
            {
                IsConnected = false;
                IsAuthenticated = false;
                IsUserAuthenticated = false;
                return false;
            }

            // IsUserAuthenticated is cleared on every successful connect, so a user must pass
            // ValidateUser again; IsAuthenticated is left as it was.
            IsConnected = true;
            IsUserAuthenticated = false;
            return true;
        }

        /// <summary>
        /// Loads every ChatMessage row stored with UnSent = 1 and sends each one in turn through
        /// SendMessageMany, awaiting each before the next. The Connected state handler calls this
        /// after every connect.
        /// </summary>
        public async Task SendUnSentMessages()
        {
            List<ChatMessage> list = _dataService.QueryString<ChatMessage>("select * from ChatMessage where UnSent = ?", 1);    //Messages not sent under SignalR
            foreach (ChatMessage m in list)
            {
                await SendMessageMany(m);
            }
        }

        /// <summary>
        /// Returns at once when not connected, and then completeAction does not run. When
        /// connected, completeAction runs after the call whether it succeeded or failed. The second
        /// argument here is 0, while AnnounceUser passes the latest stored Timestamp in that
        /// position.
        /// </summary>
        public async Task GetMyMessages(bool reload, Action completeAction)
        {
            if (_connectItConnectionHub == null || _connectItConnectionHub.State != ConnectionState.Connected)
            {
                return;
            }
            try
            {
                List<ChatMessage> messages = await _proxy.Invoke<List<ChatMessage>>("GetMyMessages", CurrentChatUser.UserId, 0);
                if (messages != null && messages.Count > 0)
                {
                    _connectItConnectionHub.Messages.UpdateMessages(messages);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error saving messages: {0}", (e.InnerException ?? e).ToString());
            }
            if (completeAction != null)
            {
                completeAction();
            }
        }

        /// <summary>
        /// Sends under this device's id; any error is dropped and the caller is not told.
        /// </summary>
        public async Task Send(string message)
        {
            try
            {
                await _proxy.Invoke("Send", _deviceId, message);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Sends only a request. The counts come back later through the "EnterpriseQueued*"
        /// callbacks. It requires a logged-in chat user, the enterprise-dashboard permission and a
        /// company code, and it has no connection check of its own.
        /// </summary>
        public async Task GetMyQueuedRecords()
        {
            if (CurrentChatUser.LoggedIn && _currentService.CurrentUser.MFProfile.AllowEnterpriseDashboardActivities && !_currentService.CurrentCompanyCode.IsNullOrEmpty())
            {
                await _proxy.Invoke("GetMyQueuedRecords", _currentService.CurrentCompanyCode, CurrentChatUser.UserId);
            }
        }

        /// <summary>
        /// Builds a new ChatUser and installs it through SetChatUser before checking the
        /// connection, so local state changes even offline. The new object has no company or
        /// activity fields, so any values set by the UpdateUser* methods are dropped whenever this
        /// runs.
        /// </summary>
        public async Task AnnounceUser(string deviceId, string userID, string name, bool isLoggedIn, string groupName = "")
        {
            var _chatUser = new ChatUser();
            bool reload = false;

            _chatUser.DeviceId = deviceId;
            _chatUser.UserId = userID;
            _chatUser.Name = name;
            _chatUser.LoggedIn = isLoggedIn;
            _chatUser.OnLine = true;
            _chatUser.ConnectionId = _connectItConnectionHub?.ConnectionId;

            // True when the user id changed or the user just logged in; it decides below whether
            // message history is fetched.
            reload = await SetChatUser(_chatUser);
            GroupName = groupName;

            try
            {
                if (_connectItConnectionHub == null || _connectItConnectionHub.State != ConnectionState.Connected)
                {
                    return;
                }

                _connectItConnectionHub.Users.AddInsertConnectedUser(_chatUser);
                // The server receives this service's _deviceId, not the deviceId argument, and an
                // empty group name.
                await _proxy.Invoke("AnnounceUser", _deviceId, userID, name, isLoggedIn, "");
                if (CurrentChatUser.LoggedIn && _currentService.CurrentUser.MFProfile.AllowEnterpriseDashboardActivities && !_currentService.CurrentCompanyCode.IsNullOrEmpty())
                {
                    await _proxy.Invoke("GetMyQueuedRecords", _currentService.CurrentCompanyCode, CurrentChatUser.UserId);
                }

                // Fetches history only for a fresh login or a different user. The newest local
                // Timestamp where the user is the sender or appears in GroupOfUsers is passed to
                // GetMyMessages, so a row with Timestamp 1500 sends 1500.
                if (reload && isLoggedIn && CurrentChatUser != null && !string.IsNullOrEmpty(CurrentChatUser.UserId) && CurrentChatUser.LoggedIn)
                {
                    long ts = _dataService.ExecuteLong("select max (Timestamp) from ChatMessage where SenderID = ? or GroupOfUsers like ?", userID, "%" + userID + "%");
                    List<ChatMessage> messages = await _proxy.Invoke<List<ChatMessage>>("GetMyMessages", CurrentChatUser.UserId, ts);
                    if (messages != null && messages.Count > 0)
                    {
                        _connectItConnectionHub.Messages.UpdateMessages(messages);
                    }
                    if (isLoggedIn) { _connectItConnectionHub.Messages.UpdateConversations(); }
                }
            }
            catch (Exception ex)
            {
                // Any failure after SetChatUser is logged; the local chat user is already replaced
                // by then.
                LogWriterClass.WriteErrorLog("SignalRHub-AnnounceUser", ex, CurrentChatUser.UserId + " " + isLoggedIn);
            }
        }

        /// <summary>
        /// Pushes the current chat user as it stands; it does nothing when not connected.
        /// </summary>
        public async Task UpdateChatUser()
        {
            try
            {
                if (_connectItConnectionHub == null || _connectItConnectionHub.State != ConnectionState.Connected)
                {
                    return;
                }
                await _proxy.Invoke<ChatUser>("UpdateUserStatus", CurrentChatUser);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteErrorLog("SignalRHub-UpdateChatUser", ex, CurrentChatUser.UserId);
            }
        }

        /// <summary>
        /// Ignored unless the chat user is logged in. An empty or null company also clears
        /// warehouse, target, sub-target, activity and activity name. The local fields change even
        /// when the push below is skipped for lack of a connection.
        /// </summary>
        public async Task UpdateUserCompany(string company)
        {
            if (!CurrentChatUser.LoggedIn)
            {
                return;
            }
            CurrentChatUser.ActiveCompany = company;
            if (string.IsNullOrEmpty(company))
            {
                CurrentChatUser.ActiveSubTarget = string.Empty;
                CurrentChatUser.ActiveTarget = string.Empty;
                CurrentChatUser.ActiveWarehouse = string.Empty;
                CurrentChatUser.Activity = 0;
                CurrentChatUser.ActivityName = string.Empty;
            }
            try
            {
                if (_connectItConnectionHub == null || _connectItConnectionHub.State != ConnectionState.Connected)
                {
                    return;
                }
                await _proxy.Invoke<ChatUser>("UpdateUserStatus", CurrentChatUser);
            }
            catch (Exception ex)
            {
                // NullToEmptyString keeps the log text valid when the company is null.
                LogWriterClass.WriteErrorLog("SignalRHub-UpdateUserCompany", ex, CurrentChatUser.UserId + " Company: " + company.NullToEmptyString());
            }
        }

        /// <summary>
        /// An empty activity name clears the activity number, warehouse, target and sub-target as
        /// well; the local change stays even when offline.
        /// </summary>
        public async Task UpdateUserActivityName(string activity)
        {
            if (!CurrentChatUser.LoggedIn)
            {
                return;
            }
            CurrentChatUser.ActivityName = activity;
            if (string.IsNullOrEmpty(activity))
            {
                CurrentChatUser.ActiveSubTarget = string.Empty;
                CurrentChatUser.ActiveTarget = string.Empty;
                CurrentChatUser.ActiveWarehouse = string.Empty;
                CurrentChatUser.Activity = 0;
            }
            try
            {
                if (_connectItConnectionHub == null || _connectItConnectionHub.State != ConnectionState.Connected)
                {
                    return;
                }
                await _proxy.Invoke<ChatUser>("UpdateUserStatus", CurrentChatUser);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteErrorLog("SignalRHub-UpdateUserActivity", ex, CurrentChatUser.UserId + " ActivityName: " + activity);
            }
        }

        /// <summary>
        /// Activity 0 clears the activity name, warehouse, target and sub-target. Any other value
        /// keeps them.
        /// </summary>
        public async Task UpdateUserActivity(int activity)
        {
            if (!CurrentChatUser.LoggedIn)
            {
                return;
            }
            CurrentChatUser.Activity = activity;
            if (activity == 0)
            {
                CurrentChatUser.ActiveSubTarget = string.Empty;
                CurrentChatUser.ActiveTarget = string.Empty;
                CurrentChatUser.ActiveWarehouse = string.Empty;
                CurrentChatUser.ActivityName = string.Empty;
            }
            try
            {
                if (_connectItConnectionHub == null || _connectItConnectionHub.State != ConnectionState.Connected)
                {
                    return;
                }
                await _proxy.Invoke<ChatUser>("UpdateUserStatus", CurrentChatUser);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteErrorLog("SignalRHub-UpdateUserActivity", ex, CurrentChatUser.UserId + " Activity Type: " + activity);
            }
        }

        /// <summary>
        /// Clearing the target also clears the sub-target, since a sub-target is kept only under a
        /// target.
        /// </summary>
        public async Task UpdateUserActiveTarget(string target)
        {
            if (!CurrentChatUser.LoggedIn)
            {
                return;
            }
            CurrentChatUser.ActiveTarget = target;
            if (string.IsNullOrEmpty(target))
            {
                CurrentChatUser.ActiveSubTarget = string.Empty;
            }
            try
            {
                if (_connectItConnectionHub == null || _connectItConnectionHub.State != ConnectionState.Connected)
                {
                    return;
                }
                await _proxy.Invoke<ChatUser>("UpdateUserStatus", CurrentChatUser);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteErrorLog("SignalRHub-UpdateUserActiveTarget", ex, CurrentChatUser.UserId + " Activity: " + CurrentChatUser.Activity + "  Target: " + target);
            }
        }

        /// <summary>
        /// Sets only the sub-target and pushes the whole chat user.
        /// </summary>
        public async Task UpdateUserActiveSubTarget(string subtarget)
        {
            if (!CurrentChatUser.LoggedIn)
            {
                return;
            }
            CurrentChatUser.ActiveSubTarget = subtarget;
            try
            {
                if (_connectItConnectionHub == null || _connectItConnectionHub.State != ConnectionState.Connected)
                {
                    return;
                }
                await _proxy.Invoke<ChatUser>("UpdateUserStatus", CurrentChatUser);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteErrorLog("SignalRHub-UpdateUserActiveTarger", ex, CurrentChatUser.UserId + " Activity: " + CurrentChatUser.Activity + "  Target: " + CurrentChatUser.ActiveTarget + "  Aub-target: " + subtarget);
            }
        }

        /// <summary>
        /// Sets only the warehouse and pushes the whole chat user.
        /// </summary>
        public async Task UpdateUserActiveWarehouse(string warehouse)
        {
            if (!CurrentChatUser.LoggedIn)
            {
                return;
            }
            CurrentChatUser.ActiveWarehouse = warehouse;
            try
            {
                if (_connectItConnectionHub == null || _connectItConnectionHub.State != ConnectionState.Connected)
                {
                    return;
                }
                await _proxy.Invoke<ChatUser>("UpdateUserStatus", CurrentChatUser);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteErrorLog("SignalRHub-UpdateUserActiveTarger", ex, CurrentChatUser.UserId + " Activity: " + CurrentChatUser.Activity + "  Warehouse: " + CurrentChatUser.ActiveWarehouse + "  Target: " + CurrentChatUser.ActiveTarget + "  Aub-target: " + CurrentChatUser.ActiveSubTarget);
            }
        }

        /// <summary>
        /// Returns null both when not connected and when the call fails, so a caller cannot tell
        /// these cases apart from an empty server reply.
        /// </summary>
        public async Task<WMSSetup> GetMFSetup(string deviceId)
        {
            try
            {
                if (_connectItConnectionHub == null || _connectItConnectionHub.State != ConnectionState.Connected)
                {
                    return null;
                }
                WMSSetup users = await _proxy.Invoke<WMSSetup>("GetMFSetup", deviceId);
                return users;
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteErrorLog("SignalRHub-GetMFSetup", ex, CurrentChatUser.UserId);
                return null;
            }
        }

        /// <summary>
        /// Sets the process-wide ServicePointManager callback, so it affects every HTTPS request
        /// made through that API. Each new SignalRService sets it again. A certificate passes when
        /// there are no policy errors. It also passes when its subject contains "localhost" and the
        /// request is an HttpWebRequest to a loopback address. Any other certificate with errors is
        /// refused.
        /// </summary>
        internal void CertificateTrust()
        {
             ServicePointManager.ServerCertificateValidationCallback =
             (sender, cert, chain, errors) =>
             {
                return errors == SslPolicyErrors.None
                    || (cert != null && cert.Subject.Contains("localhost")
                        && sender is HttpWebRequest request && request.RequestUri != null && request.RequestUri.IsLoopback);
             };
        }

        /// <summary>
        /// Accepts a certificate only when there are no SSL policy errors.
        /// </summary>
        public static bool ValidateRemoteCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors policyErrors)
        {
            return policyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Each handler is removed before it is added, so calling this again on the same hub never
        /// attaches a handler twice. State changes, messages and events are traced to the console.
        /// </summary>
        private void SetEventHandlers()
        {
            _connectItConnectionHub.StateChanged -= Connection_StateChanged;
            _connectItConnectionHub.StateChanged += Connection_StateChanged;
            _connectItConnectionHub.Closed -= Connection_Closed;
            _connectItConnectionHub.Closed += Connection_Closed;
            _connectItConnectionHub.Error -= Connection_Error;
            _connectItConnectionHub.Error += Connection_Error;
            _connectItConnectionHub.TraceLevel = TraceLevels.StateChanges | TraceLevels.Messages | TraceLevels.Events;
            _connectItConnectionHub.TraceWriter = Console.Out;
        }

        /// <summary>
        /// The client event expects a void handler, so the async work starts without being awaited.
        /// Exceptions thrown after its first await do not reach the caller.
        /// </summary>
        private void Connection_StateChanged(StateChange state)
        {
            Connection_StateChangedAsync(state);
        }

        private async Task Connection_StateChangedAsync(StateChange state)
        {
            switch (state.NewState)
            {
                // Connected: the flag is set before the connection message goes out, so
                // subscribers that read IsConnected see true.
                case ConnectionState.Connected:
                    IsConnected = true;
                    SendConnectionMessage();

                    try
                    {
                        // Runs on the thread pool without being awaited, so the state-change
                        // handler returns at once. It re-announces a logged-in user after each
                        // connect, refreshes the connected-user list and sends the messages queued
                        // while disconnected.
                        Task.Run(async () =>
                        {
                            // Only a logged-in current user with a user code is re-announced. A
                            // device with no one logged in just refreshes users and resends queued
                            // messages.
                            if (_currentService.CurrentUser != null && _currentService.CurrentUser.UserCode != null && _currentService.CurrentUser.LoggedIn)
                            {
                                await AnnounceUser(_deviceId, _currentService.CurrentUser.UserCode.NullToEmptyString(), _currentService.CurrentUser.Name.NullToEmptyString(), true);
                            }
                            // The full user list is fetched and applied directly, so the local
                            // list is current right after each connect.
                            var users = await _proxy.Invoke<List<ChatUser>>("GetUsers");
                            _connectItConnectionHub.Users.UpdateConnectedUsers(users);
                            await SendUnSentMessages();
                        });
                    }
                    catch (Exception ex)
                    {
                        LogWriterClass.WriteErrorLog("SignalRService-Connection_StateChanged", ex, state.NewState.ToString());
                    }
                    break;

                // Disconnected: listeners are told first, then the flag and colors are cleared.
                case ConnectionState.Disconnected:
                    SendDisconnectionMessage();
                    IsConnected = false;
                    break;

                // Reconnecting: every known user is marked offline with no connection id, because
                // ids from the old connection are no longer valid.
                case ConnectionState.Reconnecting:
                    IsConnected = false;
                    foreach (ChatUser u in _connectItConnectionHub.Users.ConnectedUsers)
                    {
                        u.ConnectionId = null;
                        u.OnLine = false;
                        u.LoggedIn = false;
                    }
                    SendDisconnectionMessage();
                    bool flag = false;
                    try
                    {
                        // Tries Start every 15 seconds until one succeeds, the hub is cleared, or
                        // it reaches Disconnected. Two failures then a success take about 45
                        // seconds. Each failure clears all three flags.
                        while (!flag && _connectItConnectionHub != null && _connectItConnectionHub.State != ConnectionState.Disconnected)
                        {
                            await Task.Delay(15000);
                            try
                            {
                                await _connectItConnectionHub.Start();
                                flag = true;
                                IsConnected = true;
                            }
                            catch (Exception)
                            {
                                IsConnected = false;
                                IsAuthenticated = false;
                                IsUserAuthenticated = false;
                                flag = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriterClass.WriteErrorLog("SignalRService-Connection_StateChanged", ex, state.NewState.ToString());
                    }
                    break;

                // Connecting counts as not connected, so the server indicator stays Transparent
                // until Connected arrives.
                case ConnectionState.Connecting:
                    IsConnected = false;
                    break;

                default:
                    break;
            }
        }

        private void Connection_Error(Exception obj)
        {
        }

        /// <summary>
        /// A closed connection is treated like the Disconnected state: the flag is cleared and
        /// ServerDisconnectedMessage is sent.
        /// </summary>
        private void Connection_Closed()
        {
            IsConnected = false;
            SendDisconnectionMessage();
        }

        #region Property Changed 
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property when there are subscribers; it is a no-op
        /// when there are none.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        /// <summary>
        /// Fetches setup for this device. Authentication only moves from false to true here; once
        /// set it stays set even if a later reply shows the device inactive. A device matches when
        /// its lowercased DeviceKey starts with _deviceId and it is active; for example "Scan01-B"
        /// matches a device name of "scan01". Because _deviceId is not lowercased, a name with
        /// capitals never matches. The data is written to the local store whatever the match
        /// result.
        /// </summary>
        public async Task<bool> GetMFSetup()
        {
            try
            {
                WMSSetup ws = await _proxy.Invoke<WMSSetup>("GetMFSetup", _deviceId);
                if (ws != null && string.IsNullOrEmpty(ws.ErrorDescription))
                {
                    if (!IsAuthenticated)
                    {
                        IsAuthenticated = ws.Devices.Any(d => d.DeviceKey.ToLower().StartsWith(_deviceId) && d.Active);
                    }
                    _dataService.PutAwayData(ws);                                 //Perform SQLite updates.
                }
            }
            catch (Exception)
            {
                // Only an exception gives false; a null reply or one with an ErrorDescription
                // still returns true.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clears the flag first, so a failed check always leaves it false. On a hash match it
        /// keeps the typed password on the user and makes that user the current service user.
        /// Nothing here awaits, so it finishes synchronously.
        /// </summary>
        public async Task<bool> ValidateUser(string testPassword, MFUser user)
        {
            IsUserAuthenticated = false;
            if (_fileService.ValidateHash(testPassword, user.Password))
            {
                user.PasswordText = testPassword;
                _currentService.CurrentUser = user;
                IsUserAuthenticated = true;
            }
            return IsUserAuthenticated;
        }

        public async Task<ResponseRecordList<Record100SyncRequest>> RequestSyncFile(List<Record100SyncRequest> records, bool forceUpdate)
        {
            ResponseRecordList<Record100SyncRequest> response = new ResponseRecordList<Record100SyncRequest>();
            try
            {
                // When not connected, Disconnect does nothing because it needs IsConnected, so
                // this amounts to a Connect. Its result is not checked before the invoke.
                if (!isConnected)
                {
                    await Disconnect();
                    await Connect();
                }
                response = await _proxy.Invoke<ResponseRecordList<Record100SyncRequest>>("Request100SyncFile", _deviceId, records, forceUpdate);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteErrorLog("SignalRService-RequestSyncFile", ex, "None");
            }
            // On failure the error is logged and an empty, newly built response is returned.
            return response;
        }

        public async Task<ResponseSet> UploadCollectedData(List<PopulateMaster> lines)
        {
            ResponseSet response = new ResponseSet();
            try
            {
                if (!isConnected)
                {
                    await Disconnect();
                    await Connect();
                }
                // Same connect-then-invoke pattern as RequestSyncFile; on failure an empty
                // ResponseSet is returned.
                response = await _proxy.Invoke<ResponseSet>("UploadCollectedData", lines);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteErrorLog("UploadCollectedData", ex, "None");
            }
            return response;
        }

        /// <summary>
        /// Returns false when not connected or when the call throws; otherwise it returns the
        /// server's answer.
        /// </summary>
        public async Task<bool> DeleteSyncFile(string filename)
        {
            try
            {
                if (_connectItConnectionHub == null || _connectItConnectionHub.State != ConnectionState.Connected)
                {
                    return false;
                }
                return await _proxy.Invoke<bool>("DeleteSyncFile", filename);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteErrorLog("SignalRService-DeleteSyncFile", ex, filename);
                return false;
            }
        }

        private void SendConnectionMessage()
        {
            MessagingCenter.Send(new ServerConnectedMessage(), "ServerConnectedMessage");
        }
        private void SendDisconnectionMessage()
        {
            MessagingCenter.Send(new ServerDisconnectedMessage(), "ServerDisconnectedMessage");
        }

        /// <summary>
        /// Computes reload before replacing the user. It is true for a different non-empty user id,
        /// or for the same user going from logged out to logged in. For example, current "A" logged
        /// out with new "A" logged in gives true, and "A" logged in both times gives false. The
        /// chat collections are then pointed at the new id.
        /// </summary>
        public async Task<bool> SetChatUser(ChatUser user)
        {
            bool onLineStatus = _currentChatUser.LoggedIn;
            bool reload = (!string.IsNullOrEmpty(user.UserId) && _currentChatUser.UserId != user.UserId) || (onLineStatus != user.LoggedIn && user.LoggedIn);       //Login changed for ME or different user
            _currentChatUser = user;
            if (_connectItConnectionHub != null)
            {
                if (user != null)
                {
                    _connectItConnectionHub.Messages.CurrentUserId = _currentChatUser.UserId;
                    _connectItConnectionHub.Users.UserId = _currentChatUser.UserId;
                    // A login change calls SetUserLoginStatus, which calls AnnounceUser and
                    // therefore this method again. The second pass sees no change in login state
                    // and stops there.
                    if (onLineStatus != user.LoggedIn)
                    {
                        await SetUserLoginStatus(user.LoggedIn);
                    }
                }
                else
                {
                    _connectItConnectionHub.Messages.CurrentUserId = null;
                    _connectItConnectionHub.Users.UserId = null;
                }
            }

            return reload;

        }

        /// <summary>
        /// Does nothing unless a hub exists and IsConnected is true. On logout it empties the
        /// message list, clears the current ids and raises the unread-count change so badges reset.
        /// Then it re-announces the user; after a logout that announcement carries a null id and
        /// name.
        /// </summary>
        public async Task SetUserLoginStatus(bool loggedIn)
        {
            if (_connectItConnectionHub != null && IsConnected)
            {
                if (!loggedIn)
                {
                    UpdateUserCompany(null);
                    _connectItConnectionHub.Messages.Clear();
                    _connectItConnectionHub.Messages.CurrentUserId = null;
                    _connectItConnectionHub.Users.UserId = null;
                    _connectItConnectionHub.Messages.RaiseTotalUnreadCountChange();
                }
                CurrentChatUser.UserId = loggedIn ? _currentChatUser.UserId : null;
                CurrentChatUser.Name = loggedIn ? _currentChatUser.Name : null;
                await AnnounceUser(_currentChatUser.DeviceId, _currentChatUser.UserId, _currentChatUser.Name, _currentChatUser.LoggedIn);
            }
        }

        /// <summary>
        /// Asks the server for users when connected. The returned list is not applied here, unlike
        /// the Connected state branch, which passes it to UpdateConnectedUsers.
        /// </summary>
        public async Task GetUsers()
        {
            try
            {
                if (_connectItConnectionHub == null || _connectItConnectionHub.State != ConnectionState.Connected)
                {
                    return;
                }
                await _proxy.Invoke<List<ChatUser>>("GetUsers");
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteErrorLog("SignalR - GetUsers", ex, "None");
            }
        }
        /// <summary>
        /// Sends one message to a single connection id; it does nothing when offline and logs any
        /// error.
        /// </summary>
        public async Task SendMessage(string connectionId, ChatMessage message)
        {
            try
            {
                if (_connectItConnectionHub == null || _connectItConnectionHub.State != ConnectionState.Connected)
                {
                    return;
                }
                await _proxy.Invoke("DisplayMessageSpecified", connectionId, message);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteErrorLog("SignalR - SendMessage", ex, connectionId);
            }
        }
        /// <summary>
        /// Returns a ';'-ended list of recipients that were not connected, or "" when there is no
        /// text and no link data. When the sender is still unknown after the Connect attempt,
        /// nothing is sent and "" is returned.
        /// </summary>
        public async Task<string> CreateAndSendMessage(string sender, string recipients, string message, Priority priority = Priority.Normal, string linkData = "", int linkTarget = -1)
        {
            if (message.IsNullOrEmpty() && linkData.IsNullOrEmpty()) { return ""; }

            if (_connectItConnectionHub.Users.FindByUserId(sender) == null)
            {
                await Connect();
            }
            recipients = ChatMessage.SortList(recipients, sender);

            string failedAttempts = string.Empty;
            ChatUser fromUser = _connectItConnectionHub.Users.FindByUserId(sender);
            if (fromUser != null)
            {
                // A message with only link data gets that data in brackets as its text, so "PO123"
                // becomes "(PO123)".
                if (message.IsNullOrEmpty() && !linkData.IsNullOrEmpty()) { message = string.Format("({0})", linkData); }
                ChatMessage cm = new ChatMessage(fromUser.UserId, priority)
                {
                    Message = message,
                    Recipients = recipients
                };

                string toUsers = string.Empty;
                // "ALL" expands to every connected user id except the "ALL" entry itself.
                if (recipients == "ALL")
                {
                    toUsers = string.Join(";", _connectItConnectionHub.Users.ConnectedUsers.Where(u => u.UserId != "ALL").Select(u => u.UserId));
                }
                else
                {
                    toUsers = recipients;
                }
                String[] users = toUsers.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < users.Length; i++)
                {
                    string userId = users[i];
                    // The sender is skipped without regard to case, while presence is checked with
                    // exact case. For example, "U1;U2" with only U1 connected and U2 named "Bob"
                    // in the offline names adds "Bob;". Offline recipients stay in the group and
                    // the message is still sent.
                    if (userId.ToUpper() != fromUser.UserId.ToUpper() && !_connectItConnectionHub.Users.ConnectedUsers.Any(u => u.UserId == userId))
                    {
                        string failName = FindUsersNameFromUserId(userId);
                        if (string.IsNullOrEmpty(failName))
                        {
                            failedAttempts += userId + ";";
                        }
                        else
                        {
                            failedAttempts += failName + ";";
                        }
                    }
                }

                toUsers = ChatMessage.SortList(toUsers, sender);
                recipients = toUsers;
                cm.HasReadUsers = sender;
                cm.GroupOfUsers = toUsers;
                cm.LinkData = linkData;
                cm.LinkTargetActivity = linkTarget;
                // The message is stored as unsent before sending; SendMessageMany adds it locally
                // even when the send is skipped.
                cm.UnSent = true;
                ConnectItConnectionHub.Messages.CurrentUserId2 = toUsers;
                await SendMessageMany(cm);
            }

            return failedAttempts;
        }
        /// <summary>
        /// Adds the message to the local collection before the connection check, so it shows on
        /// this device even when it cannot be sent. Errors are logged and not rethrown.
        /// </summary>
        public async Task SendMessageMany(ChatMessage message)
        {
            try
            {
                _connectItConnectionHub.Messages.Add(message);

                if (_connectItConnectionHub == null || _connectItConnectionHub.State != ConnectionState.Connected)
                {
                    return;
                }
                await _proxy.Invoke("DisplayMessageMany", message);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteErrorLog("SignalR - SendMessageMany", ex, "None");
            }
        }
        /// <summary>
        /// Same local-add-then-send flow as SendMessageMany, using the server's
        /// "DisplayMessageOther" method.
        /// </summary>
        public async Task BroadcastMessage(ChatMessage message)
        {
            try
            {
                _connectItConnectionHub.Messages.Add(message);

                if (_connectItConnectionHub == null || _connectItConnectionHub.State != ConnectionState.Connected)
                {
                    return;
                }
                await _proxy.Invoke("DisplayMessageOther", message);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteErrorLog("SignalR - BroadcastMessage", ex, "None");
            }
        }

        /// <summary>
        /// Returns the offline name recorded for the id, or the id itself when none exists; for
        /// example, "U7" with no entry returns "U7".
        /// </summary>
        public string FindUsersNameFromUserId(string userId)
        {
            if (_offlineNames.Count > 0)
            {
                OfflineName o = _offlineNames.FirstOrDefault(n => n.UserId == userId);
                if (o != null)
                {
                    return o.Name;
                }

            }
            return userId;

        }

        /// <summary>
        /// Joins display names with ", ", using connected-user names where known and the raw id
        /// otherwise. For example, "U1;U2;ME" with current user ME and U1 named "Ann" gives "Ann,
        /// U2". With no hub, the input string comes back unchanged, semicolons and all. Remove
        /// drops only the first occurrence of the current user's id.
        /// </summary>
        public String CreateDisplayNamesFromUserIds(string listOfIds, bool removeMe = true)
        {
            List<String> listOfUserIds = listOfIds.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (removeMe && !string.IsNullOrEmpty(CurrentChatUser.UserId)) { listOfUserIds.Remove(CurrentChatUser.UserId); }
            string displayNames = listOfIds;
            if (_connectItConnectionHub != null)
            {
                displayNames = string.Empty;
                foreach (string userId in listOfUserIds.ToList())
                {
                    string userDisplayName = string.Empty;
                    ChatUser user = _connectItConnectionHub.Users.FindByUserId(userId);
                    if (user != null)
                    {
                        userDisplayName = user.Name;
                    }
                    else
                    {
                        userDisplayName = userId;
                    }

                    if (string.IsNullOrEmpty(displayNames))
                    {
                        displayNames = userDisplayName;
                    }
                    else
                    {
                        displayNames += string.Format(", {0}", userDisplayName);
                    }
                }
            }
            return displayNames;
        }


        public void SetConversationUsers(string userId1, string userId2)
        {

        }
        /// <summary>
        /// Reads and writes the value on the hub's message collection; it returns empty and ignores
        /// writes when there is no hub.
        /// </summary>
        public string MessagesUserId2
        {
            get
            {
                if (_connectItConnectionHub != null)
                {
                    return _connectItConnectionHub.Messages.CurrentUserId2;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                if (_connectItConnectionHub != null)
                {
                    _connectItConnectionHub.Messages.CurrentUserId2 = value;
                }
            }
        }

        public event EventUsersMessagesChanges EventUserMessagesChanged;


    }
}
