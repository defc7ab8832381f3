/*
 * Holds the state of one input prompt on the desktop client: its name, label, flags, typed value
 * and display text, plus the textbox, input panel and button actions bound to it. Writes through
 * Value and the ValueAs… setters store a normalised string and mirror it into Text, and Text
 * pushes it on to the bound TextBox when one is set. ReadOnly and Focusable changes are forwarded
 * to DesktopClient. Scan image changes only reach an InputPanel that is already assigned, and
 * event handlers only reach a TextBox that is assigned after them. FieldAction describes a button
 * attached to a field, and FieldChangedEventArgs carries a move from one field to another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.ComponentModel;
using Evtetro.Common;
using Evtetro.WMS.Desktop.Services;

namespace Evtetro.WMS.Desktop
{
	public class Field
	{
		delegate void UpdateTextDelegate(string text);

		string _name = "";
		string _label = "";
		int _iMaxLength = 160;
		/// <summary>
		/// -1 means no decimal limit. FormatText returns early for any negative limit, and
		/// AllowedNumKeyCodes leaves out the decimal keys only when this is exactly 0.
		/// </summary>
		int _maxDecimals = -1;
		bool _focusable = true;
		bool _readonly;
		string _labelText = "";
		public bool Visible;
		public int PaddingZeroMaxLength;
		public bool RequireStripLeadChar;
		public bool NeedPadding0;
		public bool NumericOnly;
		bool _enterKeyDisabled;
		CancelEventHandler _validationAction;
		bool _hasSwitch;
		public bool ShowsLookupGrid;
		public bool ShowsChatGrid;
		public bool ShowsConversationGrid;
		public bool AllowsLowercase;
		public bool AllowsEmpty;

		/// <summary>
		/// Derives layout flags from the name, case-insensitively. "ItemDescription2" sets
		/// IsWidePrompt. A name of exactly "item" sets IsFullWidthTextbox, but only when a device
		/// profile is loaded and it has the option key. Neither flag is cleared when the name
		/// changes later.
		/// </summary>
		public string Name { get { return _name; } set { _name=value;
				if (_name.NullToEmptyString().ToLower().Contains("itemdescription")) 
				{
					IsWidePrompt = true;
				}
				if (_name.NullToEmptyString().ToLower().Equals("item") && DeviceSettings.CurrentProfile != null && DeviceSettings.CurrentProfile.HasOptionKey("MIS_FULL_SCREEN_ITEM_PROMPTS"))
				{
					IsFullWidthTextbox = true;
				}
			} }
		public bool ReadOnly { get { return _readonly; } set { 
				// The panel refresh runs only when the value actually changes, so assigning the
				// current value makes no UI call.
				var b = ( _readonly != value);
				_readonly = value;
				if(b){// this fixes the problem with the centerlabel not being displayed on screens with warning messages
					DesktopClient.UpdateInputFieldPanelTextbox(this.Name);}} }
		/// <summary>
		/// Setting the maximum length also resets PaddingZeroMaxLength to the same number, so any
		/// custom padding length must be assigned after this.
		/// </summary>
		public int MaxLength { get { return _iMaxLength; } set { PaddingZeroMaxLength = _iMaxLength=value; } }
		public CancelEventHandler ValidationAction { get { return _validationAction; } set { _validationAction=value;} }
		public bool EnterKeyDisabled { get { return _enterKeyDisabled; } set { _enterKeyDisabled = value; } }
		public int MaxDecimals { get { return _maxDecimals; } set { _maxDecimals = value; } }
		public bool Focusable { get { return _focusable; } set { 
				var b = ( _focusable != value);
				_focusable = value;
				if(b){ // this fixes problem with centerlabel not sending and the visiblity not updating for all independent click sections of code
					DesktopClient.UpdateInputFieldPanelTextbox(this.Name);}} }
		public bool HasSwitch { get { return _hasSwitch; } set { _hasSwitch = value; } }

		public string LabelValue{get{return _labelText;}set{_labelText=value;}}
		/// <summary>
		/// The first non-empty label also becomes LabelValue. Later labels change only Label,
		/// unless LabelValue is set directly.
		/// </summary>
		public string Label{get{return _label;}set{if(string.IsNullOrEmpty(_labelText)){_labelText=value;} _label=value;}}

		/// <summary>
		/// The decimal is formatted with the device digit pattern before it is stored, so Value and
		/// Text hold the formatted string, not the raw decimal.
		/// </summary>
		public decimal ValueAsDecimal { get { return Value.ToDecimal(); } set { Value = StripLeadingChar(value.ToString(DeviceSettings.DigitPattern)); Text = Value; } }
		public decimal? ValueAsDecimalNullable { get { return Value.ToDecimalNullable(); } set { Value = StripLeadingChar(value.NullToEmptyString()); Text = Value; } }
		public int ValueAsInt { get { return Value.ToInt(); } set { Value = StripLeadingChar(value.NullToEmptyString()); Text = Value; } }
		public int ValueAsInt32 { get { return Value.ToInt32(); } set { Value = StripLeadingChar(value.NullToEmptyString()); Text = Value; } }
		public short ValueAsInt16 { get { return Value.ToInt16(); } set { Value = StripLeadingChar(value.NullToEmptyString()); Text = Value; } }
		public string ValueAsString { get { return Convert.ToString(Value); } private set { Value = StripLeadingChar(value.NullToEmptyString()); Text = Value; } }
		/// <summary>
		/// Value keeps the plain number string, while Text shows it formatted and prefixed with
		/// "$". For example, 5 stores "5" and displays "$" followed by 5 in the digit pattern.
		/// </summary>
		public decimal ValueAsCurrency { get { return Value.ToDecimal(); } 
			set { 
				Value = StripLeadingChar(value.NullToEmptyString()); 
				Text = string.Format("${0}", value.ToString(DeviceSettings.DigitPattern)); 
			} 
		}
		/// <summary>
		/// Reads true only when Value converts to 1. Writing stores "1" for true and "0" for false.
		/// </summary>
		public bool ValueAsBoolean { 
			get { 
				return Value.ToInt32() == 1; 
			} 
			set{ 
				Value = Math.Abs(Convert.ToInt32(value)).ToString ();}
		}

		object _value;
		/// <summary>
		/// An unset value reads as an empty string, never null.
		/// </summary>
		public string Value { get{ return _value.NullToEmptyString();} 
			set { 
				// Null input is normalised to an empty string and passed through StripLeadingChar,
				// and the result is copied into Text so the bound textbox shows the stored value.
				this.SafeInvokeV<Field>((fld) => {
					_value = StripLeadingChar (value.NullToEmptyString ());
					Text = _value.NullToEmptyString ();
				});}
		}

#region "find-a-field"
		void InvokeUpdateText(string text)
		{
			TextBox.Text = text;
		}
		string _text;
		public string Text { get{
				return _text;
			}
			set{
				_text = value;
				// With no textbox bound, the text is only stored and the warehouse trimming below
				// is skipped.
				if(TextBox!=null)
				{
					// For fields whose name contains "warehouse", only the part before the first
					// "|" is kept and displayed, so "WH01|Main" becomes "WH01".
					if(Name.NullToEmptyString().ToLower().Contains("warehouse") && _text.Contains("|"))
					{
						int loc = _text.IndexOf('|');
						_text =_text.Substring(0,loc);
					}

					TextBox.Text = _text;
				}
			}
		}

        public string EmptyInputBoxWarningMessage { get; set; }

		/// <summary>
		/// Builds a fresh list on every read: 2 fixed codes plus two runs of 10, giving 22 codes.
		/// Two more are added when decimals are allowed (MaxDecimals not 0), giving 24.
		/// </summary>
		public List<int> AllowedNumKeyCodes
		{
			get{
				List<int> lstKeys = new List<int> ();
				lstKeys.AddRange (new List<int>(){ 8, 109 });
				if(MaxDecimals!=0)
					lstKeys.AddRange (new List<int>(){ 110, 190 });
				for (int key = 48; key < 58; key++) {
					lstKeys.Add (key);
				}
				for (int key = 96; key < 106; key++) {
					lstKeys.Add (key);
				}
				return lstKeys;
			}
		}
#endregion
		public bool IsWidePrompt {get;set;}
		public bool IsFullWidthTextbox {get;set;}

		public List<FieldAction> Actions = new List<FieldAction> ();
		public List<FieldAction> ContextActions = new List<FieldAction> ();

		/// <summary>
		/// Actions is reset to a new list, and the text-changed handler starts unset, so TextBox
		/// picks up no change handler until one is assigned.
		/// </summary>
		public Field ()
		{
			Actions = new List<FieldAction>();
			TextChangedAction = null;
		}
		public Field (Action action)
		{
			Actions = new List<FieldAction>();
			TextChangedAction = null;
			_action = action;
		}
		public Action TouchAction { get { return _action; } set { _action = value; } }
		Action _action;
		/// <summary>
		/// Name is assigned first so that any panel update triggered by ReadOnly or Focusable
		/// refers to this field. With the default flag values those setters see no change and make
		/// no update call.
		/// </summary>
		public Field(string name, string label="", bool isreadonly = false, bool visible = false, bool focusable = true, Action action = null)
		{
			Actions = new List<FieldAction>();
			TextChangedAction = null;
			Name = name;
			Visible = visible;
			ReadOnly = isreadonly;
			Label = label;
			Focusable = focusable;
			LabelValue = label;
			_action = action;
			if (name.NullToEmptyString().ToLower().Contains("itemdescription")) 
			{
				IsWidePrompt = true;
			}
			
		}
		/// <summary>
		/// Accepts only digits with an optional decimal point, plus a leading sign when
		/// allowNegative is set. Group separators are not accepted. It tries US formatting first
		/// ("12.5"), then Ukrainian formatting, where a comma is the decimal point ("12,5"). The
		/// parsed number itself is discarded.
		/// </summary>
		public bool IsValidDecimal(bool allowNegative=false)
        {
			double d = -1;
			CultureInfo ci = CultureInfo.CreateSpecificCulture("en-US");
			NumberStyles numStyle = NumberStyles.AllowDecimalPoint;
			if(allowNegative){
				numStyle = numStyle | NumberStyles.AllowLeadingSign;
			}
			var parseResult = double.TryParse(Value,numStyle, ci, out d);
			if (!parseResult) // If this fails then it's possible that the user has chosen non-US style numbering
            { 
				ci = CultureInfo.CreateSpecificCulture("uk-UA");
				parseResult = double.TryParse(Value, numStyle, ci, out d);
				if (!parseResult) { return false; }
			}
			return true;
		}

		/// <summary>
		/// Returns the input with null turned into an empty string. The first non-empty call only
		/// switches RequireStripLeadChar on, and later calls remove a prefix as long as
		/// stripCharValue.
		/// </summary>
		public string StripLeadingChar(string inputString)
		{
			string returnValue = inputString.NullToEmptyString ();
			string stripCharValue = string.Empty;
			try {
				if (inputString.NullToEmptyString ().Equals (string.Empty)) {
					return returnValue;
				}
				if (!RequireStripLeadChar) {
					RequireStripLeadChar = true;
					return returnValue;
				}
				returnValue = inputString.Remove(0, stripCharValue.Length);

			} catch (Exception) {
			}
			return returnValue;
		}

		/// <summary>
		/// Reports whether the input contains or starts with the current application's "Item" field
		/// value. It returns false for empty input, when there is no such field, or on any
		/// exception.
		/// </summary>
		bool IsItemCodeScannedAtQtyField(string inputString)
		{
			bool returnValue = false;
			try {
				if (inputString.NullToEmptyString ().Equals (string.Empty)) {
					return returnValue;
				}
				if (DesktopClient.CurrentApplication.Fields.Exists (f => f.Name.Equals ("Item"))) {
					string itemValue = DesktopClient.CurrentApplication.GetField ("Item").Value;
					returnValue = inputString.ContainsOrStartsWith (itemValue);
				}
			} catch (Exception) {
			}
			return returnValue;
		}
		bool _readAsChars;
		public bool ReadAsChars { get { return _readAsChars; } set { _readAsChars = value; } }

		string _readString = string.Empty;
		public string ReadString { get { return _readString; } set {  _readString = value;  } }


		/// <summary>
		/// Runs on a background task and returns at once. The value is spoken character by
		/// character only when the stored "AudioValues" property is true. When the property is
		/// missing, false is stored and saved, so nothing is spoken.
		/// </summary>
		public void Announce()
		{
			Task.Run(async () => {
				bool values = false;
				try {
					if(Application.Current.Properties.ContainsKey("AudioValues"))
					{
						values = (bool)Application.Current.Properties ["AudioValues"];
					}
					else
					{
						Application.Current.Properties ["AudioValues"] = false;
						await Application.Current.SavePropertiesAsync ();
					}
				} catch {
				}

				if (values) {
					await DesktopClient.SpeakTextAsCharsAsync (Value);
				}
			});
		}
		/// <summary>
		/// Trims the decimals of the displayed text in place. It does nothing when the mod key is
		/// set, when the field is not numeric, when the limit is negative, or when there is no dot.
		/// </summary>
		public void FormatText(int maxDecimals=-1)
		{
			if (DeviceSettings.HasModKey ("WH_SAGE_DECIMAL_OVERRIDE"))
				return;
			// Falls back to the client's active textbox when this field has none bound.
			TextBoxExtended tb = (TextBox) ?? DesktopClient.activeTextBox;
			int maxDec = MaxDecimals;
			bool isNumericOnly = NumericOnly;
			// An explicit limit overrides MaxDecimals and treats the field as numeric for this
			// call.
			if (maxDecimals > -1) {
				maxDec = maxDecimals;
				isNumericOnly = true;
			}
			if (!isNumericOnly || maxDec < 0 || tb.Text.IsNullOrEmpty ())
				return;
			string tbTxt = tb.Text.NullToEmptyString();
			int dotPos = tbTxt.IndexOf(".", StringComparison.InvariantCultureIgnoreCase);
			if (dotPos < 0)
				return;
			// With zero decimals, everything from the dot onward is cut, so "12.5" becomes "12". A
			// lone "." is left alone so the user can keep typing.
			if (maxDec == 0) {
				if (tbTxt.Length == 1 && tbTxt == ".")
					return;
				// Writes _value directly, bypassing the Value setter and StripLeadingChar, then
				// moves the caret to the end.
				_value = tb.Text = tbTxt.Substring (0, dotPos);
				tb.SelectionStart = tb.Text.Length;
				return;
			}
			// Keeps the dot plus maxDec digits. With a limit of 2, "12.345" has dotPos 2 and
			// length 6, and 6 - 2 = 4 > 2, so it is cut to the first 5 characters, "12.34".
			if (tbTxt.Length - dotPos > maxDec) {
				_value = tb.Text = tbTxt.Substring (0, dotPos + maxDec+1);
				tb.SelectionStart = tb.Text.Length;
			}
		}

		public EventHandler<TextChangedEventArgs> TextChangedAction{get;set;}
		public EventHandler<System.EventArgs> TextGotFocus{get;set;}
		public EventHandler<System.EventArgs> TextLostFocus{get;set;}

		public Color LabelColor { get; set; }
		public string LabelColorName {
			set {
				LabelColor = value.ColorFromName ();
			}
		}
		/// <summary>
		/// Chains to the full constructor with a null name, then stores the handler as
		/// MouseActions.
		/// </summary>
		public Field(System.EventHandler action):this(null, "", false, false, true, null)
		{
			MouseActions = action;
		}
		public System.EventHandler MouseActions;

		TextBoxExtended _textbox;
		/// <summary>
		/// Handlers are attached only if they are already set when the textbox is assigned.
		/// Assigning another textbox does not detach them from the previous one.
		/// </summary>
		public TextBoxExtended TextBox { get { return _textbox; } 
			set { 
				_textbox = value;
				if(TextChangedAction!=null)_textbox.TextChanged+=TextChangedAction;
				if(TextGotFocus!=null)_textbox.GotFocus+=TextGotFocus;
				if(TextLostFocus!=null)_textbox.LostFocus += TextLostFocus;
			} 
		}

        public Image ItemImage;
        Image _scanImage;
        public Image ScanImage
        {
			get
			{
				return _scanImage;
			}
			set
			{
				_scanImage = value;
				// The panel is updated on the main thread and only if one is assigned. A panel
				// assigned later does not receive the image.
				Device.BeginInvokeOnMainThread(() =>
				{
					if (InputPanelCell != null)
						InputPanelCell.ScanImage = _scanImage;
				});
			}
        }
		string _scanImageFilename;
		public string ScanImageFilename
		{
			get
			{
				return _scanImageFilename;
			}
			set
			{
				_scanImageFilename = value;
				Device.BeginInvokeOnMainThread(() =>
				{
					if (InputPanelCell != null)
						InputPanelCell.ScanImageFilename = _scanImageFilename;
				});
			}
		}
		InputPanel _cell;
		public InputPanel InputPanelCell{
			get{
				return _cell;
			}
			set{
				_cell=value;
			}
		}
	}
    /// <summary>
    /// A button bound to a field. A toggle button switches both its background and its text with
    /// IsSelected, while a plain button keeps the ones given at construction.
    /// </summary>
    public class FieldAction
    {
        public string Name;
		public string ButtonText { get; set; }
        public Image Background;
        public Image UnSelectedBackground;
        public Image SelectedBackground;
		bool _isToggle;
		bool _selected;
		/// <summary>
		/// Selecting swaps in the matching background and text. On a non-toggle action these are
		/// null and empty, so setting this blanks the button.
		/// </summary>
		public bool IsSelected { get { return _selected; } 
			set{
				_selected = value;
				if(_selected){
					Background = SelectedBackground;
					ButtonText = SelectedText;
				}
				else{
					Background = UnSelectedBackground;
					ButtonText = UnSelectedText;
				}
			} 
		}
		public bool IsToggle { get { return _isToggle; } }
		string _selectedText = "";
		public string SelectedText { get { return _selectedText; } }
		string _unSelectedText = "";
		public string UnSelectedText { get { return _unSelectedText; } }
        public DoAction doAction;

        /// <summary>A plain text-entry action with no image or routine.</summary>
        public static FieldAction TEXT { get { return new FieldAction { Name = "TEXT" }; } }

        public FieldAction()
		{
		}
        public FieldAction(string name, Image bg = null, DoAction routine = null, string text = "")
        {
            Name = name;
            doAction = routine;
            Background = bg;
			ButtonText = text;
        }
		public FieldAction(string name, DoAction routine = null, string text = "") : this(name, null, routine, text)
		{
		}
        /// <summary>
        /// Builds a toggle action. IsSelected is assigned last so that the initial background and
        /// text follow the requested state.
        /// </summary>
        public FieldAction(string name, Image unSelectedBackground, Image selectedBackground, string unselectedText, string selectedText, bool isSelected, DoAction routine)
		{
			Name = name;
			doAction = routine;
			Background = unSelectedBackground;
			UnSelectedBackground = unSelectedBackground;
			SelectedBackground = selectedBackground;
			ButtonText = unselectedText;
			_unSelectedText = unselectedText;
			_selectedText = selectedText;
			_isToggle = true;
			IsSelected = isSelected;
		}
    }
	/// <summary>
	/// Carries the field being left, the field being moved to, and a Cancel flag that handlers can
	/// set.
	/// </summary>
	public class FieldChangedEventArgs:EventArgs
	{
		public Field CurrentField { get; set; }
		public Field RequestedField { get; set; }
		public bool Cancel { get; set; }

		public FieldChangedEventArgs ()
		{
            
		}
	}
}
