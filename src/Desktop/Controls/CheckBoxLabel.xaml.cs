/*
 * Builds a tappable check box from two child elements: chkbx shows a checkmark or empty-square
 * icon glyph and lbl shows the caption. Each bindable property's change callback copies the new
 * value onto its child, so values set by bindings reach the UI without going through the CLR
 * setters. A tap anywhere on the view flips Checked.
 */
using System;
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop.Controls
{
	public partial class CheckBoxLabel : ContentView
	{

		#region Bindable Properties--Properties with getters/setters that is compatible with Xamarin Designer
		/// <summary>
		/// Two-way by default, so a value flipped by a tap is written back to the bound source. The
		/// callback maps true to the checkmark glyph and false to the empty square.
		/// </summary>
		public static readonly BindableProperty CheckedProperty = BindableProperty.Create(
			propertyName: "Checked",
			returnType: typeof(bool),
			declaringType: typeof(CheckBoxLabel),
			defaultValue: default(bool),
			defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
			{
				((CheckBoxLabel)bindable).chkbx.Text = (bool)newValue ? FontAwesomeIcon.Icon.Checkmark : FontAwesomeIcon.Icon.EmptySquare;                
			});

		public bool Checked
		{
			get
			{
				return (bool)GetValue(CheckedProperty);

			}
			set
			{
				if (Checked != value)
				{
					SetValue(CheckedProperty, value);
				}

				// Runs even when the value is unchanged, so every set through this property
				// reapplies the glyph.
				chkbx.Text = value ? FontAwesomeIcon.Icon.Checkmark : FontAwesomeIcon.Icon.EmptySquare;
			}
		}

		/// <summary>
		/// Registered under the name Text, so XAML and bindings use Text even though the field is
		/// TextLabelProperty.
		/// </summary>
		public static readonly BindableProperty TextLabelProperty = BindableProperty.Create(
		propertyName: "Text",
		returnType: typeof(string),
		declaringType: typeof(CheckBoxLabel),
		defaultValue: string.Empty,
		defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
		{
			((CheckBoxLabel)bindable).lbl.Text = (string)newValue;
		});

		public string Text
		{
			get
			{
				return (string)GetValue(TextLabelProperty);
			}
			set
			{
				if (Text != value)
				{
					SetValue(TextLabelProperty, value);
				}
			}
		}

		//--FontSize property
		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
		propertyName: "FontSize",
		returnType: typeof(double),
		declaringType: typeof(CheckBoxLabel),
		defaultValue: Font.Default.FontSize,
		defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
		{
			((CheckBoxLabel)bindable).lbl.FontSize = (double)newValue;
		});

		public double FontSize
		{
			get
			{
				return (double)GetValue(FontSizeProperty);
			}
			set
			{
				// Changes of .01 or less are ignored, so setting 14.005 over 14 leaves the label
				// size as it is.
				if (Math.Abs(FontSize - value) > .01)
				{
					SetValue(FontSizeProperty, value);
				}
			}
		}

		/// <summary>
		/// Sizes the glyph's font, which sets the box size apart from the caption's FontSize.
		/// </summary>
		public static readonly BindableProperty CheckboxSizeProperty = BindableProperty.Create(
		propertyName: "CheckboxSize",
		returnType: typeof(double),
		declaringType: typeof(CheckBoxLabel),
		defaultValue: 26d,
		defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
		{
			((CheckBoxLabel)bindable).chkbx.FontSize = (double)newValue;
		});

		public double CheckboxSize
		{
			get { return (double)GetValue(CheckboxSizeProperty); }
			set
			{
				SetValue(CheckboxSizeProperty, value);
			}
		}
		#endregion

		public CheckBoxLabel()
		{
			InitializeComponent();

			// The default false never fires the change callback, so the starting empty glyph is
			// set here.
			chkbx.Text = FontAwesomeIcon.Icon.EmptySquare;

			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += (s, e) => { Checked = !Checked; };
			this.GestureRecognizers.Add(tapGestureRecognizer);

		}

	}
}
