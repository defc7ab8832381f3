/*
 * Chooses the row layout for each chat message. A message whose sender id matches the current
 * user's code gets the right-side item; every other message, and any item that is not a
 * ChatMessage, gets the left-side item. Before choosing, it also attaches the sender's user record
 * from the hub's user list to the message.
 */
using Evtetro.WMS.Sync.Model;
using Evtetro.WMS.Sync.Services;
using Xamarin.Forms;
using XLabs.Ioc;

namespace Evtetro.WMS.Native
{
	public class ChatMessageTemplateSelector : DataTemplateSelector
	{
		private readonly DataTemplate senderMeTemplate;
		private readonly DataTemplate senderTheyTemplate;

		private readonly ICurrentService _currentService;
		private readonly ISignalRService _signalRService;

		public ChatMessageTemplateSelector()
		{
			_currentService = Resolver.Resolve<ICurrentService>();
			_signalRService = Resolver.Resolve<ISignalRService>();

			senderTheyTemplate = new DataTemplate(typeof(ChatLeftMessageItem));
			senderMeTemplate = new DataTemplate(typeof(ChatRightMessageItem));
		}

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			var chatMessage = item as ChatMessage;

			if (chatMessage != null)
			{
				bool isMe = (chatMessage.SenderId == _currentService.CurrentUser.UserCode);
				var user = _signalRService.ConnectItConnectionHub.Users.FindByUserId(chatMessage.SenderId);
				// A sender the hub does not know gets an empty ChatUser. This means a ChatMessage
				// never leaves here with a null Sender for its bindings.
				if (user != null)
				{
					chatMessage.Sender = user;
				}
				else
				{
					chatMessage.Sender = new ChatUser();
				}

				return (isMe ? senderMeTemplate : senderTheyTemplate);
			}

			return senderTheyTemplate;
		}
	}
}
