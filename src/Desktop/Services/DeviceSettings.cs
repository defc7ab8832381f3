/*
 * Holds the desktop client's session state as one process-wide object: the setup downloaded from
 * the server, the signed-in user and profile, the chosen company and source and destination
 * warehouses, the printer configuration and the device identity. The static properties read and
 * write fields of a single shared instance, and some setters also report the new company or
 * warehouse to `DesktopClient.Hub`. `GetMFSetup` fills the user, warehouse, company and profile
 * repositories from one server response and then raises `SetupCompleted`; most other members only
 * read what it stored. The class also derives and checks PBKDF2 password hashes and answers
 * whether named modification keys are switched on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading.Tasks;
using RestSharp;
using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Helpers;
using Evtetro.WMS.Desktop.Repositories;
using Evtetro.WMS.Native;
using XLabs.Ioc;

using Evtetro.Common.GlobalProgramSettings;
using HttpResponseMessage = System.Net.Http.HttpResponseMessage;
using System.Text;
using System.Resources;
using DefSetup = Evtetro.WMS.Sync.Model.DefSetup;

namespace Evtetro.WMS.Desktop.Services
{
    /// <summary>
    /// Every static property goes through `_instance`, so all callers share one copy of the session
    /// state.
    /// </summary>
    public class DeviceSettings
    {
        public DeviceSettings()
        {
        }

        public enum RefreshType
        {
        }

        #region Fields

        /// <summary>
        /// Created during static initialisation, before any static property can be read, so
        /// `Instance` is never null.
        /// </summary>
        private static readonly DeviceSettings _instance = new DeviceSettings();

        private static string _defaultWarehouseCode = string.Empty;

        private static string deviceName = null;

        private static readonly ItemInquiryService _itemInquiryService = new ItemInquiryService();
        /// <summary>
        /// Only a starting value: `DigitPattern` rebuilds this field from the current company each
        /// time it is read.
        /// </summary>
        private static string _digitPattern = "0.##";
        public static int DecimalsNumber = 4;

        #endregion

        #region Properties

        private MFSetup _setup = new MFSetup();
        private DefSetup _defSetup = new DefSetup();
        /// <summary>
        /// The user starts with an empty profile so profile checks have an object to read before
        /// any setup has loaded.
        /// </summary>
        private MFUser _user = new MFUser { MFProfile = new MFProfile() };
        private Company _currentCompany = new Company();
        /// <summary>
        /// Left null until `GetPrintConfig` runs; `PrinterConfig` hides that by handing out an
        /// empty configuration.
        /// </summary>
        private DataAccess.PrintConfig _printerConfig;
        private Warehouse _currentWarehouse = new Warehouse();
        private Warehouse _currentWarehouseTo = new Warehouse();
        private bool _currentCompanyUseMultiBin = false;
        private string _deviceId = "";
        private ModuleCode _batchModuleCode = new ModuleCode();

        public static DeviceSettings Instance
        {
            get { return _instance; }
        }

        public static DataAccess.PrintConfig PrinterConfig
        {
            get
            {
                // While no configuration has been loaded, each read returns a new empty
                // `PrintConfig` that is not stored back.
                return Instance._printerConfig ?? Instance._printerConfig ?? new DataAccess.PrintConfig();
            }
            set
            {
                Instance._printerConfig = value;
            }
        }

        public bool IsEnterprise
        {
            get
            {
                bool result = false;
                if(_setup != null)
                {
                    result = _setup.IsEnterprise;
                }
                return result;
            }
        }

        public static MFSetup Setup
        {
            get
            { return Instance._setup; }
            set
            { Instance._setup = value; }
        }

        public static DefSetup DefaultSetup
        {
            get
            { return Instance._defSetup; }
            set
            { Instance._defSetup = value; }
        }


        public static MFUser CurrentUser
        {
            get
            { return Instance._user; }
            set
            { Instance._user = value; }
        }

        public static string masUserID
        {
            get
            {
                return CurrentUser.UserCode;
            }
        }

        public static MFProfile CurrentProfile
        {
            get
            {
                // A missing profile gives a fresh empty `MFProfile` that is not stored, so changes
                // made to it are lost.
                if (CurrentUser == null || CurrentUser.MFProfile == null)
                {
                    return new MFProfile();
                }
                return CurrentUser.MFProfile;
            }
        }

        public static IList<Warehouse> UserWarehouses
        {
            get
            {
                // Always returns a new list and never null; it is empty when the user, profile,
                // warehouse list or company is missing.
                List<Warehouse> warehouses = new List<Warehouse>();
                if (CurrentUser != null && CurrentUser.MFProfile != null && CurrentUser.MFProfile.Warehouses != null && CurrentUser.MFProfile.Warehouses.Count > 0 && CurrentCompany != null)
                {
                    // Keeps only the profile warehouses of the current company, ordered by ERP
                    // code.
                    var warehouseList = CurrentUser.MFProfile.Warehouses.Where(w => w.CompanyERPCode == CurrentCompany.ERPCode).OrderBy(w => w.ERPCode).ToList();
                    if (warehouseList.Count > 0)
                    {
                        warehouses = warehouseList;
                    }
                }
                return warehouses;
            }
        }

        public static string UserWarehouseList
        {
            get
            {
                if (CurrentUser != null && CurrentUser.MFProfile != null && CurrentUser.MFProfile.Warehouses != null && CurrentUser.MFProfile.Warehouses.Count > 0)
                {
                    return CurrentUser.ProfileWarehouseList(CurrentCompanyCode);
                }
                // With no profile warehouses the result is two single-quote characters, not an
                // empty string.
                return "''";
            }
        }

        public static Company CurrentCompany
        {
            get
            {
                return Instance._currentCompany;
            }

            set
            {
                Instance._currentCompany = value;
                string companyCode = string.Empty;
                // `CompanyCode` is overwritten with `ERPCode` so both fields hold the same code
                // after assignment.
                if (Instance._currentCompany != null && Instance._currentCompany.ERPCode != null)
                {
                    Instance._currentCompany.CompanyCode = Instance._currentCompany.ERPCode;
                    companyCode = Instance._currentCompany.ERPCode;
                }
                // The hub hears the company's ERP code, or an empty string when the company or its
                // code is null.
                if (DesktopClient.Hub != null)
                {
                    DesktopClient.Hub.UpdateUserCompany(companyCode);
                }
            }
        }

        public static bool CurrentCompanyUseMultiBin
        {
            get { return Instance._currentCompanyUseMultiBin; }
            set { Instance._currentCompanyUseMultiBin = value; }
        }

        public static string CurrentCompanyCode
        {
            get
            {
                if (Instance._currentCompany != null)
                {
                    return Instance._currentCompany.ERPCode;
                }
                return "";
            }
        }

        public static Warehouse CurrentWarehouse
        {
            get
            {
                // Readers get a fresh empty `Warehouse` while the field is null, so they need not
                // check for null.
                return Instance._currentWarehouse ?? new Warehouse { };
            }

            set
            {
                // Whichever branch runs, the code sent to the hub is the new warehouse's ERP code,
                // or the empty string when `value` is null.
                string warehouseCode = string.Empty;
                Instance._currentWarehouse = value;
                if (value != null)
                {
                    if (Instance._currentWarehouse.ERPCode == null || (Instance._currentWarehouse.ERPCode != null && Instance._currentWarehouse.ERPCode != value.ERPCode))
                    {
                        CurrentWarehouseCode = warehouseCode = Instance._currentWarehouse.ERPCode;
                    }
                    else
                    {
                        warehouseCode = Instance._currentWarehouse.ERPCode;
                    }
                }
                if (DesktopClient.Hub != null)
                {
                    DesktopClient.Hub.UpdateUserActiveWarehouse(warehouseCode);
                }
            }
        }

        public static string DefaultWarehouseERPCode
        {
            get
            {
                // The user's default warehouse is accepted only when the profile also lists it for
                // the current company; otherwise the result is empty. Assignments are ignored.
                string warehouseCode = CurrentUser.DefaultWarehouseCode;
                var whListItem = CurrentProfile.Warehouses.FirstOrDefault(w => w.CompanyERPCode == CurrentCompanyCode && w.ERPCode == warehouseCode);
                if (whListItem != null)
                {
                    return warehouseCode;
                }
                return string.Empty;
            }

            set
            {
            }
        }

        public static Warehouse CurrentWarehouseTo
        {
            get
            {
                return Instance._currentWarehouseTo;
            }

            set
            {
                // A null assignment is replaced by an empty `Warehouse`, so `CurrentWarehouseTo`
                // is not left null after a set. Unlike `CurrentWarehouse`, this setter does not
                // notify the hub.
                if (value != null)
                {
                    Instance._currentWarehouseTo = value;
                    if (Instance._currentWarehouseTo.ERPCode == null || (Instance._currentWarehouseTo.ERPCode != null && Instance._currentWarehouseTo.ERPCode != value.ERPCode))
                    {
                        CurrentWarehouseToCode = Instance._currentWarehouseTo.ERPCode;
                    }
                }
                else
                {
                    Instance._currentWarehouseTo = new Warehouse();
                }
            }
        }

        public static string CurrentWarehouseCode
        {
            get
            {
                if (Instance._currentWarehouse == null)
                {
                    return string.Empty;
                }
                return Instance._currentWarehouse.ERPCode;
            }

            set
            {
                string newWarehouseCode = value;
                // Null codes are ignored. A lookup runs only when no warehouse is selected, its
                // code is empty, it differs from the new code, or it belongs to another company.
                if (value != null)
                {
                    if ((Instance._currentWarehouse == null)
                            || (string.IsNullOrEmpty(Instance._currentWarehouse.ERPCode))
                            || ((Instance._currentWarehouse.ERPCode != null && Instance._currentWarehouse.ERPCode != value)
                            || (Instance._currentCompany.ERPCode != Instance._currentWarehouse.CompanyCode)))
                    {
                        // The code is resolved against `UserWarehouses`, so a code the user's
                        // profile does not grant for the current company clears the selection
                        // through `CurrentWarehouse = null`. That assignment also reports an empty
                        // code to the hub.
                        if (UserWarehouses.Count > 0)
                        {
                            var whItem = UserWarehouses.FirstOrDefault(w => w.ERPCode == newWarehouseCode && w.CompanyERPCode == CurrentCompany.ERPCode);
                            if (whItem != null)
                            {
                                // Going through the `CurrentWarehouse` setter rather than the
                                // field is what reports the new warehouse to the hub.
                                CurrentWarehouse = whItem;
                                return;
                            }
                            else
                            {
                                CurrentWarehouse = null;
                                var warehouse = WarehouseRepository.Items.Any(w => w.ERPCode == newWarehouseCode && w.CompanyCode == CurrentCompany.ERPCode);
                                // maybe user needs to change companies
                                return;
                            }
                        }
                        else
                        {
                            Console.WriteLine("There are no warehouses available for selection.");
                            // The message box call is not awaited, so the setter returns while the
                            // message is still showing.
                            DesktopClient.ShowMessageBoxAsync("Warehouses Missing", "There are no warehouses available for selection.");
                        }
                    }
                }
            }
        }

        public static string CurrentWarehouseToCode
        {
            get
            {
                return Instance._currentWarehouseTo.ERPCode;
            }

            set
            {
                if (value != null)
                {
                    try
                    {
                        // Same checks as `CurrentWarehouseCode`. A code that is not among the
                        // user's warehouses for the current company leaves the destination
                        // unchanged, with no message.
                        if (Instance._currentWarehouseTo == null
                               || Instance._currentWarehouseTo.ERPCode == null
                               || ((Instance._currentWarehouseTo.ERPCode != null && Instance._currentWarehouseTo.ERPCode != value)
                               || (Instance._currentCompany.ERPCode != Instance._currentWarehouseTo.CompanyCode)))
                        {
                            if (UserWarehouses.Count > 0)
                            {
                                var whItem = UserWarehouses.FirstOrDefault(w => w.ERPCode == value && w.CompanyERPCode == CurrentCompany.ERPCode);
                                if (whItem != null)
                                {
                                    CurrentWarehouseTo = whItem;
                                }
                            }
                            else
                            {
                                Console.WriteLine("There are no warehouses available for selection.");
                                DesktopClient.ShowMessageBoxAsync("Warehouses Missing", "There are no warehouses available for selection.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Warehouse Error", ex.Message);
                        DesktopClient.ShowMessageBoxAsync("Warehouse Error", ex.Message);
                    }
                }
            }
        }

        public static string DeviceId
        {
            get
            {
                // Demo mode replaces the real identifier with a fixed one, so portal lookups in
                // `DeviceName` use that value.
                if (DesktopClient.DemoMode)
                {
                    return "0011AABB22CC";
                }
                return Instance._deviceId;
            }
            set { Instance._deviceId = value; }
        }

        public static string DeviceName
        {
            get
            {
                // A name, once found, is cached in the static field for the rest of the process. A
                // failed lookup is not cached, so it is tried again on every read.
                if (deviceName == null)
                {
                    // Matches by prefix, so any portal device whose key starts with this device's
                    // id counts; the first one found wins.
                    var portalDevice = Setup.Devices.FirstOrDefault(d => d.DeviceKey.StartsWith(DeviceId));
                    if (portalDevice != null)
                    {
                        deviceName = portalDevice.DeviceName;
                    }
                }
                // Without a portal entry the device id itself is used as the display name.
                return deviceName ?? DeviceId;
            }
        }

        public static ItemInquiryService ItemInquiryService
        {
            get { return _itemInquiryService; }
        }

        public static string DigitPattern
        {
            get
            {
                // Rebuilt on each read from the current company. For example, 3 decimal places
                // give `0.###`, and 0 gives `0.` with no `#`.
                _digitPattern = "0.";
                int qty = CurrentCompany.NumberOfDecimalPlacesInQty;
                for (int i = 0; i < qty; i++)
                {
                    _digitPattern += "#";
                }
                return _digitPattern;
            }
        }

        public static ModuleCode BatchModuleCode => Instance._batchModuleCode;

        #endregion

        public static string CreateImageAddress(string imageFile)
        {
            // Returns null instead of an address when there is no file name or no web address is
            // configured.
            if (string.IsNullOrEmpty(imageFile) || Instance._defSetup.WebAddress == null)
            {
                return null;
            }
            // Produces `{WebAddress}/api/item/{CompanyCode}/GetImage/{imageFile}` from the default
            // setup.
            return string.Format("{0}/api/item/{1}/GetImage/{2}", Instance._defSetup.WebAddress, Instance._defSetup.CompanyCode, imageFile);
        }

        #region Events
        //For old server response
        public static event EventHandler<SetupCompletedEventArgs> SetupCompleted;
        #endregion

        /// <summary>
        /// A plain flag, not a lock. It only makes overlapping `GetMFSetup` calls return early, and
        /// it is cleared on every path that ends the load.
        /// </summary>
        private static bool setupIsBusy = false;
        public static bool SetupIsBusy { get { return setupIsBusy; } }
        /// <summary>
        /// Get MFSetup to return user profile, company and warehouse data for the MF user.
        /// </summary>
        /// <param name="warnUser">Flag to warn user or be silent.</param>
        /// <param name="timeout">The time to allow for the call.</param>
        /// <returns></returns>
        public static async Task<bool> GetMFSetup(bool warnUser = true, int timeout = 90 * 1000, bool forceReload = false)
        {
            // Runs before the busy check, so the device info is posted even when the call then
            // returns early.
            UpdatePortalDeviceInfo();
            // While a load is running, another call returns true at once without waiting for it,
            // unless `forceReload` is set.
            if (setupIsBusy && !forceReload)
            {
                return true;
            }
            DesktopClient.CheckForServer.RaiseMessage(false, "searching");
            setupIsBusy = true;
            DesktopClient.CompanyDataLoaded = false;
            bool bResult = false;

            var stopwatch = Stopwatch.StartNew();
            var setupService = new MFSetupService();
            var setup = await setupService.GetMFSetupAsync(timeout, forceReload);
            stopwatch.Stop();
            LogWriterClass.WriteLog("GetMFSetup", string.Format("Time to getGetMFSetup: {0}ms", stopwatch.ElapsedMilliseconds));

            // A response counts as valid only when it carries a customer id above zero.
            if (setup != null && setup.CustomerId > 0)
            {
                DesktopClient.CheckForServer.RaiseMessage(false, "connected");
                DesktopClient.CompanyDataLoaded = true;
                // `ToList` forces the projection to run. `ID` keeps the user code as sent, before
                // the code, name and company code are upper-cased.
                var users = setup.Users.Select(c =>
                {
                    c.ID = c.UserCode;
                    c.CompanyCode = c.DefaultCompanyCode.ToUpper();
                    c.UserCode = c.UserCode.ToUpper();
                    c.Name = c.Name.ToUpper();
                    return c;
                }).ToList();
                // Only users whose profile lists at least one warehouse are kept.
                UserRepository.Items = setup.Users.Where(u => u.MFProfile != null && u.MFProfile.Warehouses != null && u.MFProfile.Warehouses.Count > 0).ToList();

                var companies = setup.Warehouses.Select(c =>
                {
                    c.CompanyCode = c.CompanyERPCode;
                    // Warehouse ids combine the warehouse and company codes, for example `W1||C1`,
                    // so the same warehouse code can appear under different companies.
                    c.ID = string.Format("{0}||{1}", c.ERPCode, c.CompanyERPCode);
                    return c;
                }).ToList();
                WarehouseRepository.Items = setup.Warehouses;

                if (setup.Modifications != null && (setup.Modifications.Any()))
                {
                    foreach (MFUser item1 in UserRepository.Items)
                    {
                        item1.CompanyModifications = setup.Modifications;
                    }
                    // `Aggregate` with no seed needs at least one item, which the `Any()` check
                    // above ensures; the key names are logged one per line.
                    var tempmods = setup.Modifications.Select(w => w.KeyName).Aggregate((w, j) => w + "\n" + j);
                    LogWriterClass.WriteErrorLog("NOT an ERROR -GetMFSetup", tempmods);
                }
                // Replaces each profile's warehouse entries with the matching repository objects
                // and drops those with no match. A failure for one user is logged, and the loop
                // goes on to the others.
                foreach (MFUser user in UserRepository.Items)
                {
                    try
                    {
                        var whList = new List<Warehouse>();
                        foreach (var pwh in user.MFProfile.Warehouses)
                        {
                            var userWh = WarehouseRepository.Items.FirstOrDefault(w => w.CompanyERPCode == pwh.CompanyERPCode && w.ERPCode == pwh.ERPCode);
                            if (userWh != null)
                            {
                                whList.Add(userWh);
                            }
                        }
                        user.MFProfile.Warehouses = whList;
                    }
                    catch (Exception ex)
                    {
                        LogWriterClass.WriteErrorLog("GetMFSetup", ex, ExtensionMethod.NullToEmptyString(user.UserCode));
                    }
                }
                // Sending the users to the hub runs in the background and is not awaited, so setup
                // continues without waiting for it.
                Task.Run(() =>
                {
                    if (DesktopClient.Hub != null && UserRepository.Items.Count > 0)
                    {
                        DesktopClient.Hub.AddMFUsers(UserRepository.Items);
                    }
                });
                var companiesList = setup.Companies.Select(c =>
                {
                    c.CompanyCode = c.ERPCode;
                    c.ID = c.ERPCode;
                    return c;
                }).ToList();
                CompanyRepository.Items = setup.Companies;

                // Batch settings are cleared on each successful load.
                BatchSettingsRepository.Items = new List<BatchNumber>();
                // Profiles are collected from the filtered users only, so profiles of users
                // without warehouses never reach `ProfileRepository`.
                var profiles = UserRepository.Items.Where(u => u.ProfileId >= 0).Select(u => u.MFProfile).ToList();
                var realPFList = profiles.Select(p =>
                    {
                        p.ID = p.ProfileId;
                        var companiesList2 = p.Companies.Select(c =>
                        {
                            c.CompanyCode = c.ERPCode;
                            c.ID = string.Format("{0}||{1}", c.ERPCode, c.ERPCode);
                            return c;
                        }).ToList();
                        return p;
                }).ToList();
                ProfileRepository.Items = profiles;

                // A response with no users and an error text ends the call with false. The error
                // is shown only in live mode, and `SetupCompleted` is not raised on this path.
                if (setup.Users.Count == 0 && !string.IsNullOrEmpty(setup.ErrorDescription))
                {
                    if (DesktopClient.AppHeaderModel.IsLiveMode)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Server Error", string.Format("The server reported this message when trying to get the company data:\n{0}", setup.ErrorDescription));
                    }
                    setupIsBusy = false;
                    return false;
                }

                // The server's logging flag is saved to local settings and applied to tracing
                // before the new setup replaces the old one.
                Settings.Default.EnableLogging = setup.EnableLogging;
                Settings.Save("");
                DesktopClient.ConfigTracer(Settings.Default.EnableLogging);
                Instance._setup = setup;
                // Only live mode keeps a copy of the setup through `ICurrentService`.
                if (DesktopClient.AppHeaderModel.IsLiveMode)
                {
                    Resolver.Resolve<ICurrentService>()
                    .SaveMFSetup(setup);
                }

                bResult = true;

                // Runs in the background without being awaited; `TriggerConnectItSettings` itself
                // decides whether the server version needs it.
                Task.Run(() => TriggerConnectItSettings());
            }
            else
            {
                // Outside live mode, an already loaded setup is kept, and the call reports success
                // without showing a warning or raising the event.
                if (!DesktopClient.AppHeaderModel.IsLiveMode && !Setup.IsEmpty)
                {
                    setupIsBusy = false;
                    return true;
                }
                if (setup != null)
                {
                    Setup.ErrorDescription = setup.ErrorDescription;
                }
                // The whole response replaces the stored setup only when it carries a message for
                // the user; otherwise only the error text is copied.
                if (setup != null && !string.IsNullOrEmpty(setup.MessageForUser))
                {
                    Setup = setup;
                }
                DesktopClient.CompanyDataLoaded = false;
                if (warnUser)
                {
                    await DesktopClient.ShowMessageBoxAsync("Server Error", string.Format("Cannot reach the server at {0}:{1}\nPlease confirm server settings and the ConnectIt server is online, then try again.", DefaultSetup.WebAddress, DefaultSetup.Port));
                }
            }

            // The handler list is captured before the flag is cleared, so handlers that start
            // another load are not turned away as busy.
            var completedEvent = SetupCompleted;
            setupIsBusy = false;
            if (completedEvent != null)
            {
                var args = new SetupCompletedEventArgs();
                args.result = bResult;
                args.dontwarn = !warnUser;
                completedEvent(null, args);
            }
            return bResult;
        }

        /// <summary>
        /// Send to portal the warehouse app version and platform
        /// </summary>
        public static void UpdatePortalDeviceInfo()
        {
            // Does nothing outside live mode. The post runs in the background, and its result and
            // errors are not observed.
            if (!DesktopClient.AppHeaderModel.IsLiveMode) { return; }
            Task.Run(async () =>
            {
                DevicePortalInfo deviceInfo = new DevicePortalInfo { DeviceKey = DeviceId, Manufacturing100Version = Application.ProductVersion + " (Shop Floor)" };
                deviceInfo.OS = ExtensionMethod.NullToEmptyString(DeviceHelper.PLATFORM);
                await DesktopClient.PostJsonAsync<HttpResponseMessage>(string.Format("WMSSetup/UpdateDeviceInfo?deviceid={0}", DeviceId), deviceInfo);
            });
        }

        /// <summary>
        /// Get printer configuration for the MF user.
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> GetPrintConfig()
        {
            bool bResult = false;
            // The old configuration is dropped first, so any failure leaves `PrinterConfig`
            // returning an empty configuration rather than the earlier one.
            Instance._printerConfig = new DataAccess.PrintConfig();

            try
            {
                PrintSetupService printService = new PrintSetupService(DeviceId, CurrentUser.UserCode);

                var config = await printService.GetPrintConfigAsync(90000);

                // Only the first record returned is used; a null response or an empty list returns
                // false.
                if (config != null && config.RecordList.Count > 0)
                {
                    Instance._printerConfig = config.RecordList[0];
                }
                else
                {
                    return bResult;
                }


                if (Instance._printerConfig == null)
                {
                    return bResult;
                }
                bResult = true;
            }
            catch (Exception)
            {


            }
            return bResult;
        }

        /// <summary>
        /// Cleared by `FinishedLoadingEvent` once the item inquiry pages have been downloaded.
        /// </summary>
        public static bool IsLoadingItemInquiry { get; set; }

        private static void FinishedLoadingEvent()
        {
            // Unsubscribes itself first, so the cleanup runs once for each subscription.
            ItemInquiryService.eventFinishedDownloadingPages -= FinishedLoadingEvent;
            IsLoadingItemInquiry = false;
            // Removes outdated inquiry items only for the company that is current when downloading
            // finishes.
            ItemInquiryRepository.RemoveOutdatedItems(CurrentCompanyCode);
        }

        public static async void GetBackgroundData()
        {
        }

        /// <summary>
        /// Expects the format written by `Hash`: iteration count, Base64 salt and Base64 hash,
        /// separated by colons. Input with fewer than three parts or a non-numeric count makes it
        /// throw rather than return false.
        /// </summary>
        public static bool ValidateHash(string value, string goodHash)
        {
            // Extract iteration and Base64 encoded salt from the stored hash.
            char[] delimiter = { ':' };
            var split = goodHash.Split(delimiter);
            var iterations = Int32.Parse(split[0]);
            var salt = Convert.FromBase64String(split[1]);
            var hash = Convert.FromBase64String(split[2]);

            // Derives exactly as many bytes as the stored hash holds, so hashes of any length can
            // be compared.
            var testHash = PBKDF2(value, salt, iterations, hash.Length);
            Stopwatch stopwatch = Stopwatch.StartNew();
            var match = SlowEquals(hash, testHash);
            stopwatch.Stop();
            Console.WriteLine("Time to process hash test: {0}", stopwatch.ElapsedTicks);
            return match;
        }
        internal static byte[] PBKDF2(string value, byte[] salt, int iterations, int outputBytes)
        {
            // This `Rfc2898DeriveBytes` constructor uses HMAC-SHA1 as its pseudo-random function.
            using (var pbkdf2 = new Rfc2898DeriveBytes(value, salt) { IterationCount = iterations })
            {
                return pbkdf2.GetBytes(outputBytes);
            }
        }

        internal static bool SlowEquals(byte[] a, byte[] b)
        {
            // Arrays of different lengths never match. Otherwise the loop returns false at the
            // first byte that differs.
            if (a.Length != b.Length)
            {
                return false;
            }
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            return true;
        }

        public static string Hash(string value, int iterationCount)
        {
            // Null, empty or whitespace input is returned unchanged, without hashing.
            if (string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            RNGCryptoServiceProvider cryptoProvider = new RNGCryptoServiceProvider();
            // Each call draws a new random 256-byte salt, so hashing the same value twice gives
            // different strings. Both still pass `ValidateHash`.
            byte[] salt = new byte[256];
            cryptoProvider.GetBytes(salt);

            byte[] hash = PBKDF2(value, salt, iterationCount, 256);
            // For example, 1000 iterations give `1000:` followed by the salt and the 256-byte
            // hash, each Base64-encoded and separated by a colon.
            return string.Format("{0}:{1}:{2}", iterationCount, Convert.ToBase64String(salt), Convert.ToBase64String(hash));
        }

        public static bool HasAliasListMultiItems
        {
            get
            {
                // True unless the `WH_ITEM_BEFORE_ALIAS` modification is on or the profile has the
                // `MIS_ITEM_BEFORE_ALIAS` option.
                bool result = true;
                if (HasModKey("WH_ITEM_BEFORE_ALIAS"))
                {
                    result = false;
                }
                else if (CurrentProfile.HasOptionKey("MIS_ITEM_BEFORE_ALIAS"))
                {
                    result = false;
                }
                return result;
            }
        }

        public static bool HasFinishItemButton
        {
            get
            {
                // Reads the setup's modifications directly, so unlike `HasModKey` it ignores the
                // profile's `DisableAllModifications` flag.
                return Instance._setup.Modifications != null && Instance._setup.Modifications.Any(m => m.KeyName.ToUpper() == ExtensionMethod.ModificationCode.WH_FINISH_ITEM_BTN.ToString());
            }
        }

        public static bool HasModKey(string key)
        {
            // The audio key is reported as enabled even when no setup or modifications are loaded.
            if (key.ToUpper() == "WH_AUDIO_ASSISTANCE")
            {
                return true; // this enables audio from device
            }
            // `&&` binds tighter than `||`: false when the setup or its modifications are missing,
            // or when the user has a profile with all modifications disabled.
            if (Instance._setup == null || Instance._setup.Modifications == null || CurrentUser.MFProfile != null && CurrentUser.MFProfile.DisableAllModifications)
            {
                return false;
            }
            // Both sides are upper-cased, so key matching ignores case.
            return Instance._setup.Modifications.Any(m => m.KeyName.ToUpper() == key.ToUpper());
        }

        public static bool HasFDA
        {
            get
            {
                // Like `HasFinishItemButton`, this check bypasses the profile's
                // `DisableAllModifications` flag.
                return Instance._setup.Modifications != null && Instance._setup.Modifications.Any(m => m.KeyName.ToUpper() == ExtensionMethod.ModificationCode.WH_FDA.ToString());
            }
        }
        /// <summary>
        /// Auxiliary function to use ConnectIt version 17.06. It is done transparently with connection to the server, the user does not need to define anything.
        /// </summary>
        /// <returns></returns>
        private static async Task TriggerConnectItSettings()
        {
            // Runs only against ConnectIt 17.06 or earlier. It first registers a one-time token
            // with the portal and stops if that fails.
            if (DesktopClient.ConnectItVersion() > 17.06) { return; }
            var value = SetAuthenticationCode();
            if (value == Guid.Empty) { return; }

            RestRequest request = new RestRequest(string.Format("api/Test/GetConnectItSettings?token={0}", value), Method.GET);
            request.AddHeader("gzipout", "gzipout");
            // The token registered by `SetAuthenticationCode` goes to the configured server over
            // HTTPS; the response is not read, and errors are ignored.
            var _client = new RestClient(string.Format("https://{0}:{1}/", Instance._defSetup.WebAddress, Instance._defSetup.Port));
            try
            {
                var response = await _client.ExecuteGetTaskAsync(request);
            }
            catch (Exception ex) { }
        }

        private static Guid SetAuthenticationCode()
        {
            // A new GUID is registered under the customer code and returned only if the request
            // completes. It serves as the token sent to the server.
            Guid guid = Guid.NewGuid();
            var request = new RestRequest(string.Format("api/RemoteAuthorization/Put?id={0}&value={1}", Instance._setup.CustomerCode, guid.ToString()), Method.PUT);
            var _client = new RestClient("https://portal.evtetro.example/");
            try
            {
                // Runs synchronously inside the background task. In RestSharp, `Completed` means
                // some response arrived, whatever its HTTP status code.
                var response = _client.Execute(request);
                if (response.ResponseStatus == ResponseStatus.Completed)
                {
                    return guid;
                }
            }
            catch (Exception e) { }
            // `Guid.Empty` tells `TriggerConnectItSettings` that no token was registered.
            return Guid.Empty;
        }
    }
}
