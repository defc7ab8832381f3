using System;
using System.IO;
using System.Xml.Serialization;

namespace Evtetro.Common
{
    /// <summary>
    /// Program settings kept in settings.xml in the app's documents folder.
    /// </summary>
    public class ClsSettings
    {
        public class SettingValues
        {
            public string Server { get; set; } = string.Empty;
            public string Port { get; set; } = "50000";
            /// <summary>Address the Settings server search sends its probe to.</summary>
            public string BroadcastAddress { get; set; } = "255.255.255.255";
            /// <summary>Host of the demo account's server (Settings, Demo Account).</summary>
            public string DemoServer { get; set; } = "DEMO-SERVER.EXAMPLE";
            public bool DemoMode { get; set; }
            public bool AlwaysShowKeyboard { get; set; }
            public bool ShowKeyboard { get; set; }
            public bool EnableLogging { get; set; }
            public bool EnableDeviceLogging { get; set; }
            public bool UseWhiteTheme { get; set; }
            public bool ShowTrueUOM { get; set; }
            public bool DisableSignalR { get; set; }
        }

        public SettingValues Default { get; set; } = new SettingValues();

        [XmlIgnore]
        public string FullFileName
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "settings.xml"); }
        }

        public static ClsSettings Load()
        {
            var settings = new ClsSettings();
            if (File.Exists(settings.FullFileName))
            {
                using (var reader = new StreamReader(settings.FullFileName))
                {
                    settings = (ClsSettings)new XmlSerializer(typeof(ClsSettings)).Deserialize(reader);
                }
            }
            return settings;
        }

        /// <summary>
        /// Writes to fileName, or to FullFileName when it is empty.
        /// </summary>
        public void Save(string fileName = "")
        {
            var path = string.IsNullOrEmpty(fileName) ? FullFileName : fileName;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var writer = new StreamWriter(path, false))
            {
                new XmlSerializer(typeof(ClsSettings)).Serialize(writer, this);
            }
        }
    }
}

namespace Evtetro.Common.GlobalProgramSettings
{
    /// <summary>
    /// The settings the program runs with; Evtetro.WMS.Desktop.GlobalProgramSettings.Settings
    /// reads and replaces the same instance.
    /// </summary>
    public static class Settings
    {
        internal static ClsSettings Current = ClsSettings.Load();

        public static ClsSettings.SettingValues Default
        {
            get { return Current.Default; }
        }

        public static string FullFileName
        {
            get { return Current.FullFileName; }
        }

        public static void Save(string fileName = "")
        {
            Current.Save(fileName);
        }
    }
}
