using Humanizer;
using Evtetro.WMS.Sync.Helpers;
using Evtetro.WMS.Sync.Messages;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// Bindable chat conversation. Setters notify unconditionally, and each literal must match its
    /// property name.
    /// </summary>
    public class Conversation : INotifyPropertyChanged
    {
        #region private properties
        string names;
        string id;
        /// <summary>
        /// Starts as an empty string, unlike the other text fields, so HasReadUsers is not null
        /// until something sets it to null.
        /// </summary>
        string hasReadUsers = string.Empty;
        string senderId;
        int priority;
        string groupOfUsers;

        /// <summary>
        /// IF the message is a link to some where in the app. This is the link data that may be a 'Work Order' to expected to be received.
        /// </summary>    
        string linkData;
        int linkTargetActivity;

        long timeStamp;

        string message;
        int newcount;
        ChatUser sender;
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));            
        }

        public string Names
        {
            get { return names; }
            set
            {
                names = value;
                OnPropertyChanged("Names");
            }
        }

        public string ID
        {
            get { return id; }
            set { id = value; OnPropertyChanged("ID");}
        }

        public string HasReadUsers
        {
            get => hasReadUsers;
            set { hasReadUsers = value; OnPropertyChanged("HasReadUsers"); }
        }


        public string SenderId
        {
            get { return senderId; }
            set { senderId = value; OnPropertyChanged("SenderId"); }
        }

        public int Priority
        {
            get { return priority; }
            set
            {
                priority = value;
                OnPropertyChanged("Priority");
            }
        }

        /// <summary>
        /// For Chat Groups - NB NB NB these are the users in the conversation, not the users that have 
        /// since been added to the Chat group
        /// This property contains  a comma separated distinct list of users that are members of the Conversation as it started. They can not be changed.
        /// that includes the sender.
        /// </summary>
        public string GroupOfUsers
        {
            get { return groupOfUsers; }
            set { groupOfUsers = value; OnPropertyChanged("GroupOfUsers"); }
        }


        public string LinkData
        {
            get => linkData;
            set { linkData = value; OnPropertyChanged("LinkData"); }
        }

        public int LinkTargetActivity
        {
            get => linkTargetActivity;
            set { linkTargetActivity = value; OnPropertyChanged("LinkTargetActivity"); }
        }

        /// <summary>
        /// Raw long kept separately from CreatedDate; nothing in this class keeps the two in step.
        /// </summary>
        public long TimeStamp
        {
            get { return timeStamp; }
            set { timeStamp = value; OnPropertyChanged("TimeStamp"); }
        }

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                OnPropertyChanged("Message");
            }
        }

        /// <summary>
        /// Backed by newcount, but it raises "MessageCount", which is the name bindings use.
        /// </summary>
        public int MessageCount
        {
            get { return newcount; }
            set
            {
                newcount = value;
                OnPropertyChanged("MessageCount");
            }
        }

        DateTime createdDate;

        public DateTime CreatedDate
        {
            get { return createdDate; }
            set
            {
                createdDate = value;
                OnPropertyChanged("CreatedDate");
            }
        }

        /// <summary>
        /// Splits Names on semicolons, so Names must be set before reading. Example: "Ann;Bo" gives
        /// ["Ann", "Bo"], and an empty Names gives one empty entry. It is rebuilt on each read and
        /// raises no change notification.
        /// </summary>
        public List<string> NamesList { get { return Names.Split(';').ToList(); } }

        public ChatUser Sender
        {
            get { return sender; }
            set
            {
                sender = value;
                OnPropertyChanged("Sender");
            }
        }
    }
}
