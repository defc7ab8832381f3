using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using XLabs.Ioc;
using System.ComponentModel;
using Evtetro.WMS.Sync.Services;
using Evtetro.WMS.Sync.Messages;
using Evtetro.WMS.Sync.Model;
using Evtetro.WMS.Sync.Helpers;
using Xamarin.Forms.Xaml;
using Acr.Notifications;
using Acr.UserDialogs;
using Newtonsoft.Json;
using MyToolkit.Collections;


namespace Evtetro.WMS.Sync
{
	public class ChatMessagesRepository : INotifyPropertyChanged
	{
		ObservableCollectionView<Conversation> _conversations;
		IDataService _dataService;
		ISignalRService _signalR;
		INotifications _notifications;
		int _newMessageCount;
		public event PropertyChangedEventHandler PropertyChanged;
		void OnPropertyChanged(string name)
		{
			var propertyChanged = this.PropertyChanged;
			if (propertyChanged != null) {
					propertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}
		ObservableCollection<ChatMessage> _messagesBase = new ObservableCollection<ChatMessage>();
		ObservableCollection<Conversation> _baseConversations = new ObservableCollection<Conversation>();
		List<ConversationClass> _currentConversations = new List<ConversationClass> ();



		public ChatMessagesRepository()
		{


			_dataService = Resolver.Resolve<IDataService>();
			_signalR = Resolver.Resolve<ISignalRService>();
			_userId1 = _signalR.CurrentChatUser.UserId;
			_notifications = Resolver.Resolve<INotifications>();
			_conversations = new ObservableCollectionView<Conversation>(_baseConversations);
			_messagesBase.CollectionChanged += items_CollectionChanged;
			_conversations.Ascending = false;
			UpdateConversations();
		}
		void items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{

			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
				return;

			if (e.OldItems != null)
			{
				foreach (ChatMessage item in e.OldItems)
					item.PropertyChanged -= item_PropertyChanged;
			}
			if (e.NewItems != null)
				foreach (ChatMessage item in e.NewItems) {
					item.PropertyChanged += item_PropertyChanged;
				}
		}
		void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var message = sender as ChatMessage;
			if (message != null)
			{
				_dataService.SaveItemString(message);
				_signalR.SendMessageMany(message);
			}
		}
		string _userId1 {
			get;
			set;
		}
		string _userId2 {
			get;
			set;
		}
		public ObservableCollection<ChatMessage> Messages 
		{
			get {
				return _messagesBase;
			}
		}
		public ObservableCollectionView<Conversation> Conversations 
		{
			get {
				return _conversations;
			}
		}
		public string CurrentUserId
		{
			get {
				return _userId1;
			}
			set {
				{
					_userId1 = value;
					if (string.IsNullOrEmpty(_userId1))
					{
						_messagesBase.Clear();
						_baseConversations.Clear();
					}
					else
						LoadConversations();

				}
				OnPropertyChanged("CurrentUserId");
			}
		}
		public string CurrentUserId2
		{
			get {
				return _userId2;
			}
			set {
				_userId2 = value;
				OnPropertyChanged("CurrentUserId2");
			}
		}

		public int NewMessageCount
		{
			get {
				return _newMessageCount;
			}
			set {
				_newMessageCount = value;
				OnPropertyChanged("NewMessageCount");
				RaiseTotalUnreadCountChange();
			}
		}	

		public bool AllowGroupSend {
			get;
			set;
		}	
		public void RaiseTotalUnreadCountChange()
		{
			Device.BeginInvokeOnMainThread(()=>

				MessagingCenter.Send<UnreadCountMessage>(new UnreadCountMessage(NewMessageCount, _userId1), "UnreadCountMessage")
			);

		}
		internal void Clear()
		{
			_messagesBase.Clear();
		}
		internal void Add(ChatMessage message)
		{
			var found = _dataService.GetItemString<ChatMessage>(message.ID);
			if (found == null)
			{
				if (message.SenderId != CurrentUserId)
				{
					var senderName = message.SenderId;
					var sender = _signalR.ConnectItConnectionHub.Users.FindByUserId(message.SenderId);
					if (sender != null)
					{
						message.Sender = sender;
						senderName = sender.Name;
					}
					if (message.GroupList.Contains(CurrentUserId))
					{

						var notificationId = _notifications.Send(
							new Notification()
							.SetTitle ("Message from " + senderName)
							.SetMessage(message.Message)
							.SetVibrate(true)
							.SetSchedule(TimeSpan.FromSeconds(1))
							.SetMessageID(message.ID)
						);
						message.NotificationID = notificationId;
						_dataService.SaveItemString(message);
						Resolver.Resolve<IUserDialogs>().Toast(message.Message);

					}
				}
			}


			found = _messagesBase.FirstOrDefault(m => m.ID == message.ID);
			if (found == null)
			{
				_messagesBase.Add(message);
			}
			else
			{
				// Move message to end so it can be sorted
				_messagesBase.Remove(found);
				message.Message = CleanUpMessage(message.Message);
				_messagesBase.Add(message);
			}



			_dataService.SaveItemString(message);
			UpdateConversations();
		}
		public void UpdateMessages(List<ChatMessage> messages)
		{
			if (messages.Any())
			{
				messages.Select (m => {
					m.Message = CleanUpMessage(m.Message);
					return m;}).ToList();
				_dataService.SaveAllItemsString(messages);
				foreach (var item in _currentConversations) {
					item.TrackCollectionChanges = false;
				}
				foreach (var message in messages)
				{
					var found = _messagesBase.FirstOrDefault(m => m.ID == message.ID);
					if (found != null)
						_messagesBase.Remove(found);
					_messagesBase.Add(message);
				}
				foreach (var item in _currentConversations) {
					item.TrackCollectionChanges = true;
					item.ResetFilter ();
				}
				UpdateConversations();
			}
		}
		private string CleanUpMessage(string message)
		{
			if (message.IsNullOrEmpty())
				return string.Empty;
			message = message.Replace("\r\n\r\n", "\r\n");
			if (message.StartsWith("\r\n", StringComparison.OrdinalIgnoreCase))
				message = message.Remove(0,2);
			if (message.EndsWith("\r\n", StringComparison.OrdinalIgnoreCase))
				message = message.Remove(message.Length-2);
			return message;
		}
		public void HideMessage (string ID, string userId)
		{
			var found = _messagesBase.FirstOrDefault(m => m.ID == ID);
			if (found != null)
			{

				found.IsHiddenUsers = ChatMessage.HasSetHidden(found.IsHiddenUsers, userId);
				_dataService.SaveItemString(found);
				_messagesBase.Remove(found);
			}
		}


		private void LoadConversations()
		{
			
			var source = _dataService.QueryString<ChatMessage>("select * from ChatMessage where GroupOfUsers like ?", 
				string.Format("%{0}%", CurrentUserId));
			_messagesBase.Clear();
			foreach (var item in source) {
				_messagesBase.Add (item);
			}
			UpdateConversations ();

		}
		public void UpdateConversations()
		{
			if (CurrentUserId.IsNullOrEmpty())
				return;
			var likeName = string.Format("%{0}%", CurrentUserId);
			var groups = _dataService.QueryString<Conversation>("select Max(CreatedDate) AS CreatedDate, GroupOfUsers, GroupOfUsers as Names, Message, SenderId, HasReadUsers, TimeStamp, ID " +
				"from ChatMessage where GroupOfUsers like ? and IsHiddenUsers not like ? group by GroupOfUsers Order By CreatedDate desc", likeName, likeName);
			foreach (var item in _currentConversations) {
				item.TrackCollectionChanges = false;
			}
			foreach (var item in groups)
			{
				item.MessageCount = _dataService.ExecuteInt("select count(*) from ChatMessage where GroupOfUsers = ? and HasReadUsers not like ?", item.GroupOfUsers, likeName);
				item.Names = _signalR.CreateDisplayNamesFromUserIds(item.Names, true);
				item.Message = item.Message.Replace("\r\n", "");
				var found = _baseConversations.FirstOrDefault(c => c.GroupOfUsers == item.GroupOfUsers);
				if (found == null)
				{
					_baseConversations.Add(item);
				}
				else
				{
					found.Names = item.Names;
					found.CreatedDate = item.CreatedDate;
					found.ID = item.ID;
					found.Message = item.Message;
					found.TimeStamp = item.TimeStamp;
					found.HasReadUsers = item.HasReadUsers;
					found.MessageCount = item.MessageCount;
					found.Priority = item.Priority;
					var senderUser = _signalR.ConnectItConnectionHub.Users.FindByUserId (found.SenderId);
					if (senderUser != null) {
						found.Sender = senderUser;
					}
				}
			}
			NewMessageCount = _baseConversations.Sum(m => m.MessageCount);


			foreach (var item in _currentConversations) {
				item.TrackCollectionChanges = true;
				item.ResetFilter ();
			}
			Console.WriteLine("Number of conversations: {0}", _conversations.Count);
		}
		 
		public ConversationClass CreateConversationFactory (string userId2)
		{

			var conversation = _currentConversations.FirstOrDefault(c => c.UserId1 == _userId1 && c.UserId2 == userId2);
			if (conversation != null)
				return conversation;
			conversation = new ConversationClass (_messagesBase);
			conversation.TrackCollectionChanges = true;
			conversation.UserId1 = _userId1;
			if (!userId2.IsNullOrEmpty ())
				conversation.UserId2 = userId2;
			_currentConversations.Add(conversation);
			return conversation;
		}
		public void RemoveConversationClass (ConversationClass conversation)
		{
			try {
				_currentConversations.Remove (conversation);
			} catch {
			}
		}
	}
	public  class ConversationClass : ObservableCollectionView<ChatMessage>
	{
		private string _userId1;
		private string _userId2;
		readonly string ID;
		public ConversationClass (ObservableCollection<ChatMessage> collection) : base(collection) {
			ID = Guid.NewGuid ().ToString ();
			ResetFilter ();
		}



		public string UserId1 {
			get {
				return _userId1;
			}
			set {
				_userId1 = value;
				ResetFilter ();
			}
		} 
		public string UserId2 {
			get {
				return _userId2;
			}
			set {
				_userId2 = value;
				ResetFilter ();
			}
		} 
		public void ResetFilter()
		{
			if (_userId1.IsNullOrEmpty () || _userId2.IsNullOrEmpty ())
				Filter = null;
			else
				Filter = messages => messages.GroupOfUsers == ChatMessage.SortList(_userId2, _userId1)
					&& !messages.IsHidden (_userId1);
			Order = messages => messages.CreatedDate;
			Ascending = true;
		}
	}
}
