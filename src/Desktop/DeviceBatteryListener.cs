using System.Linq;
using Com.Cognex.Dataman.Sdk;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Receives the reader's answer to "GET BATTERY.INFO" (the level in percent, then the
    /// voltage, then whether it charges) and reports it to the app as the reader's battery, or
    /// as the pistol grip's battery for the second one.
    /// </summary>
    public class DeviceBatteryListener : Java.Lang.Object, DataManSystem.IOnResponseReceivedListener
    {
        private readonly MainActivity _activity;
        private readonly bool _isPistol;

        public DeviceBatteryListener(MainActivity activity, bool isPistol)
        {
            _activity = activity;
            _isPistol = isPistol;
        }

        public void OnResponseReceived(DataManSystem dataManSystem, DmccResponse response)
        {
            var parts = (response?.PayLoad ?? string.Empty).Split(new[] { ' ', ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            int percent = 0, voltage = 0;
            if (parts.Length > 0)
                int.TryParse(parts[0], out percent);
            if (parts.Length > 1)
                int.TryParse(parts[1], out voltage);
            bool charging = parts.Skip(2).Any(p => p == "1" || p.ToLower() == "charging" || p.ToLower() == "true");
            MainActivity.MainApp.BatteryInfoHandler(_activity, new ScannerHardware.ScannerBatteryInfo(percent, voltage, charging,
                ScannerHardware.ScannerHardware.ScannerName, _isPistol));
        }
    }
}
