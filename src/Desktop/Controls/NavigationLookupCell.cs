/*
 * Extends LookupCell with an optional silver button on the right. When pressed, it calls the
 * listener passed to the constructor with the cell's binding context as the tapped item. The mode
 * is fixed at construction: Never adds no button, while Always and DependsOn both add a hidden,
 * disabled button. NavPropertyChanged shows and enables that button once Nav is bound to the
 * marker string it compares against. The constructor rebuilds the view after storing the mode,
 * because the base constructor has already built it with the default mode.
 */
using System;
using Xamarin.Forms;


namespace Evtetro.WMS.Desktop.Controls
{
    public class NavigationLookupCell : LookupCell
    {
        public enum NavigationMode : byte
        {
            Never,
            Always,
            DependsOn
        }

        public static readonly BindableProperty NavProperty =
            BindableProperty.Create(nameof(Nav), typeof(string), typeof(NavigationLookupCell), string.Empty,
                Xamarin.Forms.BindingMode.OneWay,
                null, NavPropertyChanged, null, null);

        /// <summary>
        /// Only ever shows the button; a later different Nav value does not hide it again. In Never
        /// mode there is no button, so this does nothing.
        /// </summary>
        public static void NavPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var l = bindable as NavigationLookupCell;
            if (l._NavButton != null && " 〉".Equals(((string)newValue), StringComparison.CurrentCultureIgnoreCase))
            {
                l._NavButton.Image = "forward.png";
                l._NavButton.IsVisible =  true;
                l._NavButton.IsEnabled = true;
            }
        }

        public string Nav
        {
            get { return (string)GetValue(NavProperty); }
            set { SetValue(NavProperty, value); }
        }

        /// <summary>
        /// Holds the handler given to the constructor; Button_Click raises it.
        /// </summary>
        private EventHandler<ItemTappedEventArgs> TappedListener;

        /// <summary>
        /// The base constructor's CreateCell call runs while this is still Never, so that first
        /// view has no button.
        /// </summary>
        private NavigationMode _NavMode = NavigationMode.Never;
        protected internal Button _NavButton;


        public NavigationMode Navigation { get { return _NavMode; } }

        public NavigationLookupCell(EventHandler<ItemTappedEventArgs> listener, NavigationMode mode)
            : base()
        {
            _NavMode = mode;
            TappedListener += listener;
            // Rebuilds the view now that the mode is set, which replaces the base view and its
            // labels.
            View = CreateCell();
        }

        protected override View CreateCell()
        {

            var s = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5.0, 5.0, 5.0, 5.0),
                Spacing = 1.0,
                HorizontalOptions = LayoutOptions.FillAndExpand

            };
            // Stretching the base layout pushes the button to the right edge.
            var l = base.CreateCell();
            l.HorizontalOptions = LayoutOptions.FillAndExpand;
            s.Children.Add(l);

            switch(this.Navigation)
            {
                case NavigationMode.Always:
                    AddNavigationButton(s);
                    break;
                // DependsOn builds the same hidden button as Always; in both modes, whether it
                // appears depends on the Nav value.
                case NavigationMode.DependsOn:
                    AddNavigationButton(s);
                    break;
                case NavigationMode.Never:
                    break;
            }
            return s;
        }

        private void AddNavigationButton(StackLayout parent)
        {
            // Starts hidden and disabled with a fixed 60-unit width until NavPropertyChanged turns
            // it on.
            var Nav = new Button()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false, 
                IsEnabled = false,
                BackgroundColor = Color.Silver,
                Command = new Command(() => Button_Click(this, EventArgs.Empty)),
                MinimumWidthRequest = 60,
                WidthRequest = 60,
                
            };
            _NavButton = Nav;
            parent.Children.Add(Nav);
        }
        private void Button_Click(object sender, EventArgs ev)
        {
            // Passes a null group and the cell's binding context as the item, matching the shape
            // of a list item-tapped event.
            TappedListener?.Invoke(this, new ItemTappedEventArgs(null, this.BindingContext));
        }
    }
}
