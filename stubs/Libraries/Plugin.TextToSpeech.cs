// Stand-in for Plugin.TextToSpeech: speech goes to the device program as text.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.TextToSpeech.Abstractions;

namespace Plugin.TextToSpeech.Abstractions
{
    public struct CrossLocale
    {
        public string Language { get; set; }

        public override string ToString()
        {
            return Language;
        }
    }
}

namespace Plugin.TextToSpeech
{
    /// <summary>
    /// Speaks by raising Spoken with the text. The languages are the ones the device program lists.
    /// </summary>
    public class TextToSpeechImplementation
    {
        public event Action<string, CrossLocale?> Spoken;

        public List<CrossLocale> InstalledLanguages { get; } = new List<CrossLocale>();

        public Task<IEnumerable<CrossLocale>> GetInstalledLanguages()
        {
            return Task.FromResult<IEnumerable<CrossLocale>>(InstalledLanguages.ToArray());
        }

        public Task Speak(string text, CrossLocale? crossLocale = null, float? pitch = null, float? speakRate = null, float? volume = null, CancellationToken cancelToken = default(CancellationToken))
        {
            Spoken?.Invoke(text, crossLocale);
            return Task.CompletedTask;
        }
    }

    public static class CrossTextToSpeech
    {
        public static TextToSpeechImplementation Current { get; } = new TextToSpeechImplementation();
    }
}
