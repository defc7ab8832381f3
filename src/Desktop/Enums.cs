/*
 * Declares app-wide event delegate types, along with enums for dialog results, compression
 * direction, application mode and binding scope.
 */
using System;
using Evtetro.WMS;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Services;
using Evtetro.WMS.Desktop.Views;
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop
{
    public delegate void ActionButtonClick(Object sender, EventArgs args);

    public delegate void EnterPressedEventDelegate(object o, EventArgs e);

    public delegate void TextBoxChangedDelegate(Object sender, EventArgs args);

    public delegate void TextBoxProceed(Object sender, EventArgs args);

    public delegate void DoAction();
    public enum DialogResult
    {
        None,
        OK,
        Cancel,
        Abort,
        Retry,
        Ignore,
        Yes,
        No
    }

    public delegate void SoftwareVersionUpdateAvailableEvent(object o, CheckForNewVersionAsyncCompletedArgs e);
    public delegate void SyncTimeEvent(object sender, SyncTimeEventArgs e);
    /// <summary>
    /// Stored as a 16-bit value: 1 and 2 are the single directions and 3 is both combined. The
    /// alias names share those values, so two aliases of one value cannot both be case labels in a
    /// switch, and turning a value back into text may give any of its names.
    /// </summary>
    public enum CompressionRequestMode : Int16
    {
        None,
        OutgoingPackages = 1,
        IncommingPackages = 2,
        BothWays = 3,
        // Names callers use for the same modes.
        Json = None,
        Never = None,
        Light = None,
        Gzip = IncommingPackages,
        GZipedString = IncommingPackages,
        GzipJson = IncommingPackages,
        Compress = IncommingPackages,
        Automatic = IncommingPackages,
        WiFi = IncommingPackages,
        Batch = IncommingPackages,
        Always = BothWays,
        Both = BothWays,
        BothComressionDecompression = BothWays
    }
    public enum ApplicationMode
    {
        All,
        OneByOne,
        ShowValues,
        Offline
    }

    /// <summary>
    /// This is a separate type from the identically named enum in Evtetro.WMS.Sync.Helpers.
    /// Converting between them needs a cast.
    /// </summary>
    public enum BindingServiceScopeEnum
    {
        Code,
        Details,
        Optional2,
        Optional3,
        /// <summary>
        /// None is 4, which has no member in the Sync.Helpers enum; cast across, it becomes an
        /// undefined value there.
        /// </summary>
        None,
        /// <summary>
        /// Skus is 0, the same value as Code.
        /// </summary>
        Skus = Code
    }
}
