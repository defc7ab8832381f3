/*
 * Holds one chat participant as the hub reports it. Each setter stores its field and raises
 * PropertyChanged with that property's name, so bound views refresh. AddUserId and RemoveUserId
 * treat UserId and Name as parallel ';'-separated lists, where the name at each position belongs
 * to the id at the same position. Both methods write the rebuilt lists back through the setters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// A chat participant as the hub reports it. UserId may hold several ids joined by ';' when the
    /// user stands for a group conversation.
    /// </summary>
    public class ChatUser : INotifyPropertyChanged
    {
        string id;
        string userId;
        string deviceId;
        string connectionId;
        string name;
        bool loggedIn;
        bool onLine;
        string activeCompany;
        string activeTarget;
        string activeSubTarget;
        string activeWarehouse;
        int activity;
        string activityName;
        DateTime connectStateTime;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each setter passes its own name as a string literal, so renaming a property means
        /// changing that string too, or listeners will watch a name that is never raised.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Every setter raises PropertyChanged even when the new value equals the old one.
        /// </summary>
        public string ID { get { return id; } set { id = value; OnPropertyChanged("ID"); } }
        public string UserId { get { return userId; } set { userId = value; OnPropertyChanged("UserId"); } }
        public string DeviceId { get { return deviceId; } set { deviceId = value; OnPropertyChanged("DeviceId"); } }
        public string ConnectionId { get { return connectionId; } set { connectionId = value; OnPropertyChanged("ConnectionId"); } }
        public string Name { get { return name; } set { name = value; OnPropertyChanged("Name"); } }
        public bool LoggedIn { get { return loggedIn; } set { loggedIn = value; OnPropertyChanged("LoggedIn"); } }
        public bool OnLine { get { return onLine; } set { onLine = value; OnPropertyChanged("OnLine"); } }
        public string ActiveCompany { get { return activeCompany; } set { activeCompany = value; OnPropertyChanged("ActiveCompany"); } }
        public string ActiveTarget { get { return activeTarget; } set { activeTarget = value; OnPropertyChanged("ActiveTarget"); } }
        public string ActiveSubTarget { get { return activeSubTarget; } set { activeSubTarget = value; OnPropertyChanged("ActiveSubTarget"); } }
        public string ActiveWarehouse { get { return activeWarehouse; } set { activeWarehouse = value; OnPropertyChanged("ActiveWarehouse"); } }
        public int Activity { get { return activity; } set { activity = value; OnPropertyChanged("Activity"); } }
        public string ActivityName { get { return activityName; } set { activityName = value; OnPropertyChanged("ActivityName"); } }
        public DateTime ConnectStateTime { get { return connectStateTime; } set { connectStateTime = value; OnPropertyChanged("ConnectStateTime"); } }

        /// <summary>
        /// Adds a recipient to the ';' list in UserId (and its name to Name). Returns false when the
        /// id is already there.
        /// </summary>
        public bool AddUserId(string userId, string name)
        {
            var ids = SplitList(UserId);
            // Ids compare case-insensitively, so "Bob" and "bob" count as the same recipient and
            // the second add returns false without raising any event.
            if (ids.Any(i => string.Equals(i, userId, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }
            ids.Add(userId);
            var names = SplitList(Name);
            // A null name falls back to the id, so every added id also adds exactly one name.
            names.Add(name ?? userId);
            // A successful add raises a UserId change and then a Name change. Example: UserId
            // "a;b", Name "Ann;Ben", AddUserId("c", null) gives "a;b;c" and "Ann;Ben;c".
            UserId = string.Join(";", ids);
            Name = string.Join(";", names);
            return true;
        }

        public void RemoveUserId(string userId)
        {
            var ids = SplitList(UserId);
            var names = SplitList(Name);
            // The name to drop is found by the id's position, not by its text.
            int index = ids.FindIndex(i => string.Equals(i, userId, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                // An unknown id leaves both properties untouched and raises no event.
                return;
            }
            ids.RemoveAt(index);
            // Name may hold fewer entries than UserId, and then only the id is dropped. Example:
            // UserId "a;b;c", Name "Ann;Ben"; removing "c" finds index 2, which is past the names,
            // so Name stays "Ann;Ben".
            if (index < names.Count)
            {
                names.RemoveAt(index);
            }
            UserId = string.Join(";", ids);
            Name = string.Join(";", names);
        }

        /// <summary>
        /// Null gives an empty list and empty entries are skipped, so ";a;;b;" yields a and b.
        /// </summary>
        static List<string> SplitList(string list)
        {
            return (list ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }
    }
}
