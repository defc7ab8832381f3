/*
 * A list cell for chat messages. Each bindable property is bound to a path on the ChatMessage
 * binding context, and its property-changed callback pushes the new value into a child control or
 * a field. Subclasses build the visual tree in BuildCell and must assign the protected controls
 * there, because the callbacks write to them without null checks. A Delete context action hides
 * the message through the SignalR hub, and it is offered only when the current user's profile
 * allows it.
 */
namespace Evtetro.WMS.Native
{
	using ImageCircle.Forms.Plugin.Abstractions;
	using Evtetro.WMS.Sync.Model;
	using Evtetro.WMS.Sync.Services;
	using System;
	using Xamarin.Forms;
	using XLabs.Ioc;
	using Humanizer;

	public class ChatMessageItemBase : ViewCell
	{
		public static readonly BindableProperty NamesProperty = BindableProperty.Create("Names", typeof(string), typeof(ChatMessageItemBase), string.Empty, BindingMode.OneWay, null, NamesPropertyChanged);
		/// <summary>
		/// Set to the binding context only when that context is a ChatMessage, otherwise null; the
		/// Delete action reads it.
		/// </summary>
		ChatMessage _datamessage;
		/// <summary>
		/// These controls are assigned by a subclass's BuildCell; the callbacks below dereference
		/// them directly.
		/// </summary>
		protected internal CircleImage _avatar;
		protected internal Label _names;
		protected internal Label _message;
		protected internal Label _when;
		/// <summary>
		/// These hold copies of bound values. _loggedIn drives SetStatus, and _priority drives the
		/// bubble outline.
		/// </summary>
		protected internal string _senderId;
		protected internal ChatUser _sender;
		protected internal bool _loggedIn;
		protected internal int _priority;
		protected internal Frame _bubble;
		protected internal Image _image;
		/// <summary>
		/// Chosen once per platform in the constructor and exposed read-only through FontFamily.
		/// </summary>
		protected internal string _fontFamily;
		protected internal string _group;



		public static readonly BindableProperty MessageProperty = BindableProperty.Create("Message", typeof(string), typeof(ChatMessageItemBase), string.Empty, BindingMode.OneWay, null, MessagePropertyChanged);
		public static readonly BindableProperty CreatedDateProperty = BindableProperty.Create("CreatedDate", typeof(DateTime), typeof(ChatMessageItemBase), default(DateTime), BindingMode.OneWay, null, CreatedDatePropertyChanged);
		/// <summary>
		/// The constructor binds no path to Avatar, so it changes only when code sets it.
		/// </summary>
		public static readonly BindableProperty AvatarProperty = BindableProperty.Create("Avatar", typeof(ImageSource), typeof(ChatMessageItemBase), null, BindingMode.OneWay, null, AvatarPropertyChanged);
		public static readonly BindableProperty GroupOfUsersProperty = BindableProperty.Create("GroupOfUsers", typeof(string), typeof(ChatMessageItemBase), string.Empty, BindingMode.OneWay, null, GroupOfUsersPropertyChanged);
		public static readonly BindableProperty LoggedInProperty = BindableProperty.Create("LoggedIn", typeof(bool), typeof(ChatMessageItemBase), false, BindingMode.OneWay, null, LoggedInPropertyChanged);
		public static readonly BindableProperty SenderIdProperty = BindableProperty.Create("SenderId", typeof(string), typeof(ChatMessageItemBase), string.Empty, BindingMode.OneWay, null, SenderIdPropertyChanged);
		public static readonly BindableProperty PriorityProperty = BindableProperty.Create("Priority", typeof(int), typeof(ChatMessageItemBase), 0, BindingMode.OneWay, null, PriorityPropertyChanged);
		public static readonly BindableProperty LinkDataProperty = BindableProperty.Create("LinkData", typeof(string), typeof(ChatMessageItemBase), string.Empty, BindingMode.OneWay, null, LinkDataPropertyChanged);
		/// <summary>
		/// Also unbound; LinkDataPropertyChanged sets it from the link data.
		/// </summary>
		public static readonly BindableProperty AttachmentProperty = BindableProperty.Create("Attachment", typeof(ImageSource), typeof(ChatMessageItemBase), null, BindingMode.OneWay, null, AttachmentPropertyChanged);




		public ChatMessageItemBase()
		{
			// The view is built first so the controls exist before any binding can push values
			// into them.
			View = CreateCell();

			this.SetBinding(NamesProperty, "Sender.Name");
			this.SetBinding(CreatedDateProperty, "CreatedDate");
			this.SetBinding(MessageProperty, "Message");
			this.SetBinding(GroupOfUsersProperty, "GroupOfUsers");
			this.SetBinding(SenderIdProperty, "SenderId");
			// LoggedIn changes recolour the name and the avatar border via SetStatus.
			this.SetBinding(LoggedInProperty, "Sender.LoggedIn");
			this.SetBinding(PriorityProperty, "Priority");
			this.SetBinding(LinkDataProperty, "LinkData");

			var deleteAction = new MenuItem { Text = "Delete", IsDestructive = true };
			// The command parameter gets the whole context, but the Clicked handler uses
			// _datamessage instead.
			deleteAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
			deleteAction.Clicked +=
					(sender, e) =>
					{
						var menuItem = (MenuItem)sender;
						// Does nothing when the context is not a ChatMessage.
						if (_datamessage != null)
						{
							var _signalrService = Resolver.Resolve<ISignalRService>();
							// Hides the message by its ID for the current chat user; the cell
							// itself does not leave the list here.
							_signalrService.ConnectItConnectionHub.Messages.HideMessage(_datamessage.ID, _signalrService.CurrentChatUser.UserId);
						}
					};

			// The profile flag is read once at construction, so existing cells keep or lack the
			// Delete action even if the flag changes later.
			if (Resolver.Resolve<ICurrentService>().CurrentUser.MFProfile.AllowEnterpriseMessagingHideMessages)
			{
				this.ContextActions.Add(deleteAction);
			}
			// For example, Android cells get "Droid Sans Mono".
			_fontFamily = Device.OnPlatform<string>(iOS: "HelveticaNeue", Android: "Droid Sans Mono", WinPhone: "Arial");
		}

		protected override void OnBindingContextChanged()
		{
			_datamessage = this.BindingContext as ChatMessage;
			base.OnBindingContextChanged();
		}

		public string Names
		{
			get { return (string)GetValue(NamesProperty); }
			set { SetValue(NamesProperty, value); }
		}

		public string Message
		{
			get { return (string)GetValue(MessageProperty); }
			set { SetValue(MessageProperty, value); }
		}

		public DateTime CreatedDate
		{
			get { return (DateTime)GetValue(CreatedDateProperty); }
			set { SetValue(CreatedDateProperty, value); }
		}

		public ImageSource Avatar
		{
			get { return (ImageSource)GetValue(AvatarProperty); }
			set { SetValue(AvatarProperty, value); }
		}

		public string GroupOfUsers
		{
			get { return (string)GetValue(GroupOfUsersProperty); }
			set { SetValue(GroupOfUsersProperty, value); }
		}

		public string SenderId
		{
			get { return (string)GetValue(SenderIdProperty); }
			set { SetValue(SenderIdProperty, value); }
		}


		public int Priority
		{
			get { return (int)GetValue(PriorityProperty); }
			set { SetValue(PriorityProperty, value); }
		}

		public ImageSource Attachment
		{
			get { return (ImageSource)GetValue(AttachmentProperty); }
			set { SetValue(AttachmentProperty, value); }
		}


		public static void NamesPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as ChatMessageItemBase)._names.Text = (string)newValue;
		}

		public string LinkData
		{
			get { return (string)GetValue(LinkDataProperty); }
			set { SetValue(LinkDataProperty, value); }
		}

		public string FontFamily
		{
			get { return _fontFamily; }
		}

		public static void SenderIdPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as ChatMessageItemBase)._senderId = (string)newValue;
		}


		public static void MessagePropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as ChatMessageItemBase)._message.Text = (string)newValue;
		}
		public static void CreatedDatePropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as ChatMessageItemBase)._when.Text = ((DateTime)newValue).Humanize();
		}

		public static void AvatarPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(((bindable as ChatMessageItemBase)._avatar) as Image).Source = (ImageSource)newValue;
		}
		public static void GroupOfUsersPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as ChatMessageItemBase)._group = (string)newValue;
		}
		public static void LoggedInPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as ChatMessageItemBase)._loggedIn = (bool)newValue;
			SetStatus(bindable as ChatMessageItemBase);
		}
		public static void PriorityPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var cell = (bindable as ChatMessageItemBase);
			cell._priority = (int)newValue;

			// Priority 0 gives a transparent outline; any other value, including a negative one,
			// gives a red outline.
			cell._bubble.OutlineColor = cell._priority == 0 ? Color.Transparent : Color.Red;

		}

		public static void LinkDataPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var cell = (bindable as ChatMessageItemBase);
			// A null or empty link clears the shown image but leaves the Attachment value
			// unchanged.
			if (string.IsNullOrEmpty((string)newValue))
			{
				cell._image.Source = null;
				return;
			}
			Resolver.Resolve<ICurrentService>();
			// For company code C1 and link "a.jpg" this yields WebAddress +
			// "api/Enterprise/C1/GetMediaFile/a-s.jpg". WebAddress must end in a slash, because
			// the format adds none. Replace acts on the whole string, so every ".jpg" gets "-s"
			// added.
			var fileuri = new Uri(string.Format("{0}api/Enterprise/{1}/GetMediaFile/{2}", Resolver.Resolve<ICurrentService>().WebAddress, Resolver.Resolve<ICurrentService>().CurrentCompanyCode, (string)newValue).Replace(".jpg", "-s.jpg"));
			// Setting Attachment triggers AttachmentPropertyChanged, which shows the image; the
			// image is cached for one day.
			cell.Attachment = new UriImageSource
							  {
								  Uri = fileuri,
								  CacheValidity = new TimeSpan(1, 0, 0, 0),
								  CachingEnabled = true
							  };

		}
		public static void AttachmentPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as ChatMessageItemBase)._image.Source = (ImageSource)newValue;
		}
		static void SetStatus(ChatMessageItemBase cell)
		{
			// Green marks a logged-in sender; otherwise the name is black and the avatar border
			// gray.
			cell._names.TextColor = cell._loggedIn ? Color.Green : Color.Black;
			cell._avatar.BorderColor = cell._loggedIn ? Color.Green : Color.Gray;
		}

		protected View CreateCell()
		{
			// Runs from the base constructor, so an override executes before the subclass
			// constructor body has run.
			return BuildCell();
		}

		public virtual View BuildCell()
		{
			// The default is an empty Grid that assigns none of the controls the callbacks need.
			return new Grid();
		}


	}

}
