using Android.Content;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Takes the scan broadcasts of wedge-style scanners (DataWedge, Honeywell scan-to-intent,
    /// CipherLab, generic) and hands the decoded text to the activity it was made for.
    /// </summary>
    public class MotorolaScannerReceiver : BroadcastReceiver
    {
        private readonly ScannerActivity _activity;

        public MotorolaScannerReceiver(ScannerActivity activity)
        {
            _activity = activity;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            string data = null;
            switch (intent.Action)
            {
                case Scanner_Constants.OUR_INTENT_ACTION:
                    data = intent.GetStringExtra(Scanner_Constants.DATA_STRING_TAG);
                    break;
                case Scanner_Constants.HONEYWELL_SCAN:
                    data = intent.GetStringExtra(Scanner_Constants.HONEYWELL_SCAN_EXTRA);
                    break;
                case Scanner_Constants.CIPHERLAB_SOFTTRIGGERDATA:
                case Scanner_Constants.CIPHERLAB_TRIGGERSCAN:
                    data = intent.GetStringExtra(Scanner_Constants.CIPHERLAB_BCREADERDATA);
                    break;
                case Scanner_Constants.INTENT_CILICO_BARCODE:
                    data = intent.GetStringExtra("BARCODE");
                    break;
            }
            if (string.IsNullOrEmpty(data))
                return;

            // Home is the only activity: the scan goes into its active text box.
            if (_activity == ScannerActivity.Home)
                (MainActivity.InvokeActivity as MainActivity)?.SetTextIntoActiveTextbox(data);
        }
    }
}
