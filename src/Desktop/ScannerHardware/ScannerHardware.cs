using System;
using Android.Graphics;
using Com.Cognex.Mobile.Barcode.Sdk;

namespace ScannerHardware
{
    public enum ScannerType
    {
        None,
        DataMan
    }

    /// <summary>
    /// The app's view of the attached external reader: the reader device, what kind it is, its
    /// name as it reported it, and whether scans carry the reader's image.
    /// </summary>
    public static class ScannerHardware
    {
        public static ReaderDevice ReaderDevice { get; set; }

        public static ScannerType ScannerType { get; set; } = ScannerType.None;

        public static string ScannerName { get; set; }

        public static bool IncludeBarcodeImage { get; set; }

        public static event EventHandler<BarcodeMessageEventArgs> ScannerStateChange;

        public static void ScannerStateChanged(BarcodeMessageEventArgs e)
        {
            ScannerStateChange?.Invoke(null, e);
        }

        /// <summary>
        /// Meant to draw the reader's SVG overlay onto its image; there is no SVG renderer here,
        /// so the image comes back without the overlay.
        /// </summary>
        public static Bitmap RenderSvg(string svg, Bitmap image)
        {
            return image;
        }
    }

    public class BarcodeMessageEventArgs : EventArgs
    {
        public BarcodeMessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public class ScannerBatteryInfo : EventArgs
    {
        public ScannerBatteryInfo(int percent, int voltage, bool charging, string scannerName, bool isPistol = false)
        {
            Percent = percent;
            Voltage = voltage;
            Charging = charging;
            ScannerName = scannerName;
            IsPistol = isPistol;
        }

        public int Percent { get; }

        public int Voltage { get; }

        public bool Charging { get; }

        public string ScannerName { get; }

        public bool IsPistol { get; }
    }
}
