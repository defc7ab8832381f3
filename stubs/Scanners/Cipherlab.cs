// Stands in for the CipherLab barcode SDK binding (Com.Cipherlab.Barcode.*): holds the reader settings and raises nothing.
using Android.Content;

namespace Com.Cipherlab.Barcode
{
    using Com.Cipherlab.Barcode.Decoderparams;

    public class ReaderManager : Java.Lang.Object
    {
        readonly ReaderOutputConfiguration outputConfiguration = new ReaderOutputConfiguration();
        readonly NotificationParams notificationParams = new NotificationParams();

        ReaderManager()
        {
        }

        public static ReaderManager InitInstance(Context context) => new ReaderManager();

        public void Get_ReaderOutputConfiguration(ReaderOutputConfiguration configuration)
        {
            configuration.EnableKeyboardEmulation = outputConfiguration.EnableKeyboardEmulation;
            configuration.AutoEnterWay = outputConfiguration.AutoEnterWay;
        }

        public void Set_ReaderOutputConfiguration(ReaderOutputConfiguration configuration)
        {
            outputConfiguration.EnableKeyboardEmulation = configuration.EnableKeyboardEmulation;
            outputConfiguration.AutoEnterWay = configuration.AutoEnterWay;
        }

        public void Get_NotificationParams(NotificationParams parameters)
        {
            parameters.ReaderBeep = notificationParams.ReaderBeep;
        }

        public void Set_NotificationParams(NotificationParams parameters)
        {
            notificationParams.ReaderBeep = parameters.ReaderBeep;
        }

        public void Release()
        {
        }
    }
}

namespace Com.Cipherlab.Barcode.Decoder
{
    /// <summary>
    /// Each of these enums holds only the one value shown, while the SDK's enums also have values
    /// for other beeps, keyboard emulation modes and enter ways.
    /// </summary>
    public enum BeepType
    {
        Default,
    }

    public enum KeyboardEmulationType
    {
        None,
    }

    public enum OutputEnterWay
    {
        Disable,
    }
}

namespace Com.Cipherlab.Barcode.Decoderparams
{
    using Com.Cipherlab.Barcode.Decoder;

    public class ReaderOutputConfiguration : Java.Lang.Object
    {
        public KeyboardEmulationType EnableKeyboardEmulation { get; set; }

        public OutputEnterWay AutoEnterWay { get; set; }
    }

    public class NotificationParams : Java.Lang.Object
    {
        public BeepType ReaderBeep { get; set; }
    }
}
