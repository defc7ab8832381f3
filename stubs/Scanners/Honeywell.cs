// Stands in for the Honeywell AIDC SDK binding (Com.Honeywell.Aidc): a reader whose scans come from Scan(data).
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Com.Honeywell.Aidc
{
    public sealed class AidcManager : Java.Lang.Object
    {
        readonly List<BarcodeReader> readers = new List<BarcodeReader>();

        AidcManager()
        {
        }

        public interface ICreatedCallback : Android.Runtime.IJavaObject
        {
            void OnCreated(AidcManager manager);
        }

        // The manager is handed to the callback later, on the main thread, once the service is bound.
        public static void Create(Context context, ICreatedCallback callback)
        {
            MainLooper.Post(() => callback.OnCreated(new AidcManager()));
        }

        public BarcodeReader CreateBarcodeReader()
        {
            var reader = new BarcodeReader();
            readers.Add(reader);
            return reader;
        }

        public void Close()
        {
            foreach (var reader in readers)
                reader.Close();
            readers.Clear();
        }
    }

    public sealed class BarcodeReader : Java.Lang.Object
    {
        static readonly List<BarcodeReader> openReaders = new List<BarcodeReader>();
        readonly List<IBarcodeListener> listeners = new List<IBarcodeListener>();
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        bool claimed;

        internal BarcodeReader()
        {
            lock (openReaders)
                openReaders.Add(this);
        }

        public interface IBarcodeListener : Android.Runtime.IJavaObject
        {
            void OnBarcodeEvent(BarcodeReadEvent e);
            void OnFailureEvent(BarcodeFailureEvent e);
        }

        public void AddBarcodeListener(IBarcodeListener listener) => listeners.Add(listener);

        public void RemoveBarcodeListener(IBarcodeListener listener) => listeners.Remove(listener);

        public void SetProperty(string name, string value) => properties[name] = value;

        public void SetProperties(IDictionary<string, Java.Lang.Object> values)
        {
            foreach (var value in values)
                properties[value.Key] = value.Value;
        }

        /// <summary>
        /// Claiming here only sets a flag and never fails, unlike the Honeywell SDK, whose claim
        /// throws ScannerUnavailableException when the scanner cannot be claimed.
        /// </summary>
        public void Claim() => claimed = true;

        public void Release() => claimed = false;

        public void Close()
        {
            claimed = false;
            lock (openReaders)
                openReaders.Remove(this);
        }

        // No imager here: a scan carries no picture.
        public Android.Graphics.Bitmap CaptureImage() => null;

        // A trigger pull that decodes data: the listeners of a claimed reader get the read event.
        public bool Scan(string data)
        {
            if (!claimed)
                return false;
            // This stub only raises read events and never calls OnFailureEvent, whereas the SDK
            // reports a failed decode to the listeners through it.
            var e = new BarcodeReadEvent(data);
            foreach (var listener in listeners.ToArray())
                listener.OnBarcodeEvent(e);
            return true;
        }

        // Scans on every open, claimed reader; false when none took it.
        public static bool ScanAll(string data)
        {
            BarcodeReader[] readers;
            lock (openReaders)
                readers = openReaders.ToArray();
            bool taken = false;
            foreach (var reader in readers)
                taken |= reader.Scan(data);
            return taken;
        }
    }

    public class BarcodeReadEvent : Java.Lang.Object
    {
        public BarcodeReadEvent(string barcodeData)
        {
            BarcodeData = barcodeData;
        }

        public string BarcodeData { get; }
    }

    public class BarcodeFailureEvent : Java.Lang.Object
    {
    }

    public class TriggerStateChangeEvent : Java.Lang.Object
    {
    }
}
