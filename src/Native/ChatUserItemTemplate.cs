/*
 * Draws a chat participant in three stacked labels: name, id with device, and activity. Every
 * bindable property except ConnectionId has Update as its change callback. Update rebuilds all
 * three labels from the current values of all properties, so the order in which bindings set them
 * does not matter. ConnectionId is stored only and never drawn.
 */
namespace Evtetro.WMS.Native
{
	using System;
	using Xamarin.Forms;

	/// <summary>
	/// Row of the participant list: the user's name (green while logged in), user id and device,
	/// and what the user is working on.
	/// </summary>
	public class ChatUserItemTemplate : ViewCell
	{
		/// <summary>
		/// The trailing Update is the change callback, which runs after the new value is stored, so
		/// Update reads the new value through the property getters.
		/// </summary>
		public static readonly BindableProperty NameProperty = BindableProperty.Create("Name", typeof(string), typeof(ChatUserItemTemplate), string.Empty, BindingMode.OneWay, null, Update);
		public static readonly BindableProperty UserIdProperty = BindableProperty.Create("UserId", typeof(string), typeof(ChatUserItemTemplate), string.Empty, BindingMode.OneWay, null, Update);
		/// <summary>
		/// No callback here, so changing ConnectionId redraws nothing.
		/// </summary>
		public static readonly BindableProperty ConnectionIdProperty = BindableProperty.Create("ConnectionId", typeof(string), typeof(ChatUserItemTemplate), string.Empty);
		public static readonly BindableProperty DeviceProperty = BindableProperty.Create("Device", typeof(string), typeof(ChatUserItemTemplate), string.Empty, BindingMode.OneWay, null, Update);
		/// <summary>
		/// Defaults to false, so a user shows in black until LoggedIn is bound to true.
		/// </summary>
		public static readonly BindableProperty LoggedInProperty = BindableProperty.Create("LoggedIn", typeof(bool), typeof(ChatUserItemTemplate), false, BindingMode.OneWay, null, Update);
		public static readonly BindableProperty ActiveTargetProperty = BindableProperty.Create("ActiveTarget", typeof(string), typeof(ChatUserItemTemplate), string.Empty, BindingMode.OneWay, null, Update);
		public static readonly BindableProperty ActivityProperty = BindableProperty.Create("Activity", typeof(string), typeof(ChatUserItemTemplate), string.Empty, BindingMode.OneWay, null, Update);

		readonly Label _name = new Label { FontAttributes = FontAttributes.Bold };
		readonly Label _details = new Label { FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Gray };
		readonly Label _activity = new Label { FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(Label)) };

		public ChatUserItemTemplate()
		{
			View = new StackLayout
			{
				Padding = new Thickness(10, 5),
				Spacing = 2,
				Children = { _name, _details, _activity }
			};
		}

		public string Name
		{
			get { return (string)GetValue(NameProperty); }
			set { SetValue(NameProperty, value); }
		}

		public string UserId
		{
			get { return (string)GetValue(UserIdProperty); }
			set { SetValue(UserIdProperty, value); }
		}

		public string ConnectionId
		{
			get { return (string)GetValue(ConnectionIdProperty); }
			set { SetValue(ConnectionIdProperty, value); }
		}

		public string Device
		{
			get { return (string)GetValue(DeviceProperty); }
			set { SetValue(DeviceProperty, value); }
		}

		public bool LoggedIn
		{
			get { return (bool)GetValue(LoggedInProperty); }
			set { SetValue(LoggedInProperty, value); }
		}

		public string ActiveTarget
		{
			get { return (string)GetValue(ActiveTargetProperty); }
			set { SetValue(ActiveTargetProperty, value); }
		}

		public string Activity
		{
			get { return (string)GetValue(ActivityProperty); }
			set { SetValue(ActivityProperty, value); }
		}

		/// <summary>
		/// Rebuilds every label rather than just the changed one, so oldValue and newValue go
		/// unused.
		/// </summary>
		static void Update(BindableObject bindable, object oldValue, object newValue)
		{
			var cell = (ChatUserItemTemplate)bindable;
			// A user without a name is shown by user id, as the recipient chips do.
			cell._name.Text = string.IsNullOrEmpty(cell.Name) ? cell.UserId : cell.Name;
			cell._name.TextColor = cell.LoggedIn ? Color.Green : Color.Black;
			// UserId "U1" with Device "D7" gives "U1 - D7"; with no device only "U1" shows.
			cell._details.Text = string.IsNullOrEmpty(cell.Device) ? cell.UserId : cell.UserId + " - " + cell.Device;
			// A null part joins as empty, and Trim drops the lone space. Activity "Picking" with
			// no target gives "Picking"; both empty give "".
			cell._activity.Text = (cell.Activity + " " + cell.ActiveTarget).Trim();
		}
	}
}
