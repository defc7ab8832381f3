/*
 * Shows a horizontal row of zero-spaced buttons, one of which is selected by index. AddSegment
 * appends a button, and each addition as well as the TintColor and SelectedSegment setters
 * repaints every button through UpdateColors. The index starts at 0, so the first segment added
 * appears selected without any event being raised.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop.Helpers
{
    /// <summary>
    /// A row of segments of which one is selected; the selected segment is filled with
    /// TintColor, the others are outlined in it. Tapping a segment selects it and raises
    /// SelectedSegmentChanged with its index.
    /// </summary>
    public class SegmentControl : ContentView
    {
        private readonly StackLayout _row = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
        private readonly List<Button> _segments = new List<Button>();
        private Color _tintColor = Color.Accent;
        private int _selectedSegment;

        public SegmentControl()
        {
            Content = _row;
        }

        public event EventHandler<int> SelectedSegmentChanged;

        public Color TintColor
        {
            get { return _tintColor; }
            set
            {
                _tintColor = value;
                UpdateColors();
            }
        }

        public int SelectedSegment
        {
            get { return _selectedSegment; }
            set
            {
                // Setting the current index again, for example by tapping the segment that is
                // already filled, repaints nothing and raises no event.
                if (_selectedSegment == value)
                    return;
                _selectedSegment = value;
                UpdateColors();
                SelectedSegmentChanged?.Invoke(this, value);
            }
        }

        public void AddSegment(string text)
        {
            var button = new Button { Text = text, BorderWidth = 1, CornerRadius = 0, HorizontalOptions = LayoutOptions.FillAndExpand };
            // The index is read before the add, so with two segments present the third gets 2, and
            // tapping it sets SelectedSegment to 2.
            int index = _segments.Count;
            button.Clicked += (s, e) => SelectedSegment = index;
            _segments.Add(button);
            _row.Children.Add(button);
            UpdateColors();
        }

        private void UpdateColors()
        {
            for (int i = 0; i < _segments.Count; i++)
            {
                // An index outside 0 to count-1 matches no button, so every segment is drawn
                // outlined.
                bool selected = i == _selectedSegment;
                _segments[i].BorderColor = _tintColor;
                _segments[i].BackgroundColor = selected ? _tintColor : Color.Transparent;
                _segments[i].TextColor = selected ? Color.White : _tintColor;
            }
        }
    }
}
