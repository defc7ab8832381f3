using System;
using System.Collections.Generic;
using System.Globalization;
using Evtetro.WMS.Desktop.Interfaces;
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// The input box of a field: an Entry that carries the field's submit command, the panel it
    /// sits in and the state the input code keeps about it.
    /// </summary>
    public class TextBoxExtended : Entry
    {
        public static readonly BindableProperty DoActionProperty =
            BindableProperty.Create(nameof(DoAction), typeof(Command), typeof(TextBoxExtended), null);

        public static readonly BindableProperty FocusRequestProperty =
            BindableProperty.Create(nameof(FocusRequest), typeof(bool), typeof(TextBoxExtended), false, BindingMode.TwoWay);

        private string _filterText;

        public TextBoxExtended()
        {
            // An Android text box starts with empty text, not null.
            Text = string.Empty;
            Focused += (s, e) =>
            {
                EntryFocus = true;
                GotFocus?.Invoke(this, EventArgs.Empty);
            };
            Unfocused += (s, e) => EntryFocus = false;
            TextChanged += OnTextBoxChanged;
        }

        public event EventHandler<EventArgs> GotFocus;
        public event EventHandler<EventArgs> LostFocus;

        public Command DoAction
        {
            get { return (Command)GetValue(DoActionProperty); }
            set { SetValue(DoActionProperty, value); }
        }

        public bool FocusRequest
        {
            get { return (bool)GetValue(FocusRequestProperty); }
            set { SetValue(FocusRequestProperty, value); }
        }

        public InputPanel Panel { get; set; }

        /// <summary>Set when the current input has been dealt with, so a line feed does not submit it again.</summary>
        public bool Handled { get; set; }

        public bool KeepHighlight { get; set; }

        public bool AllowResizeText { get; set; }

        public bool IsNumeric { get; set; }

        public int MaxDecimals { get; set; }

        public bool EntryFocus { get; private set; }

        /// <summary>Values the field's lookup reads, by position (item code, location, lot).</summary>
        public List<string> ArgumentsList { get; } = new List<string>();

        public bool KeyboardShown { get; private set; }

        public string FieldName
        {
            get { return StyleId != null && StyleId.StartsWith("panel") ? StyleId.Substring(5) : StyleId; }
        }

        public bool Enabled
        {
            get { return IsEnabled; }
            set { IsEnabled = value; }
        }

        public int SelectionStart
        {
            get { return CursorPosition; }
            set { CursorPosition = value; }
        }

        /// <summary>The text typed to filter a lookup; follows the text until it is set on its own.</summary>
        public string FilterText
        {
            get { return _filterText ?? Text ?? string.Empty; }
            set { _filterText = value; }
        }

        public Image ScanImage
        {
            get { return Panel?.ScanImage; }
            set
            {
                if (Panel != null)
                    Panel.ScanImage = value;
            }
        }

        public void ShowKeyboard()
        {
            KeyboardShown = true;
            Focus();
        }

        public void HideKeyboard()
        {
            KeyboardShown = false;
            DependencyService.Get<IForceKeyboardDismissalService>()?.DismissKeyboard();
        }

        public void OnSelectAll(EventArgs e)
        {
            CursorPosition = 0;
            SelectionLength = (Text ?? string.Empty).Length;
        }

        public void OnLostFocus(EventArgs e)
        {
            LostFocus?.Invoke(this, e);
        }

        private void OnTextBoxChanged(object sender, TextChangedEventArgs e)
        {
            _filterText = null;
            if (!IsNumeric || string.IsNullOrEmpty(e.NewTextValue) || e.NewTextValue == "-")
                return;
            decimal value;
            bool valid = decimal.TryParse(e.NewTextValue, NumberStyles.Number, CultureInfo.InvariantCulture, out value);
            int point = e.NewTextValue.IndexOf('.');
            if (valid && MaxDecimals >= 0 && point >= 0 && e.NewTextValue.Length - point - 1 > MaxDecimals)
                valid = false;
            if (!valid)
                Text = e.OldTextValue;
        }
    }
}
