/*
 * Lists the hub's conversations and opens a conversation page. Tapping a row opens that
 * conversation, and the New toolbar item opens a blank one. A tapped row goes through
 * OpenConversation, which records the conversation's user group on the shared SignalR service
 * before pushing the page.
 */
using System;
using System.Threading.Tasks;
using Evtetro.WMS.Desktop;
using Evtetro.WMS.Sync.Model;
using Evtetro.WMS.Sync.Services;
using Xamarin.Forms;
using XLabs.Ioc;

namespace Evtetro.WMS.Native
{
	public class ConversationsListPage : ContentPage
	{
		private readonly ListView _data;
		private ToolbarItem btnNew;
		private ISignalRService _signalR;
		
		public ConversationsListPage()
		{
			_signalR = Resolver.Resolve<ISignalRService>();

			_data = new ListView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				SeparatorVisibility = SeparatorVisibility.None
			};

			var cellDataTemplate = new DataTemplate(typeof(ConversationsItemTemplate));
			cellDataTemplate.SetBinding(ConversationsItemTemplate.NamesProperty, "Names");
			cellDataTemplate.SetBinding(ConversationsItemTemplate.CreatedDateProperty, "CreatedDate");
			cellDataTemplate.SetBinding(ConversationsItemTemplate.MessageProperty, "Message");
			cellDataTemplate.SetBinding(ConversationsItemTemplate.MessageCountProperty, "MessageCount");
			cellDataTemplate.SetBinding(ConversationsItemTemplate.GroupOfUsersProperty, "GroupOfUsers");
			cellDataTemplate.SetBinding(ConversationsItemTemplate.LoggedInProperty, " Sender.LoggedIn");
			_data.ItemTemplate = cellDataTemplate;
			_data.HasUnevenRows = true;

			// Clearing SelectedItem after navigation lets the same row be tapped again. It raises
			// ItemSelected a second time with a null item, and OpenConversation returns early on
			// that.
			_data.ItemSelected += async (sender, e) =>
			{
				await OpenConversation(e.SelectedItem);
				((ListView)sender).SelectedItem = null;
			};

			var stack = new StackLayout { Children = { _data } };
			Content = stack;

			// ItemsSource is assigned once here. The page keeps no copy of the conversations.
			_data.ItemsSource = _signalR.ConnectItConnectionHub.Messages.Conversations;

			btnNew = new ToolbarItem("New", "new_message.png", async () =>
			{
				var conversationPage = new ConversationPage(true);
				await Navigation.PushAsync(conversationPage);
			}, ToolbarItemOrder.Primary);

			ToolbarItems.Add(btnNew);
		}

		public async Task OpenConversation(object item)
		{
			if (item == null)
				return;

			var selected = item as Conversation;
			ChatUser user = null;
			if (selected != null)
            {
				// The group id goes both onto the shared service and into the ChatUser given to
				// the page. An item that is not a Conversation leaves the service untouched and
				// opens the page with a null user.
				_signalR.MessagesUserId2 = selected.GroupOfUsers;
				user = new ChatUser { UserId = selected.GroupOfUsers, Name = selected.Names };
            }

			var conversationPage = new ConversationPage(user);
			await Navigation.PushAsync(conversationPage);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			DesktopClient.SpeakText("Messaging application");
		}
	}
}
