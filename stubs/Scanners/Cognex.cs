// Stands in for the Cognex SDK bindings (Com.Cognex.Mobile.Barcode.Sdk, Com.Cognex.Dataman.Sdk): no reader is attached, so it holds its settings and raises nothing.
using Android.Content;

namespace Com.Cognex.Dataman.Sdk
{
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting,
    }

    public class DataManSystem : Java.Lang.Object
    {
        public interface IOnResponseReceivedListener : Android.Runtime.IJavaObject
        {
            void OnResponseReceived(DataManSystem dataManSystem, DmccResponse response);
        }

        /// <summary>
        /// All three overloads drop the command and never call a listener, while the SDK sends the
        /// command to the reader and delivers its response to the listener.
        /// </summary>
        public void SendCommand(string command)
        {
        }

        public void SendCommand(string command, IOnResponseReceivedListener listener)
        {
        }

        public void SendCommand(string command, byte[] data, int timeout, bool waitForResponse, IOnResponseReceivedListener listener)
        {
        }
    }

    public class DmccResponse : Java.Lang.Object
    {
        public DmccResponse(string payLoad)
        {
            PayLoad = payLoad;
        }

        public string PayLoad { get; }
    }
}

namespace Com.Cognex.Mobile.Barcode.Sdk
{
    using Com.Cognex.Dataman.Sdk;

    public class ReaderDevice : Java.Lang.Object
    {
        IReaderDeviceListener listener;
        bool imageEnabled;
        bool imageGraphicsEnabled;
        bool listeningForAvailability;

        ReaderDevice(Context context)
        {
        }

        public enum Availability
        {
            Unknown,
            Available,
            Unavailable,
        }

        public interface IReaderDeviceListener : Android.Runtime.IJavaObject
        {
            void OnAvailabilityChanged(ReaderDevice reader);
            void OnConnectionStateChanged(ReaderDevice reader);
            void OnReadResultReceived(ReaderDevice reader, ReadResults results);
        }

        public interface IOnConnectionCompletedListener : Android.Runtime.IJavaObject
        {
            void OnConnectionCompleted(ReaderDevice reader, Java.Lang.Throwable error);
        }

        public static ReaderDevice GetMXDevice(Context context) => new ReaderDevice(context);

        public ConnectionState ConnectionState => ConnectionState.Disconnected;

        public DataManSystem DataManSystem { get; } = new DataManSystem();

        /// <summary>
        /// This stub always reports Unavailable and never raises OnAvailabilityChanged, whether or
        /// not listening has been started.
        /// </summary>
        public Availability GetAvailability() => Availability.Unavailable;

        public void StartAvailabilityListening() => listeningForAvailability = true;

        public void StopAvailabilityListening() => listeningForAvailability = false;

        public void SetReaderDeviceListener(IReaderDeviceListener listener) => this.listener = listener;

        public void EnableImage(bool enable) => imageEnabled = enable;

        public void EnableImageGraphics(bool enable) => imageGraphicsEnabled = enable;

        /// <summary>
        /// The reader never connects and the listener is never called, while the SDK reports the
        /// outcome through OnConnectionCompleted.
        /// </summary>
        public void Connect(IOnConnectionCompletedListener listener)
        {
        }

        public void Disconnect()
        {
        }
    }

    public class ReadResults : Java.Lang.Object
    {
        readonly ReadResult[] results;

        public ReadResults(params ReadResult[] results)
        {
            this.results = results;
        }

        public int Count => results.Length;

        public ReadResult GetResultAt(int index) => results[index];
    }

    public class ReadResult : Java.Lang.Object
    {
        public bool IsGoodRead { get; set; }

        public string ReadString { get; set; }

        public Android.Graphics.Bitmap Image { get; set; }

        public string ImageGraphics { get; set; }
    }
}
