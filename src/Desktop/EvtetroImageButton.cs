/*
 * Builds a tappable image tile with a caption and a numeric badge on a six-row grid. The image
 * fills the top four rows, the caption the bottom two, and the badge spans all rows pinned to the
 * top right. Taps on the image flash a brown background for 200 ms and then run the assigned
 * Command, while taps on the badge run BadgeCommand only when the badge count is above zero. The
 * badge count is exposed both as a bindable property and as a plain property that writes the badge
 * text directly.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Evtetro.WMS.Desktop.Interfaces;
using Evtetro.Common;
using Evtetro.Common.UI;
using System.Timers;

namespace Evtetro.WMS.Desktop
{
	public class EvtetroImageButton : StackLayout
	{
		Badge _badge;
		Label _label = new Label();
		Image _image = new Image();
		Color _textColor = Color.FromHex ("#2288ff");
		Grid _grid;

		Command _command;
		Command _badgeCommand;

		public EvtetroImageButton ()
		{
            base.Padding = new Thickness(10, 0, 10, 0);

			// Six equal star rows give the image a 4:2 share of the height against the caption.
			_grid = new Grid {
				VerticalOptions = LayoutOptions.FillAndExpand,
				RowDefinitions =
				{
					new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
					new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
					new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
					new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
					new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
					new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
				},
				ColumnDefinitions =
				{
					new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
				}
			};

			_label = new Label {
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				FontSize = Device.GetNamedSize (Device.Idiom == TargetIdiom.Tablet ? NamedSize.Micro : NamedSize.Medium, typeof(Label)),
				TextColor = _textColor,
				FontFamily = DesktopClient.FontFamily,
			};

			_image = new Image {
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Aspect = Aspect.AspectFit
			};

            _badge = new Badge (26, Device.GetNamedSize (Device.Idiom == TargetIdiom.Tablet ? NamedSize.Medium : NamedSize.Large, typeof(Label))) {
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Start
			};
			_grid.Children.Add (_label, 0, 1, 4, 6);
			_grid.Children.Add (_image, 0, 1, 0, 4);
			_grid.Children.Add (_badge, 0, 1, 0, 6);

			Children.Add (_grid);
		}

		public Command Command {
			get{
				return _command;
			}
			set{
				_command = value;
				if (_image != null && _command != null) {
					_image.GestureRecognizers.Add (
						new TapGestureRecognizer () {
							NumberOfTapsRequired = 1,
							Command =  new Command(async ()=>{
								
									_image.BackgroundColor = Color.Brown;
									await Task.Delay(200);
									_image.BackgroundColor = Color.Transparent;

									// Reads _command at tap time, after the flash delay, so it
									// runs whichever command is assigned by then.
									_command.Execute(null);
								},() => 
								{
										return true;
								})
						}
					);
				}
			}
		}

		public Command BadgeCommand {
			get{
				return _badgeCommand;
			}
			set{
				_badgeCommand = value;
				if ( _badgeCommand != null) {
					_badge.GestureRecognizers.Add (
						new TapGestureRecognizer () {
							NumberOfTapsRequired = 1,
							Command =  new Command(()=>{
								_badgeCommand.Execute(null);
								},() => 
									{
											// TapGestureRecognizer checks CanExecute before
											// running, so badge taps do nothing while the count is
											// 0.
											return BadgeCommandCanExecute();
									})
						}
					);
				}
			}
		}

		private bool BadgeCommandCanExecute()
		{
			return BadgeText > 0;
		}

		public String Text {
			get {
				return _label.Text;
			}
			set{
				_label.Text = value;
			}

		}

		public ImageSource Source {
			get{
				return _image.Source;
			}
			set{
				_image.Source = value;

			}
		}

		public Color TextColor {
			get {
				return _label.TextColor;
			}
			set {
				_label.TextColor = value;
			}
		}

		public Double FontSize{
			get {
				return _label.FontSize;
			}
			set {
				_label.FontSize = value;
			}
		}

		public bool Enabled
		{
			get { 
				return base.IsEnabled;
			}
			set
			{
				base.IsEnabled = value;
				_image.IsEnabled = value;
				// Disabled tiles show the image at 30% opacity; the caption stays fully opaque.
				_image.Opacity = value ? 1 : .3;
			}
		}

		public static readonly BindableProperty BadgeTextProperty =
			BindableProperty.Create(propertyName: "BadgeText",
				returnType: typeof(int),
				declaringType: typeof(EvtetroImageButton),
				defaultValue: 0,
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: BadgeTextPropertyChanged);

		/// <summary>
		/// The getter parses the badge's text back to a number; the setter writes the text directly
		/// and leaves the value stored in BadgeTextProperty unchanged.
		/// </summary>
		public int BadgeText {
			get { 
				return _badge.Text.ToInt32();
			}
			set
			{
				_badge.Text = value.ToString();
			}
		}

		public Color BadgeColor {
			get { 
				return _badge.BoxColor;
			}
			set
			{
				_badge.BoxColor = value;
			}
		}
		/// <summary>
		/// Bridges bound values into the badge: a binding that sets BadgeTextProperty to 3 ends up
		/// writing "3" into the badge text through the BadgeText setter.
		/// </summary>
		public static void BadgeTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as EvtetroImageButton).BadgeText = (int)newValue;
		}

	}
}
