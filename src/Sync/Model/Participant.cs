/*
 * A bindable chat participant whose online state comes only from its connection id.
 */
using Evtetro.WMS.Desktop;
using Evtetro.WMS.Sync.Messages;
using System.ComponentModel;
using Xamarin.Forms;

namespace Evtetro.WMS.Sync.Model
{
    public class Participant:INotifyPropertyChanged
    {
        string name;
        string userID;
        string connectionId;

        public event PropertyChangedEventHandler PropertyChanged;

        public string UserID
        {
            get => userID;
            set { userID = value; OnPropertyChanged("UserID");}
        }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Read-only and computed: true whenever IsNullOrEmpty reports the connection id as
        /// non-empty.
        /// </summary>
        public bool OnLine { get=>!(ConnectionId.IsNullOrEmpty()); }

        public string ConnectionId
        {
            get { return connectionId; }
            // Also raises OnLine because that property has no setter of its own, so this is the
            // only place its change is announced.
            set { connectionId = value; OnPropertyChanged("ConnectionId"); OnPropertyChanged("OnLine");}
        }
        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
