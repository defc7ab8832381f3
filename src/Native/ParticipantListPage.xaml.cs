/*
 * A modal picker of connected chat users. The list is bound to the hub's connected users; tapping
 * a row stores that user and closes the modal, while Cancel closes it without storing anything.
 * The caller reads SelectedUser after the modal closes. The choice remains until ResetSelectedUser
 * clears it, so a reused page would otherwise report the previous pick after a Cancel.
 */
using System;
using Evtetro.WMS.Sync.Model;
using Evtetro.WMS.Sync.Services;
using Xamarin.Forms;
using XLabs.Ioc;

namespace Evtetro.WMS.Native
{
	public class ParticipantListPage : ContentPage
	{
		readonly ListView _data;
		ISignalRService _signalR;
		ChatUser _selected = null;

		public ParticipantListPage()
		{
			_signalR = Resolver.Resolve<ISignalRService>();
			
			var cellDataTemplate = new DataTemplate(typeof(ChatUserItemTemplate));
			cellDataTemplate.SetBinding(ChatUserItemTemplate.NameProperty, "Name");
			cellDataTemplate.SetBinding(ChatUserItemTemplate.UserIdProperty, "UserId");
			cellDataTemplate.SetBinding(ChatUserItemTemplate.ConnectionIdProperty, "ConnectionId");
			cellDataTemplate.SetBinding(ChatUserItemTemplate.DeviceProperty, "DeviceId");
			cellDataTemplate.SetBinding(ChatUserItemTemplate.LoggedInProperty, "LoggedIn");
			cellDataTemplate.SetBinding(ChatUserItemTemplate.ActiveTargetProperty, "ActiveTarget");
			cellDataTemplate.SetBinding(ChatUserItemTemplate.ActivityProperty, "ActivityName");

			_data = new ListView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				ItemTemplate = cellDataTemplate,
				HasUnevenRows = true
			}; // listview

			Content = new StackLayout
			{
				Children = {
					new StackLayout {
						Padding = new Thickness(10),
						BackgroundColor = Xamarin.Forms.Color.Maroon,
						Orientation = StackOrientation.Horizontal,
						Children =
						{
							new Label
							{
								Text = "Select User",
								MinimumHeightRequest = 44,
								BackgroundColor = Xamarin.Forms.Color.Transparent,
								HorizontalOptions = LayoutOptions.CenterAndExpand,
								VerticalOptions = LayoutOptions.CenterAndExpand,
								HorizontalTextAlignment = TextAlignment.Center,
								TextColor = Xamarin.Forms.Color.White
							},
							new Button
							{
								Text = "Cancel",
								HorizontalOptions = LayoutOptions.End,
								TextColor = Xamarin.Forms.Color.White,
								Command = new Command(async () => await this.Navigation.PopModalAsync(true))
							}
						}
					},
					_data
				}
			};

			_data.ItemsSource = _signalR.ConnectItConnectionHub.Users.ConnectedUsers;

			_data.ItemSelected += (sender, e) =>
			{
				// The user is stored before PopModalAsync starts, so SelectedUser is already set
				// by the time the page is dismissed.
				_selected = (ChatUser)e.SelectedItem;
				this.Navigation.PopModalAsync(true);
			};
		}

		public ChatUser SelectedUser
		{
			get
			{
				return _selected;
			}
		}

		/// <summary>
		/// Cancel does not touch _selected, so a caller that shows this page again should call this
		/// first.
		/// </summary>
		public void ResetSelectedUser()
        {
			_selected = null;
        }
	}
}
