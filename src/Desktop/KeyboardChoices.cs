using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Remembers, per application and field, whether the user chose to show the on-screen
    /// keyboard there while a scanner is attached. Kept in a file beside the settings.
    /// </summary>
    public static class KeyboardChoices
    {
        public static KeyboardChoiceList Choices { get; private set; } = new KeyboardChoiceList();

        public static string FullFileName
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "keyboardchoices.json"); }
        }

        public static void Load()
        {
            Choices = new KeyboardChoiceList();
            if (File.Exists(FullFileName))
                Choices.Shown = JsonConvert.DeserializeObject<Dictionary<string, bool>>(File.ReadAllText(FullFileName)) ?? new Dictionary<string, bool>();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FullFileName));
            File.WriteAllText(FullFileName, JsonConvert.SerializeObject(Choices.Shown));
        }

        public class KeyboardChoiceList
        {
            public Dictionary<string, bool> Shown { get; set; } = new Dictionary<string, bool>();

            /// <summary>A field nobody chose for keeps the keyboard hidden.</summary>
            public bool IsShown(string appKey, string fieldName)
            {
                bool shown;
                return Shown.TryGetValue(appKey + "|" + fieldName, out shown) && shown;
            }

            public void Update(string appKey, string fieldName, bool shown)
            {
                Shown[appKey + "|" + fieldName] = shown;
                Save();
            }
        }
    }
}
