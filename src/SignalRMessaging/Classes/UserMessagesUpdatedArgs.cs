/*
 * Event arguments for a change to one user's messages: the user ID, a message count, an optional
 * high count that defaults to zero, and the underlying list-change details.
 */
namespace SignalRMessaging.Classes
{
    using System;
    using System.ComponentModel;
    
    public class UserMessagesUpdatedArgs : EventArgs
    {
        public ListChangedEventArgs ListArgs;
        public string UserId;
        public int MessageCount;
        public int HighCount;

        public UserMessagesUpdatedArgs(string userId, int messageCount, ListChangedEventArgs e, int highCount=0)
        {
            UserId = userId;
            MessageCount = messageCount;
            ListArgs = e;
            HighCount = highCount;
        }

    }

}
