/*
 * A settings object assigned here becomes Current, so later Default and Save calls act on it.
 */
using Evtetro.Common;

namespace Evtetro.WMS.Desktop
{
    public static class GlobalProgramSettings
    {
        public static ClsSettings Settings
        {
            get { return Evtetro.Common.GlobalProgramSettings.Settings.Current; }
            set { Evtetro.Common.GlobalProgramSettings.Settings.Current = value; }
        }
    }
}
