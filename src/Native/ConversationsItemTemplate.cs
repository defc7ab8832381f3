/*
 * Shows a conversation as two horizontal rows: names beside a relative time, then the last message
 * beside an unread badge. Unlike the participant cell, each property has its own callback, and
 * that callback sets one label from newValue alone. GroupOfUsers has no callback and is only
 * stored. A callback runs only when a value changes, so a property left at its default never
 * touches its label. For example, a MessageCount that stays 0 leaves the badge hidden and empty.
 */
namespace Evtetro.WMS.Native
{
	using System;
	using Humanizer;
	using Xamarin.Forms;

	/// <summary>
	/// Row of the conversation list: the names (green while the sender is logged in), the last
	/// message, when it was sent and how many messages are new.
	/// </summary>
	public class ConversationsItemTemplate : ViewCell
	{
		public static readonly BindableProperty NamesProperty = BindableProperty.Create("Names", typeof(string), typeof(ConversationsItemTemplate), string.Empty, BindingMode.OneWay, null, NamesPropertyChanged);
		/// <summary>
		/// An unbound date stays at the default and never fires the callback, so _when stays blank.
		/// </summary>
		public static readonly BindableProperty CreatedDateProperty = BindableProperty.Create("CreatedDate", typeof(DateTime), typeof(ConversationsItemTemplate), default(DateTime), BindingMode.OneWay, null, CreatedDatePropertyChanged);
		public static readonly BindableProperty MessageProperty = BindableProperty.Create("Message", typeof(string), typeof(ConversationsItemTemplate), string.Empty, BindingMode.OneWay, null, MessagePropertyChanged);
		public static readonly BindableProperty MessageCountProperty = BindableProperty.Create("MessageCount", typeof(int), typeof(ConversationsItemTemplate), 0, BindingMode.OneWay, null, MessageCountPropertyChanged);
		public static readonly BindableProperty GroupOfUsersProperty = BindableProperty.Create("GroupOfUsers", typeof(string), typeof(ConversationsItemTemplate), string.Empty);
		public static readonly BindableProperty LoggedInProperty = BindableProperty.Create("LoggedIn", typeof(bool), typeof(ConversationsItemTemplate), false, BindingMode.OneWay, null, LoggedInPropertyChanged);

		/// <summary>
		/// StartAndExpand lets the names take the width that the time label, placed at End, does
		/// not need.
		/// </summary>
		readonly Label _names = new Label { FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.StartAndExpand };
		readonly Label _when = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Gray, HorizontalOptions = LayoutOptions.End };
		/// <summary>
		/// Tail truncation keeps a long message on one line, ending in an ellipsis, so the badge
		/// beside it stays in view.
		/// </summary>
		readonly Label _message = new Label { LineBreakMode = LineBreakMode.TailTruncation };
		/// <summary>
		/// Starts hidden; only MessageCountPropertyChanged shows it, and only for a count above
		/// zero.
		/// </summary>
		readonly Label _count = new Label { TextColor = Color.White, BackgroundColor = Color.Red, HorizontalOptions = LayoutOptions.End, IsVisible = false };

		public ConversationsItemTemplate()
		{
			View = new StackLayout
			{
				Padding = new Thickness(10, 5),
				Children =
				{
					new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _names, _when } },
					new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _message, _count } }
				}
			};
		}

		public string Names
		{
			get { return (string)GetValue(NamesProperty); }
			set { SetValue(NamesProperty, value); }
		}

		public DateTime CreatedDate
		{
			get { return (DateTime)GetValue(CreatedDateProperty); }
			set { SetValue(CreatedDateProperty, value); }
		}

		public string Message
		{
			get { return (string)GetValue(MessageProperty); }
			set { SetValue(MessageProperty, value); }
		}

		public int MessageCount
		{
			get { return (int)GetValue(MessageCountProperty); }
			set { SetValue(MessageCountProperty, value); }
		}

		public string GroupOfUsers
		{
			get { return (string)GetValue(GroupOfUsersProperty); }
			set { SetValue(GroupOfUsersProperty, value); }
		}

		public bool LoggedIn
		{
			get { return (bool)GetValue(LoggedInProperty); }
			set { SetValue(LoggedInProperty, value); }
		}

		static void NamesPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			((ConversationsItemTemplate)bindable)._names.Text = (string)newValue;
		}

		/// <summary>
		/// The relative text, such as "2 hours ago", is computed once when the date is set and does
		/// not refresh as time passes.
		/// </summary>
		static void CreatedDatePropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			((ConversationsItemTemplate)bindable)._when.Text = ((DateTime)newValue).Humanize();
		}

		static void MessagePropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			((ConversationsItemTemplate)bindable)._message.Text = (string)newValue;
		}

		static void MessageCountPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var cell = (ConversationsItemTemplate)bindable;
			// The badge shows only while there are new messages.
			cell._count.Text = " " + (int)newValue + " ";
			// Zero or a negative count hides the badge but leaves its old text in place.
			cell._count.IsVisible = (int)newValue > 0;
		}

		/// <summary>
		/// Only the names change colour: green when logged in, black otherwise.
		/// </summary>
		static void LoggedInPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			((ConversationsItemTemplate)bindable)._names.TextColor = (bool)newValue ? Color.Green : Color.Black;
		}
	}
}
