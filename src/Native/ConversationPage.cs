/*
 * Shows one chat conversation as a scrolling list of messages and lets the user type or scan text,
 * attach a camera or gallery photo, and send it through the SignalR service. In new-message mode
 * it also shows a recipients row, filled from a modal participant picker. Every constructor
 * resolves the services, sets They and then calls SetupPage, which builds the controls and asks
 * the message hub for a conversation collection keyed by the other user's id. OnAppearing binds
 * that collection to the list, hooks scroll-to-bottom on collection changes, subscribes to scanner
 * messages and applies any participant picked on the modal page. ImageRaw holds the picked photo's
 * bytes until SendTextMessage uploads them, sends the message and clears the attachment.
 */
using Acr.Notifications;
using Acr.UserDialogs;
using Evtetro.WMS.Desktop;
using Evtetro.WMS.Native.Messages;
using Evtetro.WMS.Sync;
using Evtetro.WMS.Sync.Helpers;
using Evtetro.WMS.Sync.Messages;
using Evtetro.WMS.Sync.Model;
using Evtetro.WMS.Sync.Services;
using Xamarin.Forms;
using XLabs.Ioc;
using XLabs.Platform.Device;
using XLabs.Platform.Services.Media;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;

namespace Evtetro.WMS.Native
{
    /// <summary>
    /// The message list is handed to the keyboard-aware base page through ListViewContent in
    /// SetupPage, while the full layout is set as Content.
    /// </summary>
    public class ConversationPage : KeyboardAwareContentPage
    {
        private ISignalRService _signalRService;

        private ICurrentService _currentService;

        /// <summary>
        /// Its ItemsSource is bound to _conversation in OnAppearing, not in SetupPage.
        /// </summary>
        private InfiniteListView _data;

        /// <summary>
        /// Kept after the modal is pushed so OnAppearing can read SelectedUser when this page shows
        /// again.
        /// </summary>
        private ParticipantListPage _participantPage;

        /// <summary>
        /// Text is sent by SendTextMessage, which then empties it, and scanned text is appended to
        /// it by ProcessScan.
        /// </summary>
        private Entry _entry;

        private Button _send;

        /// <summary>
        /// Disabled, so it only shows its placeholder; chosen recipients appear as frames inserted
        /// above it.
        /// </summary>
        private Entry _recipients;

        private Grid _gridMain;

        /// <summary>
        /// Non-null only while the page is in new-message mode and nothing has been sent yet, and
        /// SendTextMessage uses that as its signal to tear the recipients row down.
        /// </summary>
        private StackLayout _recipList;

        private INotifications _notifications;

        /// <summary>
        /// Collection from the message hub that also serves as the list's source; its UserId2 is
        /// updated whenever the recipient set changes.
        /// </summary>
        private ConversationClass _conversation;

        private Image _camera;

        private IMediaPicker _mediaPicker;

        /// <summary>
        /// Written by the ImageStream setter and read to build the preview image; both picture
        /// methods null it first so a stale preview is never reused.
        /// </summary>
        private ImageSource _imageSource;

        private Grid _entryGrid;

        /// <summary>
        /// Preview row placed in row 0 of _entryGrid; removed by its own remove icon or after a
        /// send.
        /// </summary>
        private StackLayout _stackImageSelection;

        private IUserDialogs _dialog;

        /// <summary>
        /// Exposes the send control to callers outside the page.
        /// </summary>
        public Button SendButton
        {
            get
            {
                return _send;
            }
        }

        public Entry MessageEntry
        {
            get
            {
                return _entry;
            }
        }

        /// <summary>
        /// Bytes of the attached picture; null means no attachment, which SendTextMessage checks
        /// both before uploading and when clearing.
        /// </summary>
        private byte[] ImageRaw { get; set; }

        /// <summary>
        /// Each read wraps ImageRaw in a new MemoryStream, so callers get independent streams
        /// positioned at 0.
        /// </summary>
        public Stream ImageStream
        {
            get
            {
                if (ImageRaw == null)
                {
                    return null;
                }
                return new MemoryStream(ImageRaw);
            }
            set
            {
                if (value != null)
                {
                    // Null is ignored and leaves any earlier image in place; the buffer is sized
                    // from Length and filled from the stream's current position, which is why
                    // TakePicture rewinds the source first.
                    ImageRaw = new byte[value.Length];
                    value.Read(ImageRaw, 0, ImageRaw.Length);

                    // The factory builds a fresh stream over ImageRaw each time the image is
                    // loaded, so the preview can be redrawn.
                    _imageSource = ImageSource.FromStream(() => { return new MemoryStream(ImageRaw); });
                }
            }
        }
        /// <summary>
        /// Fallback title, applied in SetupPage only when no display name was set.
        /// </summary>
        private string _title = "New Message";
        private readonly TaskScheduler _scheduler =
            TaskScheduler.FromCurrentSynchronizationContext();

        /// <summary>
        /// Set by ShowFullImagePageAsync and cleared by the next ScrollToBottom call, so exactly
        /// one OnAppearing skips the scroll.
        /// </summary>
        private bool skipScroll = false; // We have to skip the scroll when we open an image.  Issue when pop back scrolls to bottom of the view

        /// <summary>
        /// They may be null; _isNewMessage stays false, so SetupPage keys the conversation on
        /// They's id, or on null when They is null.
        /// </summary>
        public ConversationPage(ChatUser they = null)
        {
            _signalRService = Resolver.Resolve<ISignalRService>();
            _currentService = Resolver.Resolve<ICurrentService>();
            They = they;

            SetupPage();
        }

        public ConversationPage(string groupOfUsers)
        {
            _signalRService = Resolver.Resolve<ISignalRService>();
            _currentService = Resolver.Resolve<ICurrentService>();

            // This only happens when we create a view from the chat alert message.  We are returning the User ids of people the original message was sent to
            // Need to find the user in the chat list and bind it, so we can fill in the recipents section.
            // if we cannot find the user, it's the current user( we are sending too), so default to a new chatUser with the userID

            ChatUser foundU = _signalRService.ConnectItConnectionHub.Users.FindByUserId(groupOfUsers);
            // The fallback user carries only the id, so its title comes from
            // CreateDisplayNamesFromUserIds in SetupPage.
            if (foundU == null)
            {
                foundU = new ChatUser() { UserId = groupOfUsers };
             
            }

            They = foundU;
            SetupPage();
        }

        /// <summary>
        /// _isNewMessage is set before SetupPage because SetupPage reads it to choose the
        /// conversation key and whether to add the recipients row.
        /// </summary>
        public ConversationPage(bool setForNew, ChatUser they = null)
        {
            _signalRService = Resolver.Resolve<ISignalRService>();
            _currentService = Resolver.Resolve<ICurrentService>();
            _isNewMessage = setForNew;
            They = they;
            SetupPage();
        }

        /// <summary>
        /// Also cleared by the first send, after which the page behaves like an existing
        /// conversation.
        /// </summary>
        private bool _isNewMessage = false; // were we created as a new message view

        private void SetupPage()
        {
            // If the started this page as a new message window, we will show the recipents line

            _dialog = Resolver.Resolve<IUserDialogs>();

            // Me's UserId is used to mark messages read and as the sender id on send.
            Me = _signalRService.CurrentChatUser;
            string otherID = null;
            // In new-message mode otherID stays null even when They was passed, so the
            // conversation starts without a second user until UserId2 is set later.
            if (They != null && !_isNewMessage)
            {
                otherID = They.UserId;
            }

            // When this is skipped, Title stays null and falls back to _title below.
            if (!_isNewMessage && otherID.IsNullOrEmpty() == false)
            {
                this.Title = _signalRService.CreateDisplayNamesFromUserIds(otherID, true);
            }

            // The collection returned here is later removed from the hub in OnBackButtonPressed.
            _conversation = _signalRService.ConnectItConnectionHub.Messages.CreateConversationFactory(otherID);

            _notifications = Resolver.Resolve<INotifications>();

            _data = new InfiniteListView(ListViewCachingStrategy.RetainElement)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true
            };

            this.ListViewContent = _data;

            ChatMessageTemplateSelector cmt = new ChatMessageTemplateSelector();
            _data.ItemTemplate = cmt;

            // As each message row appears, it is marked read by the current user and its pending
            // local notification is dismissed.
            _data.ItemAppearing += (sender, e) =>
            {
                var myObject = e.Item as ChatMessage;

                if (myObject != null)
                {
                    string current = myObject.HasReadUsers;
                    string newValue = ChatMessage.HasRead(current, Me.UserId);
                    // HasRead returns the updated reader list; the property is written only when
                    // it changed, so messages that are already read are left untouched.
                    if (newValue != current)
                    {
                        myObject.HasReadUsers = newValue;
                    }

                    // Clearing NotificationID after cancelling stops a second cancel when the same
                    // row scrolls into view again.
                    if (myObject.NotificationID.IsNullOrEmpty() == false)
                    {
                        string s = myObject.NotificationID;

                         _notifications.Cancel(s);
                        myObject.NotificationID = null;
                    }
                }
            };

            _data.BackgroundColor = Color.White;
            _data.IsPullToRefreshEnabled = true;
            // Pull-to-refresh refetches messages; FinishedRefresh is passed as the callback to
            // stop the spinner and scroll.
            _data.RefreshCommand = new Command(() => { _signalRService.GetMyMessages(true, FinishedRefresh); });

            // Title is still null here unless the display-name branch above set it.
            this.Title = this.Title ?? _title;

            // Column 0 holds the camera, column 1 the text entry and column 2 the send button, all
            // in row 1; row 0 is left free for the image preview.
            _entryGrid = new Grid()
            {
                RowSpacing = 1,
                ColumnSpacing = 2,
                Padding = new Thickness(5),
                BackgroundColor = Color.FromHex("#EFEFF4"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                }
            };

            _entry = new Entry()
            {
                HeightRequest = 25,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // The keyboard's return key and the Send button both go through SendTextMessage.
            _entry.Completed += SendTextMessage;

            _send = new Button()
            {
                Text = "Send"
            };

            _send.Command = new Command(() => { this.SendTextMessage(this, EventArgs.Empty); });

            _camera = new Image()
            {
                Source = "camera.png",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            _camera.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async t => { await TakePicture(); })
            });

            // The two numbers are column then row.
            _entryGrid.Children.Add(_camera, 0, 1);
            _entryGrid.Children.Add(_entry, 1, 1);
            _entryGrid.Children.Add(_send, 2, 1);

            _recipients = new Entry()
            {
                Placeholder = "Tap contact card to add... ",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsEnabled = false
            };

            var contact = new Image
            {
                Source = "contact_card.png",
                HeightRequest = 35,
                WidthRequest = 35,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            contact.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async t => { await GetParticipant(); })
            });

            var horzLayoutOne = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5, 5, 10, 5),
                Children = { _recipients, contact }
            };

            _recipList = new StackLayout()
            {
                Padding = new Thickness(10, 3, 10, 3),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { horzLayoutOne }
            };

            _gridMain = new Grid
            {
                Padding = new Thickness(5),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                }
            };

            // The recipients row exists only in new-message mode; otherwise _recipList is nulled
            // so SendTextMessage skips the teardown.
            if (_isNewMessage == true)
            {
                _gridMain.Children.Add(_recipList, 0, 0);
            }
            else
            {
                _recipList = null;
            }

            _gridMain.Children.Add(_data, 0, 1);
            _gridMain.Children.Add(_entryGrid, 0, 2);

            // Both handlers are detached again in OnBackButtonPressed.
            _data.ItemTapped += ItemTapped_Handler;
            _data.ItemSelected += ItemSelected_Handler;

            this.Content = _gridMain;
        }

        public ChatUser Me { get; set; }

        public ChatUser They { get; set; }

        /// <summary>
        /// Stops the refresh spinner, then waits 500 ms and scrolls to the last item on the main
        /// thread without animation, ignoring any exception.
        /// </summary>
        private void FinishedRefresh()
        {
            _data.EndRefresh();
            Task.Delay(500).ContinueWith(
                t => Device.BeginInvokeOnMainThread(
                    () =>
                    {
                        try
                        {
                            if (_data.ItemsSource.OfType<object>().Any())
                            {
                                _data.ScrollTo(_data.ItemsSource.OfType<object>().Last(), ScrollToPosition.End, false);
                            }
                        }
                        catch (Exception)
                        {
                            // throw away any hide errors.  Throws when no issue
                        }
                    }));
        }

        /// <summary>
        /// Each call makes a fresh picker page, so a selection from an earlier picker is not
        /// carried over.
        /// </summary>
        private async Task GetParticipant()
        {
            _participantPage = new ParticipantListPage();
            await Navigation.PushModalAsync(_participantPage);
        }

        /// <summary>
        /// Does nothing until a recipient exists; otherwise it leaves new-message mode, uploads any
        /// attached image, sends, and clears the entry and attachment.
        /// </summary>
        private void SendTextMessage(object sender, EventArgs e)
        {
            if (They == null)
            {
                return;
            }

            // Cleared first so later appearances no longer treat the page as a new message.
            _isNewMessage = false;

            if (_recipList != null) // this means we were a new message.  Need to set conversation stuff, and remove the recipients field
            {
                _gridMain.Children.Remove(_recipList);
                _recipList = null;

                _conversation.UserId2 = They.UserId;    // set the convos to now continue

                // The title switches to They.Name, where OnAppearing had used the combined display
                // names.
                this.Title = They.Name;
            }

            string imageFile = null;
            // A picked image is uploaded under a new GUID file name ending in .jpg, and that same
            // name travels with the message as its image reference.
            if (ImageRaw != null)
            {
                FileSourceUploader mh = new FileSourceUploader();

                 imageFile = Guid.NewGuid().ToString() + ".jpg";

                Device.BeginInvokeOnMainThread(() =>
                {
                    _dialog.ShowLoading("Uploading image...");
                });

                // The uploader receives its own copy of the bytes rather than ImageRaw itself.
                byte[] imageArray = new byte[ImageRaw.Length];

                Array.Copy(ImageRaw, imageArray, ImageRaw.Length);

                // The URL is built from the web address, the company code and the file name, and
                // the device id is passed along with the bytes.
                mh.UploadFileToRemoteUrl(
                    $"{_currentService.WebAddress}api/enterprise/{_currentService.CurrentCompanyCode}/SaveMediaFile/{imageFile}",
                    imageFile,
                    Resolver.Resolve<IDeviceService>().DeviceIdNoName,
                    imageArray);

                // The loading dialog is queued before the upload call and hidden after it returns.
                Device.BeginInvokeOnMainThread(() => {
                    _dialog.HideLoading();
                });
            }

            // imageFile is null for a text-only message; the message is sent with normal priority.
            _signalRService.CreateAndSendMessage(Me.UserId, They.UserId, _entry.Text, Priority.Normal, imageFile);

            _entry.Text = string.Empty;

            // Removing the preview and nulling ImageRaw makes the next message text-only.
            if (ImageRaw != null)
            {
                _entryGrid.Children.Remove(_stackImageSelection);
                ImageRaw = null;
            }
        }

        /// <summary>
        /// Runs on every appearance, including returns from the participant picker and from the
        /// full-screen image page, so each step here must tolerate repeats.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // OnDisappearing unsubscribes, so subscriptions do not pile up across appearances.
            MessagingCenter.Subscribe<ScannerMessage>(this, "ScannerMessage", (message) => {
                ProcessScan(message);
            });

            if (They != null)
            {
                DesktopClient.SpeakText("opening conversation with " + They.Name);
            }
            else
            {
                DesktopClient.SpeakText("opening conversation");
            }
            // The filter is reset before binding, and the collection-changed handler is removed
            // before being added again so only one subscription ever exists.
            _conversation.ResetFilter();
            _data.ItemsSource = _conversation;

            ((INotifyCollectionChanged)_data.ItemsSource).CollectionChanged -= CollectionHandler;
            ((INotifyCollectionChanged)_data.ItemsSource).CollectionChanged += CollectionHandler;

            // Skipped once when returning from the full-screen image, through skipScroll.
            ScrollToBottom(false);

            // A non-null picker means this is a return from the participant modal, and its
            // selection is applied here.
            if (_participantPage != null)
            {
                if (_participantPage.SelectedUser != null)
                {
                    var user = _participantPage.SelectedUser;
                    bool userAdded = false;

                    if (They == null) // they are blank, add the person who we selected as they
                    {
                        They = new ChatUser() { UserId = user.UserId, Name = user.Name };
                        userAdded = true;
                    }
                    else // added a name
                    {
                        // When AddUserId returns false, no recipient frame is added and the title
                        // is left as it is.
                        userAdded = They.AddUserId(user.UserId, user.Name);
                    }

                    if (userAdded)
                    {
                        // Only reachable in new-message mode, where the picker is opened and
                        // _recipList is still present.
                        var recipPos = _recipList.Children;

                        // Inserting at position 0 puts the newest recipient at the top, above the
                        // disabled recipients entry.
                        int pos = 0;

                        // Each recipient is shown as a small framed row holding a label and a
                        // remove icon.
                        var gridd = new Frame()
                        {
                            Padding = new Thickness(3, 5, 3, 3),
                            HeightRequest = 30,
                            HasShadow = true
                        };

                        StackLayout grd = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Children =
                        {
                            new Label { Text = user.Name == null ?  user.UserId : user.Name, HorizontalOptions = LayoutOptions.FillAndExpand },
                           new Image()
                        {
                            Source = "contact_remove.png",
                            HorizontalOptions = LayoutOptions.End,
                            GestureRecognizers =
                            {
                                new TapGestureRecognizer
                                {
                                    // Finds the first frame whose first label matches this user's
                                    // displayed text (the Name, or the UserId when Name is null),
                                    // removes the id from They and removes that frame.
                                    Command = new Command(() =>
                                    {
                                        foreach (var f in _recipList.Children.OfType<Frame>())
                                        {
                                            StackLayout st = f.Content as StackLayout;
                                            if (st.Children.OfType<Label>().Count() > 0)
                                            {
                                                if (st.Children.OfType<Label>().First().Text == ((user.Name == null) ? user.UserId : user.Name))
                                                {
                                                    They.RemoveUserId(user.UserId);
                                                    _recipList.Children.Remove(f);
                                                    return;
                                                }
                                            }
                                        }
                                    })
                                }
                            }
                        }
                        }
                        };

                        gridd.Content = grd;

                        recipPos.Insert(pos, gridd);

                        // They.UserId now holds the combined ids from AddUserId, and both the
                        // conversation key and the title below are rebuilt from it.
                        _conversation.UserId2 = They.UserId;    // set the convos to now continue

                        Title = _signalRService.CreateDisplayNamesFromUserIds(They.UserId, true);
                    }

                    // Clearing the selection stops the same user from being added again on the
                    // next appearance.
                    _participantPage.ResetSelectedUser();
                }
            }
            else if (_isNewMessage == true && They == null) // We could of passed it in a the group id and user.  In this case, just pop, and allow use to type in a message straight away
            {
                // Opens the picker right away; when it closes, OnAppearing runs again and takes
                // the branch above.
                await GetParticipant();
            }
        }

        /// <summary>
        /// Scans are accepted only while this page is visible, not while the picker or the
        /// full-screen image is on top.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<ScannerMessage>(this, "ScannerMessage");
        }

        /// <summary>
        /// Cleanup sits here rather than in OnDisappearing because disappearing also happens when a
        /// child page is pushed, and the conversation and handlers must survive that.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            _signalRService.ConnectItConnectionHub.Messages.RemoveConversationClass(_conversation);

            _data.ItemTapped -= ItemTapped_Handler;
            _data.ItemSelected -= ItemSelected_Handler;

            ((INotifyCollectionChanged)_data.ItemsSource).CollectionChanged -= CollectionHandler;
                    
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Opens the full-size image when the message links one, reads the message aloud with "You"
        /// or the sender's name, and clears the selection.
        /// </summary>
        private async Task ItemTapped_HandlerAsync(object sender, ItemTappedEventArgs e)
        {
            var myObject = e.Item as ChatMessage;

            if (myObject.LinkData.IsNullOrEmpty() == false)
            {
                ShowFullImagePage(myObject.LinkData);
            }

            // The sender id is compared with the current user's UserCode to decide between "You
            // said" and the sender's name.
            if (myObject.SenderId == _currentService.CurrentUser.UserCode)
            {
                DesktopClient.SpeakText("You said " + myObject.Message);
            }
            else
            {
                DesktopClient.SpeakText(myObject.Sender.Name + " said " + myObject.Message);
            }
            _data.SelectedItem = null;
        }

        /// <summary>
        /// Event handlers must return void, so the task is started and not awaited.
        /// </summary>
        private void ItemTapped_Handler(object sender, ItemTappedEventArgs e)
        {
            ItemTapped_HandlerAsync(sender, e);
        }

        /// <summary>
        /// Clears every selection so rows never stay highlighted.
        /// </summary>
        private void ItemSelected_Handler(object sender, SelectedItemChangedEventArgs e)
        {
            _data.SelectedItem = null;
        }

        /// <summary>
        /// Any change to the conversation, such as a new message, queues an animated scroll to the
        /// last item on the main thread.
        /// </summary>
        private void CollectionHandler(
            object sender,
            NotifyCollectionChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    try // because of the way we fire off collection changedAsync, there is a chance that _data.isSourceItems will be null.  Wrap it in a try,
                        // Since all we want is to scroll to the bottom
                    {
                        if (_data.ItemsSource != null)
                        {
                            if (_data.ItemsSource.OfType<object>().Any())
                            {
                                _data.ScrollTo(_data.ItemsSource.OfType<object>().Last(), ScrollToPosition.End, true);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // throw away any hide errors.  Throws when no issue
                    }
                });
        }

        /// <summary>
        /// With a camera, asks whether to use the camera or the gallery; without one, offers the
        /// gallery if photos are supported, and otherwise does nothing. Only the camera path
        /// returns the file; the gallery, cancel and failure paths return null.
        /// </summary>
        private async Task<MediaFile> TakePicture()
        {
            _mediaPicker = Resolver.Resolve<IMediaPicker>();
            _imageSource = null;

            if (_mediaPicker.IsCameraAvailable)
            {
                var actionResult = await _dialog.ActionSheetAsync("Take a photo or select one from the gallery.", "Cancel", "", null, "Camera", "Gallery");

                // The chosen button text is matched case-insensitively by substring, and a null
                // result from cancelling is treated as empty, so it matches neither branch.
                if (actionResult.NullToEmptyString().ToLower().Contains("camera"))
                {
                    // Rear camera, longest side capped at 1024 pixels, 85 percent quality, saved
                    // on capture.
                    var file = await _mediaPicker.TakePhotoAsync(new CameraMediaStorageOptions
                    {
                        DefaultCamera = CameraDevice.Rear,
                        MaxPixelDimension = 1024,
                        SaveMediaOnCapture = true,
                        PercentQuality = 85
                    });

                    if (file != null && file.Source != null)
                    {
                        // Rewound because the ImageStream setter reads from the current position.
                        file.Source.Position = 0;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _dialog.ShowLoading("Adding image...");
                        });

                        this.ImageStream = file.Source;

                        _stackImageSelection = new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                new Image
                                {
                                    Source = _imageSource,
                                    WidthRequest = 100,
                                    HorizontalOptions = LayoutOptions.Start
                                },
                                new Image
                                {
                                    Source = "remove_image.png",
                                    HorizontalOptions = LayoutOptions.End,
                                    GestureRecognizers =
                                    {
                                        new TapGestureRecognizer
                                        {
                                            Command = new Command(() =>
                                            {
                                                _entryGrid.Children.Remove(_stackImageSelection);
                                                ImageRaw = null;
                                            })
                                        }
                                    }
                                }
                            }
                        };

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _dialog.HideLoading();
                        });

                        // Placed in column 1, row 0, which puts the preview directly above the
                        // text entry.
                        _entryGrid.Children.Add(_stackImageSelection, 1, 2, 0, 1);

                        return file;
                    }
                    return null;
                }

                if (actionResult.NullToEmptyString().ToLower().Contains("gallery"))
                {
                    await SelectPicture();
                }
            }
            else if (_mediaPicker.IsPhotosSupported)
            {
                // Reached when there is no camera; declining leaves the page unchanged.
                bool b = await _dialog.ConfirmAsync("The camera is not available.  Would you like to select and image from the gallery?");
                if (b)
                {
                    await SelectPicture();
                }
            }
            return null;
        }

        /// <summary>
        /// Any exception is swallowed; if the picker returns no file, reading file.Source throws
        /// and the catch leaves the page without a preview.
        /// </summary>
        private async Task SelectPicture()
        {
            try
            {
                _imageSource = null;
                MediaFile file = await _mediaPicker.SelectPhotoAsync(
                    new CameraMediaStorageOptions()
                    {
                        DefaultCamera = CameraDevice.Rear,
                    });

                this.ImageStream = file.Source;

                // Because _imageSource was nulled above, it is non-null only if the setter
                // received a stream just now.
                if (_imageSource != null)
                {
                    _stackImageSelection = new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                    {
                        new Image
                        {
                            Source = _imageSource,
                            WidthRequest = 100,
                            HorizontalOptions = LayoutOptions.Start
                        },
                        new Image
                        {
                            Source = "remove_image.png",
                            HorizontalOptions = LayoutOptions.End,
                            GestureRecognizers =
                            {
                                new TapGestureRecognizer
                                {
                                    Command = new Command(() =>
                                    {
                                        _entryGrid.Children.Remove(_stackImageSelection);
                                        ImageRaw = null;
                                    })
                                }
                            }
                        }
                    }
                    };

                    _entryGrid.Children.Add(_stackImageSelection, 1, 2, 0, 1);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// One-shot skip via skipScroll; otherwise waits 200 ms, then scrolls to the last item on
        /// the main thread and ignores any exception.
        /// </summary>
        private void ScrollToBottom(bool animated)
        {
            if (skipScroll)
            {
                skipScroll = false;
                return;
            }
            Task.Delay(200).ContinueWith(
                t => Device.BeginInvokeOnMainThread(
                    () =>
                    {
                        try
                        {
                            // _conversation is the same collection that OnAppearing bound as
                            // ItemsSource, so its emptiness decides whether there is anything to
                            // scroll to.
                            if (_conversation.Any())
                            {
                                _data.ScrollTo(_data.ItemsSource.OfType<object>().Last(), ScrollToPosition.End, animated);
                            }
                        }
                        catch
                        {
                            // probably not a big deal
                        }
                    }));
        }

        /// <summary>
        /// Starts the async version without awaiting, so it can be called from the void tap path.
        /// </summary>
        private void ShowFullImagePage(string linkData)
        {
            ShowFullImagePageAsync(linkData);
        }

        private async Task ShowFullImagePageAsync(string linkData)
        {
            // Builds the GetMediaFile address from the web address, the company code and the
            // message's link data.
            Uri message = new Uri($"{Resolver.Resolve<ICurrentService>().WebAddress}api/Enterprise/{Resolver.Resolve<ICurrentService>().CurrentCompanyCode}/GetMediaFile/{linkData}");

            // Set before pushing so the OnAppearing that runs on return keeps the current scroll
            // position.
            skipScroll = true;
            FullScreenImagePage f = new FullScreenImagePage()
            {
                BindingContext = new TransformImageViewModel()
                {
                    ImageSource = message,
                    Navigation = Navigation
                }
            };

            await Navigation.PushAsync(f);
        }

        /// <summary>
        /// Appends the trimmed scan text to the entry; null messages and empty text are ignored,
        /// and repeated scans run together with no separator.
        /// </summary>
        private void ProcessScan(ScannerMessage message)
        {
            if (message != null && message.Message.IsNullOrEmpty() == false)
            {
                _entry.Text += message.Message.Trim();
            }
        }
    }
}
