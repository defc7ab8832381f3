/*
 * Event argument types that carry the chat message or chat user involved in a swipe; the sender
 * parameter each constructor takes is not stored.
 */
using System;

using Evtetro.WMS.Sync.Model;



namespace SignalRMessaging.Classes
{
    public class SwipedMessageEventArgs : EventArgs
    {
        public ChatMessage Message;

        public SwipedMessageEventArgs(object sender, ChatMessage message)
        {
            Message = message;
        }

    }


    public class SwipedConversationEventArgs : EventArgs
    {
        public ChatUser User;

        public SwipedConversationEventArgs(object sender, ChatUser user)
        {
            User = user;
        }

    }

}
