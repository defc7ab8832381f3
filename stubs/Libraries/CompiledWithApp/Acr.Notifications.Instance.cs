// Stand-in for Acr.Notifications' Notifications.Instance; built with the app because it implements the app's INotifications.
using System;
using System.Collections.Generic;
using Plugin.Vibrate;

namespace Acr.Notifications
{
    /// <summary>
    /// Keeps the notifications that are sent and not yet cancelled, and tells the device of each
    /// change through Sent and Cancelled.
    /// </summary>
    public class Notifications : INotifications
    {
        private readonly Dictionary<string, Notification> _sent = new Dictionary<string, Notification>();

        public static Notifications Instance { get; set; } = new Notifications();

        public event Action<Notification> Sent;
        public event Action<string> Cancelled;

        public int Badge { get; set; }

        public string Send(string title, string message, string sound = null, TimeSpan? when = null)
        {
            return Send(new Notification { Title = title, Message = message, Sound = sound, When = when });
        }

        public string Send(Notification notification)
        {
            if (string.IsNullOrEmpty(notification.Id))
                notification.Id = Guid.NewGuid().ToString();
            lock (_sent)
                _sent[notification.Id] = notification;
            // Sent is raised at once even when When is set, unlike the library, which delivers a
            // scheduled notification later.
            Sent?.Invoke(notification);
            if (notification.Vibrate)
                Vibrate();
            return notification.Id;
        }

        public bool Cancel(string messageId)
        {
            bool removed;
            lock (_sent)
                removed = _sent.Remove(messageId);
            if (removed)
                Cancelled?.Invoke(messageId);
            return removed;
        }

        public void CancelAll()
        {
            List<string> ids;
            lock (_sent)
            {
                ids = new List<string>(_sent.Keys);
                _sent.Clear();
            }
            foreach (var id in ids)
                Cancelled?.Invoke(id);
        }

        public void Vibrate(int ms = 300)
        {
            CrossVibrate.Current.Vibration(TimeSpan.FromMilliseconds(ms));
        }
    }
}
