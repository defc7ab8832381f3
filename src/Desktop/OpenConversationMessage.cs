namespace Evtetro.WMS.Desktop
{
    /// <summary>Asks the home screen to open the conversation that holds a message.</summary>
    public class OpenConversationMessage
    {
        public OpenConversationMessage(string messageId)
        {
            MessageId = messageId;
        }

        public string MessageId { get; }
    }
}
