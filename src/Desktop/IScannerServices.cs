/*
 * Collects the Android broadcast intent action names and extra keys used to receive scanned data
 * from several scanner services, plus the app's own scan and receiver actions. These values are
 * identifiers fixed outside this code, so changing one makes it name a different action or key.
 */
namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Home is the only member, matching decodeActionHome below.
    /// </summary>
    public enum ScannerActivity
    {
        Home,
    }
    public static class Scanner_Constants
    {
        /// <summary>
        /// Extra keys that share one namespace prefix; the MSR keys come one per track, each with a
        /// matching status key.
        /// </summary>
        public const string SOURCE_TAG = "com.motorolasolutions.emdk.datawedge.source";
        public const string LABEL_TYPE_TAG = "com.motorolasolutions.emdk.datawedge.label_type";
        public const string DECODE_DATA_TAG = "com.motorolasolutions.emdk.datawedge.decode_data";
        public const string DATA_STRING_TAG = "com.motorolasolutions.emdk.datawedge.data_string";
        public const string MSR_DATA_TAG = "com.motorolasolutions.emdk.datawedge.msr_data";
        public const string MSR_TRACK1_TAG = "com.motorolasolutions.emdk.datawedge.msr_track1";
        public const string MSR_TRACK2_TAG = "com.motorolasolutions.emdk.datawedge.msr_track2";
        public const string MSR_TRACK3_TAG = "com.motorolasolutions.emdk.datawedge.msr_track3";
        public const string MSR_TRACK1_STATUS_TAG = "com.motorolasolutions.emdk.datawedge.msr_track1_status";
        public const string MSR_TRACK2_STATUS_TAG = "com.motorolasolutions.emdk.datawedge.msr_track2_status";
        public const string MSR_TRACK3_STATUS_TAG = "com.motorolasolutions.emdk.datawedge.msr_track3_status";
        /// <summary>
        /// Action and extra key for a software scan trigger; the three DWAPI values are bare
        /// command words, not namespaced.
        /// </summary>
        public const string ACTION_SOFTSCANTRIGGER = "com.motorolasolutions.emdk.datawedge.api.ACTION_SOFTSCANTRIGGER";
        public const string EXTRA_PARAM = "com.motorolasolutions.emdk.datawedge.api.EXTRA_PARAMETER";
        public const string DWAPI_START_SCANNING = "START_SCANNING";
        public const string DWAPI_STOP_SCANNING = "STOP_SCANNING";
        public const string DWAPI_TOGGLE_SCANNING = "TOGGLE_SCANNING";

        /// <summary>
        /// Actions in the app's own namespace, unlike the scanner-defined ones around them.
        /// </summary>
        public const string OUR_INTENT_ACTION = "com.evtetro.SCAN";

        public const string decodeActionHome = "com.evtetro.receiver.DECODE_HOME";

        public const string extraData = "com.evtetro.receiver.EXTRA_PARAMETER";

        public const string SCANNER_AVAILABLE = "com.evtetro.receiver.AVAILABLE";

        /// <summary>
        /// Names for enumerating scanners and the key under which the list comes back.
        /// </summary>
        public const string ENUMERATED_LIST = "com.motorolasolutions.emdk.datawedge.api.ACTION_ENUMERATEDSCANNERLIST";
        public const string ENUMERATE_SCANNERS = "com.motorolasolutions.emdk.datawedge.api.ACTION_ENUMERATESCANNERS";
        public const string KEY_ENUMERATEDSCANNERLIST = "DataWedgeAPI_KEY_ENUMERATEDSCANNERLIST";

        /// <summary>
        /// Actions and keys for other scanner services; the last two are short key names, not
        /// namespaced actions.
        /// </summary>
        public const string INTENT_CILICO_BARCODE = "com.barcode.sendBroadcast";
        public const string HONEYWELL_SCAN = "com.honeywell.scantointent.intent.action.SCAN_ACTION";
        public const string HONEYWELL_SCAN_EXTRA = "com.honeywell.scantointent.intent.extra.DATA";
        public const string CIPHERLAB_SOFTTRIGGERDATA = "com.cipherlab.barcodebaseapi.SOFTTRIGGER_DATA";
        public const string CIPHERLAB_TRIGGERSCAN = "com.cipherlab.barcodebaseapi.PASS_DATA_2_APP";
        public const string CIPHERLAB_BCREADERDATA = "Decoder_Data";
        public const string CIPHERLAB_READERSERVICECONNECTED = "SERVICE_CONNECTED";
    }
}
