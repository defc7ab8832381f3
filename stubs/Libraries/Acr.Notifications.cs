// Stand-in for Acr.Notifications' Notification (the app itself holds its INotifications interface).
using System;

namespace Acr.Notifications
{
    public class Notification
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string Sound { get; set; }
        public bool Vibrate { get; set; }
        public TimeSpan? When { get; set; }

        public Notification SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public Notification SetMessage(string message)
        {
            Message = message;
            return this;
        }

        public Notification SetVibrate(bool vibrate)
        {
            Vibrate = vibrate;
            return this;
        }

        public Notification SetSchedule(TimeSpan when)
        {
            When = when;
            return this;
        }

        public Notification SetMessageID(string id)
        {
            Id = id;
            return this;
        }
    }
}
