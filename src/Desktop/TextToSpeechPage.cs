/*
 * Lets the user set the speech values, and saves each change as soon as it is made. The
 * constructor seeds the controls from Application.Current.Properties. OnAppearing fills the
 * language list from the installed languages, and the Test button speaks through DesktopClient so
 * the current settings can be heard.
 */
using System.Linq;
using Plugin.TextToSpeech;
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Speech settings: the values DesktopClient reads before it speaks (AudioDefaults, AudioPitch,
    /// AudioRate, AudioVolume, AudioLanguage in Application.Current.Properties).
    /// </summary>
    public class TextToSpeechPage : ContentPage
    {
        Switch _defaults;
        Slider _pitch;
        Slider _rate;
        Slider _volume;
        Picker _language;

        public TextToSpeechPage()
        {
            Title = "Text To Speech";

            var props = Application.Current.Properties;

            // A key that is missing falls back to a default: the switch off, and pitch, rate and
            // volume at 1.
            _defaults = new Switch { IsToggled = props.ContainsKey("AudioDefaults") && (bool)props["AudioDefaults"] };
            // The Slider constructor takes a minimum, a maximum and a starting value. Pitch and
            // rate run from 0 to 2, volume from 0 to 1.
            _pitch = new Slider(0, 2, props.ContainsKey("AudioPitch") ? (float)props["AudioPitch"] : 1f);
            _rate = new Slider(0, 2, props.ContainsKey("AudioRate") ? (float)props["AudioRate"] : 1f);
            _volume = new Slider(0, 1, props.ContainsKey("AudioVolume") ? (float)props["AudioVolume"] : 1f);
            _language = new Picker { Title = "Language" };

            // Each control calls Save on every change, which writes all five values, not only the
            // one that changed.
            _defaults.Toggled += (s, e) => Save();
            _pitch.ValueChanged += (s, e) => Save();
            _rate.ValueChanged += (s, e) => Save();
            _volume.ValueChanged += (s, e) => Save();
            _language.SelectedIndexChanged += (s, e) => Save();

            var test = new Button { Text = "Test" };
            test.Clicked += async (s, e) => await DesktopClient.SpeakTextAsync("Text to speech test", true, true);

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(10),
                    Children =
                    {
                        new Label { Text = "Use default voice" }, _defaults,
                        new Label { Text = "Pitch" }, _pitch,
                        new Label { Text = "Rate" }, _rate,
                        new Label { Text = "Volume" }, _volume,
                        _language,
                        test
                    }
                }
            };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The languages are fetched here, each time the page appears, because the list is only
            // available asynchronously.
            var languages = (await CrossTextToSpeech.Current.GetInstalledLanguages()).Select(l => l.ToString()).ToList();
            _language.ItemsSource = languages;

            var props = Application.Current.Properties;
            if (props.ContainsKey("AudioLanguage"))
                _language.SelectedIndex = languages.IndexOf((string)props["AudioLanguage"]);
        }

        void Save()
        {
            var props = Application.Current.Properties;
            props["AudioDefaults"] = _defaults.IsToggled;
            // Values are stored as float, the type the constructor casts them back to.
            props["AudioPitch"] = (float)_pitch.Value;
            props["AudioRate"] = (float)_rate.Value;
            props["AudioVolume"] = (float)_volume.Value;
            // With no language selected the stored AudioLanguage is left as it was, so an
            // uninstalled choice is not erased.
            if (_language.SelectedIndex >= 0)
                props["AudioLanguage"] = (string)_language.SelectedItem;
            // Writes the properties dictionary to storage so the values survive a restart.
            Application.Current.SavePropertiesAsync();
        }
    }
}
