/*
 * Pairs a change-notifying view model with a list cell showing a label and an extended text box,
 * joined by name-based bindings. When the box gains focus the cell highlights it, makes it
 * DesktopClient's active text box and moves the current application's field to the one named by
 * its StyleId. Each edit is upper-cased unless allowed, stripped of a trailing line feed and held
 * to MaxLength, and a trailing line feed runs the view model's DoAction. Focus asked for in the
 * view model is applied after a short delay on the UI context.
 */
using System;
using System.Text;
using Xamarin.Forms;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ScannerHardware;

namespace Evtetro.WMS.Desktop
{
	/// <summary>
	/// The cell binds Label, Text, IsPassword, IsEnabled, IsFocused and DoAction by name, so
	/// renaming one of these breaks its binding without a compile error.
	/// </summary>
	public class ExtendedEntryViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		public event Xamarin.Forms.PropertyChangingEventHandler PropertyChanging;
        private string _styleId = "";
        private bool _isEnabled = true;

		public string Label { 
			get {
				return _labelText;
			} 
			set {
				_labelText = value;
				OnPropertyChanged ();
			}
		}
		public string Text { 
			get {
				return _textText;
			} 
			set {
				_textText = value;
				OnPropertyChanged ();
			}
		}

		public Command DoAction { 
			get {
				return _doAction;
			} 
			set {
				_doAction = value;
				OnPropertyChanged ();
			}
		}

		public Command LookupAction { 
			get;
			set;
		}

		public bool IsVisible { 
			get {
				return _isVisible;
			} 
			set {
				_isVisible = value;
				OnPropertyChanged ();
			}
		}

		public bool AllowsLowerCase { 
			get {
				return _allowsLowerCase;
			} 
			set {
				_allowsLowerCase = value;
				OnPropertyChanged ();
			}
		}

		public int MaxLength { 
			get {
				return _maxLength;
			} 
			set {
				_maxLength = value;
				OnPropertyChanged ();
			}
		}

		public bool IsPassword { 
			get {
				return _isPassword;
			} 
			set {
				_isPassword = value;
				OnPropertyChanged ();
			}
		}

        public string StyleId
        {
            get
            {
                return _styleId;
            }
            set
            {
                _styleId = value;
                OnPropertyChanged();
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                // Notifies only on a real change, so a two-way binding writing back the same value
                // raises nothing.
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsFocused { 
			get {
				return _isFocused;
			} 
			set {
				if (_isFocused != value) {
					_isFocused = value;
					OnPropertyChanged ();
				}
			}
		}

		/// <summary>
		/// Clears focus without notifying and drops any pending focus request on the attached box.
		/// </summary>
		public void ResetFocus(){
			_isFocused = false;
			if (_textBox != null) {
				_textBox.FocusRequest = false;
			}
		}

		/// <summary>
		/// Set by the cell in OnBindingContextChanged and GetTextBox; null before that.
		/// </summary>
		public TextBoxExtended TextBox { 
			get {
				return _textBox;
			} 
			set {
				_textBox = value;
			}
		}

		void OnPropertyChanged ([CallerMemberName] string propertyName = null)
		{
			if (PropertyChanged != null) {
				PropertyChanged (this, new PropertyChangedEventArgs (propertyName));
			}
		}
		string _labelText = "";
		string _textText = "";
		Command _doAction;
		bool _isVisible;
		bool _allowsLowerCase;
		int _maxLength;
		bool _isPassword;
		bool _isFocused ;
		TextBoxExtended _textBox;
	}

	public class ExtendedEntryCell : ViewCell
	{
		protected internal Label _label;
		protected internal TextBoxExtended _text;
		private Color _backColor = Color.White;
		private StackLayout _layout;
		private bool _isFocused = false;

		public Label Label { 
			get {
				return _label;
			} 
			set {
				_label = value;
			}
		}

		public TextBoxExtended TextField { 
			get {
				return _text;
			} 
			set {
				_text = value;
			}
		}

		public ExtendedEntryCell ()
		{
			CreateCell ();
		}
		protected override void OnTapped ()
		{
			base.OnTapped ();
			// Taps focus the box only when it is enabled.
			if (_text.IsEnabled) {
				SetFocus ();
			}
		}

		public virtual void CreateCell ()
		{
			_label = new Label { 
				HorizontalOptions = LayoutOptions.Fill,
				MinimumWidthRequest = 75,
				WidthRequest = 110,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalOptions = LayoutOptions.Center,
				FontFamily = DesktopClient.FontFamily,
			};
			_label.SetBinding (Label.TextProperty, "Label");
			_text = new TextBoxExtended {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				FontFamily = DesktopClient.FontFamily
			};
			_text.SetBinding (Entry.IsPasswordProperty, "IsPassword");
			_text.SetBinding (VisualElement.IsEnabledProperty, "IsEnabled", BindingMode.TwoWay);
			// FocusRequest follows IsFocused both ways, so focus asked for in the model reaches
			// the box.
			_text.SetBinding (TextBoxExtended.FocusRequestProperty, "IsFocused", BindingMode.TwoWay);
			_text.SetBinding (TextBoxExtended.DoActionProperty, "DoAction");
			_text.SetBinding (Entry.TextProperty, "Text");

			_text.Focused += (object sender, FocusEventArgs e) => {
				_text.Handled = false;
				// Saved so Unfocused can restore the background after the dark red highlight.
				_backColor = _text.BackgroundColor;
				((TextBoxExtended)sender).BackgroundColor = Color.FromRgb (153, 0, 0);
				((TextBoxExtended)sender).TextColor = Color.White;
				if (DesktopClient.activeTextBox != _text) {
					DesktopClient.activeTextBox = _text;
				}

				if (DesktopClient.CurrentApplication.CurrentField != null) {
					// StyleId is "panel" plus a field name. With StyleId "panelQty" and current
					// field "BIN", "panelbin" differs from "panelqty", so Substring(5) drops the
					// prefix and the field named exactly "Qty" is selected.
					if (("panel" + DesktopClient.CurrentApplication.CurrentField.Name).ToLower() != _text.StyleId.ToLower()) {
						DesktopClient.CurrentApplication.CurrentField = DesktopClient.CurrentApplication.Fields.FirstOrDefault (f => f.Name == _text.StyleId.Substring (5));
						DesktopClient.activeTextBox = _text;
						if (DesktopClient.CurrentApplication.CurrentField != null) {
							DesktopClient.CurrentApplication.AdjustVisibleFields (DesktopClient.CurrentApplication.CurrentField.Name);
						}
					}
				} else {
					// With no current field, a match on Name or Label is accepted.
					DesktopClient.CurrentApplication.CurrentField = DesktopClient.CurrentApplication.Fields.FirstOrDefault (f => f.Name == _text.StyleId.Substring (5) || f.Label == _text.StyleId.Substring (5));
				}
				_text.SelectionLength = _text.Text.Length;
			};
			_text.Unfocused += (object sender, FocusEventArgs e) => {
				((TextBoxExtended)sender).BackgroundColor = _backColor;
				((TextBoxExtended)sender).TextColor = Color.Black;
			};
			_text.TextChanged += (object sender, TextChangedEventArgs e) => {


				ExtendedEntryViewModel viewModel = (BindingContext as ExtendedEntryViewModel);

                string newText = e.NewTextValue.NullToEmptyString();

                if (!viewModel.AllowsLowerCase) {
                    newText = newText.ToUpper();
				}

				if (DesktopClient.activeTextBox == null  || DesktopClient.activeTextBox != _text)
				{
					DesktopClient.activeTextBox = _text;
				}

                // Hex bytes ending in "0A" mean the last character is a line feed.
                string altConverted = BitConverter.ToString(Encoding.Default.GetBytes(newText));
                bool altCode = altConverted.EndsWith ("0A");
				if (altCode) {
					// The line feed is stripped before the length check: with MaxLength 5, "ABCDE"
					// plus a line feed is kept and triggers DoAction.
					newText = newText.Substring (0, e.NewTextValue.Length - 1);
				}
				if (viewModel.MaxLength > 0) {
					// Over-long input restores the old text and skips DoAction: with MaxLength 5,
					// typing "ABCDEF" falls back to "ABCDE".
					if (newText == null || newText.Length > viewModel.MaxLength) {
						_text.Text = e.OldTextValue.NullToEmptyString ();
						return;
					}
				}
				// This assignment raises TextChanged again; that pass finds nothing left to
				// change.
				_text.Text = newText;
                // Handled is reset to false whenever the box gains focus; DoAction runs only while
                // it stays false.
                if (altCode && !((TextBoxExtended)sender).Handled){
					ExtendedEntryViewModel vmodel = (BindingContext as ExtendedEntryViewModel);
					if (vmodel.DoAction != null) {
						vmodel.DoAction.Execute (null);
					}
				}

			};
			_layout = new StackLayout { 
				Orientation = StackOrientation.Horizontal, 
			};
			_layout.Children.Add (_label);
			_layout.Children.Add (_text);

			View = _layout;
		}

		public bool IsFocused {
			get {
				return _isFocused;
			}
		}

		public TextBoxExtended GetTextBox ()
		{
			ExtendedEntryViewModel vmodel = (BindingContext as ExtendedEntryViewModel);
			if (vmodel != null) {
				vmodel.TextBox = _text;
			}
			return _text;
		}

		/// <summary>
		/// A focus request made before the cell was shown is applied here once, then cleared.
		/// </summary>
		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			if (_text.FocusRequest) {
				_text.Focus ();
				_text.FocusRequest = false;
			}
		}

		protected override void OnParentSet ()
		{
			base.OnParentSet ();
			if (_text.IsFocused) {
				_text.Focus ();
			}
		}
		protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged ();

			ExtendedEntryViewModel viewModel = (BindingContext as ExtendedEntryViewModel);
			if (viewModel == null) {
				return;
			}
            // The Focused handler maps the box to its field through this StyleId.
            _text.StyleId = viewModel.StyleId;
			viewModel.TextBox = _text;
			if (viewModel.IsFocused && viewModel.IsEnabled) {
				// Sleeps 5 ms on a background task, then calls Focus through the synchronization
				// context captured here, so it runs on the UI thread. Only enabled models asking
				// for focus get it.
				Task.Factory.StartNew (
					() => {
						System.Threading.Thread.Sleep (5);
					}
				).ContinueWith<bool> (
					result => {
						bool requested = _text.Focus ();
						System.Console.WriteLine ("Focus request = {0}",requested);
						return requested;
					}
				, TaskScheduler.FromCurrentSynchronizationContext ());
			}
		}

		public void SetFocus ()
		{
			Task.Factory.StartNew (
				() => {
					System.Threading.Thread.Sleep (5);
				}
			).ContinueWith<bool> (
				result => {
					bool requested = _text.Focus ();
					System.Console.WriteLine ("Focus request = {0}",requested);
					return requested;
				}
			, TaskScheduler.FromCurrentSynchronizationContext ());
			// Also focuses at once if the box is not yet focused, alongside the deferred attempt.
			if (!_text.IsFocused) {
				_text.Focus ();
			}
		}
	}
}
