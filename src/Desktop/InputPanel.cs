/*
 * Builds one data-entry row as a horizontal StackLayout: an optional item image, a label stack
 * holding the caption and a camera prompt icon, then either a text entry or a toggle switch. The
 * constructor creates the child views and calls CreateCell, which wires the entry's focus, unfocus
 * and text-change events and adds the children. On focus, the entry syncs
 * DesktopClient.CurrentApplication.CurrentField with this panel, turns maroon, selects its text
 * and may speak its caption. While subscribed, the text-change handler upper-cases input and
 * enforces MaxLength. SetVoiceOver rebuilds accessibility names whenever Label, Text or ReadString
 * change.
 */
using System;
using System.Linq;
using Android.Content;
using XLabs.Forms.Controls;
using Xamarin.Forms;
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using Android.Views.InputMethods;
using System.Windows.Input;
using Evtetro.WMS.Desktop.Services;
using XLabs.Enums;

namespace Evtetro.WMS.Desktop
{
    public class InputPanel:StackLayout
    {
        /// <summary>
        /// Backs IsWidePrompt; while false, setting the property pins the label stack to a fixed
        /// width.
        /// </summary>
        bool _isWidePrompt = false;
        /// <summary>
        /// Backs TouchAction, which the label's tap gesture invokes.
        /// </summary>
        System.Action _action = null;
        /// <summary>
        /// Receives the entry's background color just before the focus handler paints it maroon.
        /// </summary>
        Color _backColor = Color.White;
        /// <summary>
        /// hasSwitch is stored before CreateCell runs, because CreateCell uses it to add either the
        /// switch or the text entry as the row's input.
        /// </summary>
        public InputPanel(bool hasSwitch)
        {
            this.HasSwitch = hasSwitch;
            _imageView = new Image
            {
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            Orientation = StackOrientation.Horizontal;
            _text = new TextBoxExtended
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = DesktopClient.FontFamily,
            };
            _label = new SingleRowLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalOptions = LayoutOptions.Center,
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // A single tap on the label runs TouchAction; when TouchAction is null the
                        // tap does nothing.
                        NumberOfTapsRequired = 1,
                    Command = new Command(() => { if(TouchAction != null)  TouchAction(); })
                    }
                    
                },
                FontFamily = DesktopClient.FontFamily,


            };
            // Only an iOS phone with no scanner attached and no switch gets 30; every other case
            // ends at 35, since both remaining branches give 35.
            HeightRequest = (Device.Idiom == TargetIdiom.Phone && Device.RuntimePlatform == "iOS" && !DesktopClient.ScannerAttached && hasSwitch == false) ? 30 : Device.RuntimePlatform == "iOS" ? 35 : 35;
            _promptIcon = new XLabs.Forms.Controls.ImageButton()
            {
                IsVisible = false,
                Orientation = ImageOrientation.ImageOnTop,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.End,
                BorderWidth = 0,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0,0,0,Device.OnPlatform(0,10,0))
            };
            // The label stack must exist before CreateCell, which places the label and prompt icon
            // inside it.
            _lblStack = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Start };
            // Runs after the entry, label, prompt icon and label stack exist, since CreateCell
            // subscribes to the entry and adds all of them to the layout; IsDummyPrompt is still
            // false here, so the children are always added from the constructor.
            CreateCell();

            // Fallback order for the spoken name: a non-empty ReadString, then the label text,
            // then Name; an empty ReadString counts as missing.
            string descriptor = (this.ReadString.EmptyStringToNull() ?? this.Label) ?? this.Name;
            if(this._label != null)
            {
                AutomationProperties.SetName(this._label, string.Format("{0} label", descriptor));
                AutomationProperties.SetIsInAccessibleTree(this._label, true);
            }
            if(this._text != null)
            {
                AutomationProperties.SetName(this._text, string.Format("{0} entry field", descriptor));
                AutomationProperties.SetIsInAccessibleTree(this._text, true);
                // Links the entry to the label so screen readers announce the caption with the
                // field.
                AutomationProperties.SetLabeledBy(this._text, this._label);
            }
            if(this._switch != null)
            {
                AutomationProperties.SetName(this._switch, string.Format("{0} label", descriptor));
                AutomationProperties.SetIsInAccessibleTree(this._switch, true);
                if(this._label != null)
                    AutomationProperties.SetLabeledBy(this._switch, this._label);
            }
        }

        /// <summary>
        /// Defaults to a row with a text entry rather than a switch.
        /// </summary>
        public InputPanel():this(false)        {
        }
        /// <summary>
        /// Fires on every switch change and passes the new toggle state to the same DoAction
        /// command the text entry uses.
        /// </summary>
        void switcher_Toggled(object sender, ToggledEventArgs e)
        {
            _isSwitched = e.Value;
            if (DoAction != null)
                DoAction.Execute(_isSwitched);
        }
        public string Name { get; set; }
        public bool KeepHighlight { get; set; }
        public Command LookupAction { get; set; }
        public bool IsDummyPrompt { get; set; }
        /// <summary>
        /// Setting true does not undo a width already pinned by a previous false.
        /// </summary>
        public bool IsWidePrompt
        {
            get
            { return _isWidePrompt; }
            set
            {
                _isWidePrompt = value;
                if(_label != null)
                {
                    if(!_isWidePrompt)
                    {
                        _lblStack.WidthRequest = 100;
                        _lblStack.MinimumWidthRequest = 75;
                    }
                }
            }
        }
        /// <summary>
        /// Proxies the entry's command; the switch toggle, and IsFocused when
        /// DesktopClient.CheckQueue succeeds, both execute it.
        /// </summary>
        public Command DoAction
        {
            get { return TextField.DoAction; }
            set { TextField.DoAction = value; }
        }
        public System.Action TouchAction
        {
            get { return _action; }
            set { _action = value;  }
        }
       
        public Label LabelControl
        {
            get { return _label; }
        }
        /// <summary>
        /// An empty caption collapses the label to zero width; setting a non-empty caption
        /// afterwards does not restore the width here.
        /// </summary>
        public string Label
        {
            get { return _label.Text; }
            set
            {
                _label.Text = value;
                if (value.IsNullOrEmpty())
                {
                    _label.WidthRequest = 0;
                }
                
                SetVoiceOver();
            }
        }
        protected internal StackLayout _lblStack = null;
        protected internal SingleRowLabel _label = null;
        bool _isFullWidthTextbox = false;
        /// <summary>
        /// Switching on stacks the label above the entry and raises the row height to 60, 70 or 85
        /// depending on platform and scanner; setting false leaves layout unchanged.
        /// </summary>
        public bool IsFullWidthTextbox
        {
            get { return _isFullWidthTextbox; }
            set
            {
                _isFullWidthTextbox = value;
                if (_isFullWidthTextbox)
                {
                    Orientation = StackOrientation.Vertical;
                    HeightRequest = (Device.Idiom == TargetIdiom.Phone && Device.RuntimePlatform == "iOS" && !DesktopClient.ScannerAttached) ? 60 : Device.RuntimePlatform == "iOS" ? 70 : 85;
                    _text.AllowResizeText = true;
                }
            }
        }
        protected internal TextBoxExtended _text = null;
        /// <summary>
        /// The setter replaces the entry reference but does not move the new entry into the layout.
        /// </summary>
        public TextBoxExtended TextField { get { return _text; }  set { _text = value; } }

        /// <summary>
        /// Besides writing the entry, the setter refreshes the prompt icon, may reload the item
        /// image and refreshes accessibility names.
        /// </summary>
        public string Text
        {
            get { return _text.Text; }
            set
            {
                _text.Text = value;
                if (_promptIcon.Image != null)
                {
                    // The camera icon shows only when an icon image is set, the text is non-empty
                    // and the entry is not being edited; the width of 40 or 0 keeps a hidden icon
                    // from reserving space.
                    _promptIcon.IsVisible = (!_text.Text.IsNullOrEmpty() && _text.EntryFocus == false);
                    _promptIcon.WidthRequest = _promptIcon.IsVisible ? 40 : 0;
                    // Clearing the text also drops the scanned image, and the ScanImage setter
                    // then hides the icon.
                    if (_text.Text.IsNullOrEmpty())
                        ScanImage = null;
                }

                // Only the item-description panel, and only when the user profile allows it,
                // reloads the item image on each text change.
                if (string.Equals(this.StyleId, "panelItemDescription", StringComparison.CurrentCultureIgnoreCase) && DeviceSettings.CurrentUser.MFProfile.AllowAutoLoadItemImage)
                {
                    LoadItemImage();
                }
                   
                SetVoiceOver();
            }
        }

        public bool IsPassword
        {
            get { return _text.IsPassword; }
            set { _text.IsPassword = value; }
        }
        bool _isVisible = false;
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                _isVisible = value;
            }
        }
        bool _allowsLowerCase = false;
        public bool AllowsLowerCase
        {
            get
            {
                return _allowsLowerCase;
            }
            set
            {
                _allowsLowerCase = value;
            }
        }
        public bool SkipClearText { get; set; }
        Switch _switch = null;
        bool _isSwitched = false;
        /// <summary>
        /// Reads the switch's live state; setting it raises Toggled, which in turn runs DoAction
        /// with the new value.
        /// </summary>
        public bool IsSwitched
        {
            get { return _switch.IsToggled; }
            set {
                _switch.IsToggled = value;
            }
        }
        /// <summary>
        /// Zero means no limit; TextChangedHandler enforces only values above zero.
        /// </summary>
        int _maxLength = 0;
        public int MaxLength
        {
            get { return _maxLength; }
            set
            {
                _maxLength = value;
                if (_text != null)
                    _text.MaxLength = value;
            }
        }

        bool _numericOnly = false;
        /// <summary>
        /// Also chooses the numeric or default soft keyboard.
        /// </summary>
        public bool NumericOnly
        {
            get { return _numericOnly; }
            set
            {
                _numericOnly = value;
                if (_text != null)
                    _text.IsNumeric = value;
                if (_numericOnly)
                    _text.Keyboard = Keyboard.Numeric;
                else
                    _text.Keyboard = Keyboard.Default;
            }
        }
        /// <summary>
        /// Starts at -1 and is copied to the entry both here and in CreateCell.
        /// </summary>
        int _maxDecimals = -1;
        public int MaxDecimals
        {
            get { return _maxDecimals; }
            set
            {
                _maxDecimals = value;
                if (_text != null)
                    _text.MaxDecimals = value;
            }
        }
        public bool HasSwitch { get; set; }
        bool _isEnabled = true;
        /// <summary>
        /// Reads and writes the entry's StyleId, which the focus handler uses to look up this
        /// panel's field by name.
        /// </summary>
        public string StyleId
        {
            get { return _text.StyleId; }
            set {
                _text.StyleId = value;
                if(string.Equals(value, "panelItemDescription", StringComparison.CurrentCultureIgnoreCase))
                {
                    // The item-description panel always uses the wide layout and, when the profile
                    // allows, loads the item image at once.
                    IsWidePrompt = true;

                    if(DeviceSettings.CurrentUser.MFProfile.AllowAutoLoadItemImage)
                    {
                        LoadItemImage();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the image address from the current item's code, the configured host (or
        /// localhost) and port (or 50000); with no current item or an empty code it only sets the
        /// image height and stops.
        /// </summary>
        public void LoadItemImage()
        {
            _imageView.HeightRequest = 50;

            string itemId = string.Empty;
            if (DesktopClient.CurrentApplication.CurrentItem != null && !string.IsNullOrEmpty(DesktopClient.CurrentApplication.CurrentItem.ItemCode))
            {
                itemId = DesktopClient.CurrentApplication.CurrentItem.ItemCode;
            }

            if (!itemId.IsNullOrEmpty())
            {
                var urlBuilder = new ItemImageUrlBuilder($"https://{DeviceSettings.DefaultSetup.WebAddress ?? "localhost"}:{DeviceSettings.DefaultSetup.Port ?? "50000"}", itemId);
                var url = urlBuilder.GetUri();
                // Wide mode keeps the label stack from being pinned to the narrow width while the
                // image is shown.
                this.IsWidePrompt = true;
                // The cached image is kept for 30 days, so repeated visits to the same item reuse
                // it.
                this.Image.Source = new UriImageSource
                {
                    Uri = url,
                    CachingEnabled = true,
                    CacheValidity = new TimeSpan(30,0,0,0)
                };

                if(this.Children.Contains(_label))
                    this.Children.Remove(_label);
            }
        }

        /// <summary>
        /// Reads from the switch or the entry depending on HasSwitch, but writes both, so the two
        /// stay in step.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if (this.HasSwitch)
                    return _switch.IsEnabled;
                return _text.IsEnabled;
            }
            set
            {
                _text.IsEnabled = value;
                _switch.IsEnabled = value;
            }
        }
        Image _imageView = null;
        /// <summary>
        /// A non-null value replaces the image view object but does not insert it into the layout;
        /// only the view added in CreateCell is a child.
        /// </summary>
        public Image Image
        {
            get { return _imageView; }
            set
            {
                // Null hides the image in place.
                if (value != null)
                    _imageView = value;
                _imageView.IsVisible = (value != null);
            }
        }
        bool _readAsChars = false;
        public bool ReadAsChars
        {
            get { return _readAsChars; }
            set
            {
                _readAsChars = value;
            }
        }
        /// <summary>
        /// Overrides the caption for speech and accessibility; setting it refreshes the automation
        /// names.
        /// </summary>
        string _readString = null;
        public string ReadString
        {
            get { return _readString; }
            set
            {
                _readString = value;
                SetVoiceOver();
            }
        }
        /// <summary>
        /// The camera button beside the label; Text and ScanImage control its visibility and width.
        /// </summary>
        XLabs.Forms.Controls.ImageButton _promptIcon = null;
        public XLabs.Forms.Controls.ImageButton PromptIcon
        {
            get { return _promptIcon; }
            set
            {
                _promptIcon = value;
                OnPropertyChanged("PromptIcon");
            }
        }
        Xamarin.Forms.Image _scanImage = null;
        /// <summary>
        /// Shows the camera icon only for a non-null image and reserves 40 units for it, or 0 when
        /// hidden.
        /// </summary>
        public Xamarin.Forms.Image ScanImage
        {
            get { return _scanImage; }
            set
            {
                _scanImage = value;
                if (_promptIcon != null)
                {
                    _promptIcon.IsVisible = (value != null);
                    _promptIcon.Image = "Tool_Camera_enabled.png";
                    _promptIcon.WidthRequest = _promptIcon.IsVisible ? 40 : 0;
                }
                if (_scanImage != null)
                {
                    // The command is created once; because it reads _scanImage at tap time, a
                    // later image replaces what is shown without rebuilding the command.
                    if (_promptIcon.Command == null)
                        _promptIcon.Command = new Command(async () => { await DesktopClient.ShowScannedImage(_scanImage); 
                        });
                }
                OnPropertyChanged("ScanImage");
            }
        }
        public string ScanImageFilename { get; set; }

        
        /// <summary>
        /// When the panel is moved to a new parent while its entry has focus, focus is requested
        /// again so it stays on the entry.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if(_text.IsFocused)
                _text.Focus();
        }
        /// <summary>
        /// Creates the switch and wires the entry; the entry's settings are copied from this
        /// panel's properties at call time, so values set later go through the property setters
        /// instead.
        /// </summary>
        public void CreateCell()
        {
            _switch = new Switch()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 20,
            };
            _switch.Toggled += switcher_Toggled;
            // Takes the enabled state through the IsEnabled getter, which reads the switch itself
            // when HasSwitch is true.
            _switch.IsEnabled = IsEnabled;
            if (_text != null)
            {
                _text.MaxDecimals = MaxDecimals;
                _text.IsNumeric = NumericOnly;

                // Focus handler: refuses focus for read-only fields, makes this panel's field
                // current, highlights and selects the text, and may speak the caption; the steps
                // below run in this order.
                _text.Focused += async delegate(object sender, FocusEventArgs e)
                    {
                        // A disabled entry whose field is marked ReadOnly gives focus straight
                        // back; a disabled entry with no matching field continues as normal.
                        if (!_text.Enabled)
                        {
                            // Substring(5) drops the five-character "panel" prefix, so StyleId
                            // "panelQty" looks up the field named "Qty"; this expects StyleId to
                            // have at least five characters.
                            Field f = DesktopClient.CurrentApplication.Fields.FirstOrDefault(x => x.Name == this.StyleId.Substring(5));
                            if (f != null)
                            {
                                if (f.ReadOnly)
                                {
                                    _text.Unfocus();
                                    return;
                                }
                            }
                        }
                        // Selects the whole current text, treating a null text as length 0.
                        _text.SelectionLength = _text.Text.NullToEmptyString().Length;
                        if (GotFocus != null)
                            GotFocus(null, EventArgs.Empty);

                        try
                        {
                            // Clears the highlight from every panel in the table view before this
                            // entry paints its own.
                            foreach (InputPanel p in DesktopClient.CurrentApplication.TableListView.Children)
                            {
                                if (p != null)
                                {
                                    p.TextField.BackgroundColor = Color.Default;
                                    p.TextField.TextColor = Color.Default;
                                }
                            }
                        }
                        catch (Exception ex) { }
                        // Holds the text so it can be written back after the field switch and view
                        // update below, leaving the entry showing what it had when focus arrived.
                        string holdtext = _text.Text;
                        // Speech happens only when focus moves to a different entry, so refocusing
                        // the same box stays silent.
                        if (DesktopClient.activeTextBox != _text)
                        {
                            DesktopClient.activeTextBox = _text;
                            if (!_label.Text.IsNullOrEmpty() || !_readString.IsNullOrEmpty())
                            {
                                string labelToVoiceOver = (this._readString.EmptyStringToNull() ?? _label.Text)?.ToLower().Replace("whse", "warehouse").Replace("SO#", "sales order number ").Replace("PO#", "purchase order number ").Replace("SO ", "sales order ").Replace("PO ", "purchase order ").Replace("uom", "unit of measure").Replace("#", " number").Replace("man.", "manufacturer ").Replace(" no", " number").Replace(" id", " i d");
                                // Priority: ReadAsChars spells the label character by character,
                                // otherwise a non-empty ReadString is spoken, otherwise the label
                                // text.
                                if (this._readAsChars)
                                    await DesktopClient.SpeakTextAsCharsAsync(_label.Text);
                                else if (_readString.IsNullOrEmpty() == false)
                                    await DesktopClient.SpeakTextAsync(_readString);
                                else
                                    await DesktopClient.SpeakTextAsync(_label.Text);
                            }
                        }

                        // When SkipFieldFocus is set, this focus does not change the current
                        // field; it only clears the colors of the current field's previous entry.
                        if (DesktopClient.SkipFieldFocus == false)
                        {
                            if (DesktopClient.CurrentApplication.CurrentField != null)
                            {
                                // Case-insensitive check whether this panel already belongs to the
                                // current field; "panel" plus the field name "Qty" matches StyleId
                                // "PanelQTY".
                                if (("panel" + DesktopClient.CurrentApplication.CurrentField.Name).ToLower() != StyleId.ToLower())
                                {
                                    Field f = DesktopClient.CurrentApplication.Fields.FirstOrDefault(x => x.Name == this.StyleId.Substring(5));
                                    if (f != null && f != DesktopClient.CurrentApplication.CurrentField)
                                    {
                                        // Switching fields also updates which fields are visible
                                        // and refreshes the view for the new field.
                                        DesktopClient.CurrentApplication.CurrentField = f;
                                        DesktopClient.CurrentApplication.AdjustVisibleFields(f.Name);
                                        DesktopClient.UpdateView(f.Name, false);
                                    }
                                    if (DesktopClient.CurrentApplication.CurrentField != null &&
                                        (DesktopClient.CurrentApplication.CurrentField.TextBox == null || DesktopClient.CurrentApplication.CurrentField.TextBox != _text))
                                    {
                                        if (DesktopClient.CurrentApplication.CurrentField.TextBox != null)
                                        {
                                            DesktopClient.CurrentApplication.CurrentField.TextBox.BackgroundColor = Color.Default;
                                            DesktopClient.CurrentApplication.CurrentField.TextBox.TextColor = Color.Default;
                                        }
                                        // Binds the current field to this entry after clearing the
                                        // old entry's highlight, so only one field keeps the
                                        // maroon look.
                                        DesktopClient.CurrentApplication.CurrentField.TextBox = _text;

                                    }
                                }
                                else
                                {
                                    if (DesktopClient.CurrentApplication.CurrentField.TextBox == null || DesktopClient.CurrentApplication.CurrentField.TextBox != _text)
                                    {
                                        if (DesktopClient.CurrentApplication.CurrentField.TextBox != null)
                                        {
                                            DesktopClient.CurrentApplication.CurrentField.TextBox.BackgroundColor = Color.Default;
                                            DesktopClient.CurrentApplication.CurrentField.TextBox.TextColor = Color.Default;
                                        }
                                        DesktopClient.CurrentApplication.CurrentField.TextBox = _text;

                                    }
                                }
                            }
                            else
                            {
                                // With no current field, a match on either the field name or its
                                // label, after the "panel" prefix, is accepted.
                                Field f = DesktopClient.CurrentApplication.Fields.FirstOrDefault(x => x.Name == this.StyleId.Substring(5) || x.Label == this.StyleId.Substring(5));
                                if (f != null && f != DesktopClient.CurrentApplication.CurrentField)
                                {
                                    DesktopClient.CurrentApplication.CurrentField = f;
                                    DesktopClient.CurrentApplication.AdjustVisibleFields(f.Name);
                                    DesktopClient.UpdateView(f.Name, false);
                                }
                                if (DesktopClient.CurrentApplication.CurrentField != null &&
                                        (DesktopClient.CurrentApplication.CurrentField.TextBox == null || DesktopClient.CurrentApplication.CurrentField.TextBox != _text))
                                {
                                    if (DesktopClient.CurrentApplication.CurrentField.TextBox != null)
                                    {
                                        DesktopClient.CurrentApplication.CurrentField.TextBox.BackgroundColor = Color.Default;
                                        DesktopClient.CurrentApplication.CurrentField.TextBox.TextColor = Color.Default;

                                    }
                                    DesktopClient.CurrentApplication.CurrentField.TextBox = _text;

                                }
                            }
                        }
                        else
                        {
                            if (DesktopClient.CurrentApplication.CurrentField != null)
                            {
                                if (DesktopClient.CurrentApplication.CurrentField.TextBox == null || DesktopClient.CurrentApplication.CurrentField.TextBox != _text)
                                {
                                    if (DesktopClient.CurrentApplication.CurrentField.TextBox != null)
                                    {
                                        DesktopClient.CurrentApplication.CurrentField.TextBox.BackgroundColor = Color.Default;
                                        DesktopClient.CurrentApplication.CurrentField.TextBox.TextColor = Color.Default;
                                    }

                                }
                            }
                        }
                        _text.Text = holdtext;
                        // SkipFieldFocus is a one-shot flag and is cleared after every focus.
                        DesktopClient.SkipFieldFocus = false;
                        // Removing before adding keeps a single subscription, since CreateCell
                        // already attached the handler and Unfocused detaches it.
                        _text.TextChanged -= TextChangedHandler;
                        SkipClearText = false;
                        _text.TextChanged += TextChangedHandler;

                        _text.Handled = false;
                        _backColor = _text.BackgroundColor;
                        // Focus highlight: white text on maroon; the previous background is kept
                        // in _backColor first.
                        _text.BackgroundColor = Color.Maroon;
                        _text.TextColor = Color.White;
                        _text.SelectionLength = _text.Text.NullToEmptyString().Length;
                        // Selecting all after the color change means the first keystroke replaces
                        // the whole value.
                        _text.OnSelectAll(EventArgs.Empty);

                        // On Android, the activity's action bar is shown whenever an entry gains
                        // focus.
                        var context = Xamarin.Forms.Forms.Context as Activity;
                        if (context != null)
                        {
                            var actionbar = context.ActionBar;
                            if (actionbar != null)
                            {
                                actionbar.Show();
                            }
                        }
                    };
                if (NumericOnly)
                    _text.Keyboard = Keyboard.Numeric;
                // Losing focus resets the colors and stops upper-casing and length checks by
                // detaching the text handler.
                _text.Unfocused += (object sender, FocusEventArgs e) =>
                {
                    ((TextBoxExtended)sender).BackgroundColor = Color.Default;
                    ((TextBoxExtended)sender).TextColor = Color.Default;
                    _text.KeepHighlight = false;
                    _text.TextChanged -= TextChangedHandler;
                    ((TextBoxExtended)sender).OnLostFocus(EventArgs.Empty);
                };
                
                _text.IsEnabled = IsEnabled;

                _text.TextChanged += TextChangedHandler;
                // Any StyleId containing "itemdescription" switches to the wide layout; StyleId is
                // normally still unset when CreateCell runs from the constructor.
                if (this.StyleId.NullToEmptyString().ToLower().Contains("itemdescription"))
                    IsWidePrompt = true;
                // Lets the entry find its owning panel.
                _text.Panel = this;
            }

            // A dummy prompt gets no visible children; only the entry and switch objects are
            // built.
            if (!IsDummyPrompt)
            {
                Children.Add(_imageView);
                _lblStack.Children.Add(_label);
                _lblStack.Children.Add(_promptIcon);
                Children.Add(_lblStack);
                if (!HasSwitch)
                    Children.Add(_text);
                else
                {
                    // With a switch, the label stack stretches to push the switch to the right
                    // edge in place of the entry.
                    _label.HorizontalOptions = LayoutOptions.FillAndExpand;
                    _lblStack.HorizontalOptions = LayoutOptions.FillAndExpand;
                    Children.Add(_switch);
                }
            }
        }
        public event EventHandler<EventArgs> GotFocus;
        public event EventHandler<EventArgs> LostFocus;
        /// <summary>
        /// Normalizes typed text: upper-cases unless AllowsLowerCase is set, then enforces
        /// MaxLength by rolling back to the previous value.
        /// </summary>
        private void TextChangedHandler(object sender, TextChangedEventArgs e)
        {
            string newText = e.NewTextValue.NullToEmptyString();
            if (!this._allowsLowerCase)
                newText = newText.ToUpper();
            // With MaxLength 3 and old text "ABC", typing gives "ABCD"; the entry is cleared and
            // then reset to "ABC" unless the entry is marked Handled, in which case the longer
            // text is kept.
            if (_maxLength > 0 && (newText == null || newText.Length > _maxLength))
            {
                if (!_text.Handled)
                {
                    if (newText.Length > _maxLength)
                        _text.Text = String.Empty;
                    if (!String.Equals(_text.Text, e.OldTextValue, StringComparison.InvariantCultureIgnoreCase))
                        _text.Text = e.OldTextValue.NullToEmptyString();
                    return;
                }
            }
            // Writing the text raises TextChanged again; on that pass the text already equals
            // newText, so the handler stops there.
            if (!String.Equals(_text.Text, newText, StringComparison.InvariantCulture))
                _text.Text = newText;
        }
        /// <summary>
        /// The setter focuses the entry and then decides keyboard visibility and any queued action;
        /// false only unfocuses.
        /// </summary>
        public bool IsFocused
        {
            get { return _text.IsFocused; }
            set
            {
                try
                {
                    if (value)
                    {
                        SkipClearText = true;
                        _text.Focus();

                        // With a hardware scanner attached, the soft keyboard is shown only if the
                        // user chose it for this application and current field, unless always-show
                        // mode is on.
                        if (DesktopClient.ScannerAttached && !DesktopClient.AlwaysShowKeyboardMode)
                        {
                            if (!KeyboardChoices.Choices.IsShown(DesktopClient.CurrentApplication.Key, DesktopClient.CurrentApplication.CurrentField.Name))
                            {
                                _text.HideKeyboard();
                            }
                            else
                                _text.ShowKeyboard();
                            
                        }
                        // _text is passed by reference, so CheckQueue may replace the entry before
                        // DoAction runs.
                        if (DesktopClient.CheckQueue(ref _text) && _text.DoAction != null)
                        {
                            _text.DoAction.Execute(null);
                            Console.WriteLine("CurrentField: {0}", DesktopClient.CurrentApplication.CurrentField.Name);
                        }
                    }
                    else
                        _text.Unfocus();
                }
                catch { }
            }
        }
        public void ResetFocus()
        {
        }
        /// <summary>
        /// Asks for focus twice: immediately if not yet focused, and again on the calling
        /// synchronization context after a 5 ms delay on a background task, once layout has had
        /// time to settle.
        /// </summary>
        public void SetFocus()
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(5);
            }).ContinueWith((result) =>
            {

                bool success = _text.Focus();
                System.Console.WriteLine("Focus request = {0}", success);
                return success;
            }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
            if (!_text.IsFocused)
            {
                _text.Focus();
            }
        }
        /// <summary>
        /// When the binding context is an ExtendedEntryViewModel, it is given this entry before the
        /// entry is returned.
        /// </summary>
        public TextBoxExtended GetTextBox()
        {
            var vm = BindingContext as ExtendedEntryViewModel;
            if (vm != null)
                vm.TextBox = _text;
            return _text;
        }

        /// <summary>
        /// Uses the same fallback order as the constructor; for ReadString "" and Label "Qty" the
        /// names become "Qty entry field" and "Qty label", and the labeled-by link is not set again
        /// here.
        /// </summary>
        private void SetVoiceOver()
        {
            string descriptor = (this.ReadString.EmptyStringToNull() ?? this.Label) ?? this.Name;
            if (this._text != null)
            {
                AutomationProperties.SetName(this._text, string.Format("{0} entry field", descriptor));
                AutomationProperties.SetIsInAccessibleTree(this._text, true);
            }
            if (this._label != null)
            {
                AutomationProperties.SetName(this._label, string.Format("{0} label", descriptor));
                AutomationProperties.SetIsInAccessibleTree(this._label, true);
            }
            if (this._switch != null)
            {
                AutomationProperties.SetName(this._switch, string.Format("{0} label", descriptor));
                AutomationProperties.SetIsInAccessibleTree(this._switch, true);
            }
        }
    }
}
