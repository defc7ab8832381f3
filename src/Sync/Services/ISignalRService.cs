/*
 * Contract for a hub client that connects, announces the user, exchanges users and chat messages,
 * and requests, uploads and deletes sync files. The delegate carries the SignalR client's
 * ConnectionState.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Sync.Model;
using Xamarin.Forms;

namespace Evtetro.WMS.Sync.Services
{
    public delegate void ConnectionStateChangedDelegate(object sender, ConnectionState e);

    /// <summary>
    /// The hub connection: presence and chat of the signed-in user, and the sync file and upload
    /// calls of the background sync.
    /// </summary>
    public interface ISignalRService
    {
        bool IsConnected { get; }
        SignalRMessageItHub ConnectItConnectionHub { get; }
        ChatUser CurrentChatUser { get; }
        string MessagesUserId2 { get; set; }
        Task<bool> Connect();
        Task GetUsers();
        Task AnnounceUser(string deviceId, string userID, string name, bool isLoggedIn, string groupName = "");
        Task GetMyMessages(bool reload, Action completeAction);
        Task GetMyQueuedRecords();
        Task UpdateUserCompany(string company);
        Task UpdateUserActiveWarehouse(string warehouse);
        void AddMFUsers(List<MFUser> users);
        /// <summary>
        /// The link data and link target are optional, defaulting to "" and -1, and priority
        /// defaults to Normal.
        /// </summary>
        Task<string> CreateAndSendMessage(string sender, string recipients, string message, Priority priority = Priority.Normal, string linkData = "", int linkTarget = -1);
        Task SendMessageMany(ChatMessage message);
        string CreateDisplayNamesFromUserIds(string listOfIds, bool removeMe = true);
        /// <summary>
        /// Sends a list of sync request records and gets back a response list of the same record
        /// type.
        /// </summary>
        Task<ResponseRecordList<Record100SyncRequest>> RequestSyncFile(List<Record100SyncRequest> records, bool forceUpdate);
        Task<ResponseSet> UploadCollectedData(List<PopulateMaster> lines);
        Task<bool> DeleteSyncFile(string filename);
    }


}
