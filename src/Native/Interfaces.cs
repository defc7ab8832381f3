/*
 * Platform services that the shared code calls: device and app identity, image resizing, the
 * current session and setup persistence, and screen capture. ICurrentService pairs each Save with
 * a Load, for both the setup and the print configuration.
 */
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Native
{
    public interface IDeviceService
    {
        string DeviceId { get; }
        string DeviceIdNoName { get; }
        string DeviceName { get; }
        string PackageName { get; }
        string AppVersionName { get; }
        string AppVersionCode { get; }
        string OSVersion { get; }
        bool IsPad { get; }
        /// <summary>
        /// The only settable member here; ICurrentService exposes ConnectItVersion read-only,
        /// beside a numeric ConnectIT.
        /// </summary>
        string ConnectItVersion { get; set; }
        string Architecture { get; }
        string PLATFORM { get; }
        string AuthorizationToken { get; }

        bool HasModKey(string key);
    }

    public interface IPhotoResizer
    {
        /// <summary>
        /// Works on whole byte arrays, so the caller holds both the input and the resized image in
        /// memory.
        /// </summary>
        byte[] ResizeImage(byte[] imageData, float width, float height, int quality);
    }

    public interface ICurrentService
    {
        MFUser CurrentUser { get; set; }
        Warehouse CurrentWarehouse { get; set; }
        Company CurrentCompany { get; set; }
        string CurrentCompanyCode { get; }
        string SessionId { get; set; }
        string ConnectItVersion { get; }
        double ConnectIT { get; }
        string WebAddress { get; }

        bool HasModKey(string key);
        void SaveMFSetup(MFSetup setup);
        MFSetup LoadMFSetup();
        void SavePrintConfig(Lookup<PrintConfig> printConfig);
        Lookup<PrintConfig> LoadPrintConfig();

        /// <summary>
        /// Uses the Sync model's request record type, which ties this Native contract to the Sync
        /// namespace.
        /// </summary>
        System.Collections.Generic.List<Evtetro.WMS.Sync.Model.Record100SyncRequest> SyncHistory { get; set; }
        System.Collections.Generic.List<Company> Companies { get; }
    }

    public interface IScreenshotManager
    {
        Task<byte[]> CaptureAsync();
    }
}
