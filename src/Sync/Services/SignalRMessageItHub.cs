/*
 * Extends a SignalR client connection so each instance also owns its own chat message and user
 * repositories, created with it and exposed through getters only.
 */
using Microsoft.AspNet.SignalR.Client;
namespace Evtetro.WMS.Sync.Services
{
    public class SignalRMessageItHub : HubConnection
    {
        readonly ChatMessagesRepository _messages = new ChatMessagesRepository();
        readonly ChatUserRepository _users= new ChatUserRepository();

        /// <summary>
        /// The URL goes unchanged to the HubConnection base constructor.
        /// </summary>
        public SignalRMessageItHub(string url) : base(url)
        {
        }

        public ChatUserRepository Users
        {
            get { return _users; }
        }

        public ChatMessagesRepository Messages
        {
            get { return _messages; }
        }
    }
}
