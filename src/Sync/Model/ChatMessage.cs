/*
 * Models a chat message as both a SQLite row and a bindable object: each stored property setter
 * raises PropertyChanged with its own name. The [Ignore] members Sender and GroupList stay out of
 * the table. The static helpers treat the ';' lists as sets of user ids: SplitList drops empty
 * entries, AddToList appends an id only when it is missing, and SortList builds a member list that
 * is sorted and free of repeats, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// A chat message, stored in the ChatMessage table of wmsuser.db3 and sent through the hub.
    /// GroupOfUsers, HasReadUsers and IsHiddenUsers are ';' separated lists of user ids.
    /// </summary>
    public class ChatMessage : IBusinessStringEntity, IChatEntity, INotifyPropertyChanged
    {
        string id;
        string senderId;
        ChatUser sender;
        string message;
        string recipients;
        string groupOfUsers;
        /// <summary>
        /// Start empty, so a new message has no readers and is hidden from no one.
        /// </summary>
        string hasReadUsers = string.Empty;
        string isHiddenUsers = string.Empty;
        string linkData;
        int linkTargetActivity;
        bool unSent;
        string notificationID;
        DateTime createdDate;
        int priority;
        long timeStamp;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Leaves every field at its default; the values arrive later through the property setters.
        /// </summary>
        public ChatMessage()
        {
        }

        public ChatMessage(string senderId, Priority priority)
        {
            // A single clock reading feeds both fields, so CreatedDate (local time) and TimeStamp
            // (Unix seconds) name the same instant.
            var now = DateTimeOffset.UtcNow;
            // A fresh GUID string per message serves as the table's primary key.
            id = Guid.NewGuid().ToString();
            this.senderId = senderId;
            this.priority = (int)priority;
            createdDate = now.LocalDateTime;
            timeStamp = now.ToUnixTimeSeconds();
        }

        [PrimaryKey]
        public string ID { get { return id; } set { id = value; OnPropertyChanged("ID"); } }
        public string SenderId { get { return senderId; } set { senderId = value; OnPropertyChanged("SenderId"); } }

        // Looked up for display each time a message is drawn; not part of the message, so setting it
        // raises no change (the repository saves and sends a message on every change).
        [Ignore]
        public ChatUser Sender { get { return sender; } set { sender = value; } }
        public string Message { get { return message; } set { message = value; OnPropertyChanged("Message"); } }
        public string Recipients { get { return recipients; } set { recipients = value; OnPropertyChanged("Recipients"); } }
        /// <summary>
        /// Also notifies GroupList, because GroupList is derived from this value.
        /// </summary>
        public string GroupOfUsers { get { return groupOfUsers; } set { groupOfUsers = value; OnPropertyChanged("GroupOfUsers"); OnPropertyChanged("GroupList"); } }

        /// <summary>
        /// Computed on every read, so edits to the returned list are never written back.
        /// </summary>
        [Ignore]
        public List<string> GroupList { get { return SplitList(groupOfUsers); } }
        public string HasReadUsers { get { return hasReadUsers; } set { hasReadUsers = value; OnPropertyChanged("HasReadUsers"); } }
        public string IsHiddenUsers { get { return isHiddenUsers; } set { isHiddenUsers = value; OnPropertyChanged("IsHiddenUsers"); } }
        public string LinkData { get { return linkData; } set { linkData = value; OnPropertyChanged("LinkData"); } }
        public int LinkTargetActivity { get { return linkTargetActivity; } set { linkTargetActivity = value; OnPropertyChanged("LinkTargetActivity"); } }
        public bool UnSent { get { return unSent; } set { unSent = value; OnPropertyChanged("UnSent"); } }
        public string NotificationID { get { return notificationID; } set { notificationID = value; OnPropertyChanged("NotificationID"); } }
        public DateTime CreatedDate { get { return createdDate; } set { createdDate = value; OnPropertyChanged("CreatedDate"); } }
        public int Priority { get { return priority; } set { priority = value; OnPropertyChanged("Priority"); } }
        public long TimeStamp { get { return timeStamp; } set { timeStamp = value; OnPropertyChanged("TimeStamp"); } }

        public bool IsHidden(string userId)
        {
            // An exact, case-sensitive match on whole entries, unlike SortList, which ignores
            // case.
            return SplitList(isHiddenUsers).Contains(userId);
        }

        /// <summary>
        /// The recipients plus the sender, without repeats, sorted and joined by ';'.
        /// "B;A" from "C" gives "A;B;C".
        /// </summary>
        public static string SortList(string recipients, string sender)
        {
            // SplitList returns a new list, so adding the sender leaves the caller's string
            // untouched.
            var ids = SplitList(recipients);
            if (!string.IsNullOrEmpty(sender))
            {
                ids.Add(sender);
            }
            // Distinct keeps the first spelling it meets: "b;A" with sender "B" gives "A;b".
            return string.Join(";", ids.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(i => i, StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The reader list with userId added; unchanged when it is already there.
        /// </summary>
        public static string HasRead(string current, string userId)
        {
            return AddToList(current, userId);
        }

        /// <summary>
        /// Follows the same rule as HasRead, applied to the hidden list.
        /// </summary>
        public static string HasSetHidden(string hidden, string userId)
        {
            return AddToList(hidden, userId);
        }

        static string AddToList(string list, string userId)
        {
            var ids = SplitList(list);
            // With an empty userId or an id already present, the input string is returned as is,
            // including null or stray separators.
            if (string.IsNullOrEmpty(userId) || ids.Contains(userId))
            {
                return list;
            }
            ids.Add(userId);
            // Rejoining drops empty entries, so "A;;B" plus "C" gives "A;B;C".
            return string.Join(";", ids);
        }

        static List<string> SplitList(string list)
        {
            // Null yields an empty list. Entries made only of whitespace are kept: "A; ;B" gives
            // three ids.
            return (list ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }
    }
}
