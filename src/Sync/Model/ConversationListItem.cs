/*
 * A bindable row for a conversation list: each setter stores the new value, then raises
 * PropertyChanged with the property's own name so that bound views refresh. The event fires on
 * every assignment, even when the value is unchanged. The name strings passed to OnPropertyChanged
 * must match the property names exactly, or bindings will not update.
 */
using Evtetro.WMS.Sync.Messages;
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace Evtetro.WMS.Sync.Model
{
    public class ConversationListItem : INotifyPropertyChanged
    {
        string names;
        public string Names
        {
            get { return names; }
            set
            {
                names = value;
                OnPropertyChanged("Names");
            }
        }

        string lastMessage;
        public string LastMessage
        {
            get { return lastMessage; }

            set
            {
                lastMessage = value;
                OnPropertyChanged("LastMessage");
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
        /// Xamarin.Forms image source, so it can be bound straight to an image view.
        /// </summary>
        ImageSource avatar;
        public ImageSource Avatar
        {
            get { return avatar; }
            set
            {
                avatar = value;
                OnPropertyChanged("Avatar");
            }
        }

        int messageCount;
        public int MessageCount
        {
            get { return messageCount; }
            set
            {
                messageCount = value;
                OnPropertyChanged("MessageCount");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional invoke skips raising the event when no handler is attached.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }


    }
}
