namespace Acr.Notifications
{
    /// <summary>
    /// Local notification service. The ID returned by Send is the value Cancel expects. Cancel
    /// reports false when nothing was cancelled.
    /// </summary>
    public interface INotifications
    {
        /// <summary>
        /// Clears every notification sent through this service.
        /// </summary>
        void CancelAll();

        /// <summary>
        /// Cancels a notification
        /// </summary>
        /// <param name="messageId">The message identifier to cancel</param>
        /// <returns>True if the notification was canceled, else false</returns>
        bool Cancel(string messageId);

        /// <summary>
        /// Shortcut to send a simple notification
        /// </summary>
        /// <param name="title">Notification title</param>
        /// <param name="message">Notification message</param>
        /// <param name="sound">Sound to play</param>
        /// <param name="when">When to trigger the notification</param>
        /// <returns>The notification ID</returns>
        string Send(string title, string message, string sound = null, System.TimeSpan? when = null);

        /// <summary>
        /// Sends an advanced notification to the device
        /// </summary>
        /// <param name="notification">The notification to send</param>
        /// <returns>The notification ID</returns>
        string Send(Notification notification);

        /// <summary>
        /// The badge number for the app - 0 to clear it
        /// </summary>
        int Badge { get; set; }

        /// <summary>
        /// Applies a vibration
        /// </summary>
        /// <param name="ms">Milliseconds to vibrate</param>
        void Vibrate(int ms = 300);
    }
}
