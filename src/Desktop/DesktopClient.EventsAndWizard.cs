using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess.ERP;
using Evtetro.WMS.Desktop.DataAccess.ERP.SL;
using Evtetro.WMS.Desktop.Services;
using Evtetro.WMS.Sync.Services;
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop
{
    public partial class DesktopClient
    {
        /// <summary>Raised when the user code is checked at login, before the password step.</summary>
        public static event EventHandler OnUserCodeVerified;

        /// <summary>Raised when the header model switches between live and offline mode.</summary>
        public event EventHandler<ApplicationModeEventArgs> ApplicationModeChanged;

        /// <summary>Raised with each status message of the background sync.</summary>
        public event EventHandler<SyncEventArgs> SyncServerStatusChanged;

        public bool IsLoggedIn
        {
            get { return LoginPerformed; }
        }

        public static void UserCodeVerified()
        {
            OnUserCodeVerified?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Passes the header model's mode changes and the sync status on to this client's
        /// listeners, and connects the message hub while live.
        /// </summary>
        public async Task InitializeAsync()
        {
            AppHeaderModel.ApplicationModeListener -= OnApplicationModeListener;
            AppHeaderModel.ApplicationModeListener += OnApplicationModeListener;
            if (Sync100Server != null)
            {
                Sync100Server.eventServerStatus -= OnSyncServerStatus;
                Sync100Server.eventServerStatus += OnSyncServerStatus;
            }
            if (AppHeaderModel.IsLiveMode && Hub != null && !Hub.IsConnected)
                await Hub.Connect();
        }

        private void OnApplicationModeListener(object sender, ApplicationModeEventArgs e)
        {
            ApplicationModeChanged?.Invoke(this, e);
        }

        private void OnSyncServerStatus(object sender, SyncEventArgs e)
        {
            SyncServerStatusChanged?.Invoke(this, e);
        }

        /// <summary>Starts looking for the server again.</summary>
        public static void RetryServerConnection()
        {
            CheckForServer.StartChecking();
            CheckForServer.EnableCheckForServer();
        }

        /// <summary>Once connected and logged in, asks the hub for the records queued for this user.</summary>
        public static Task CheckLogin()
        {
            if (LoginPerformed && Hub != null && Hub.IsConnected)
                Hub.GetMyQueuedRecords();
            return Task.CompletedTask;
        }

        /// <summary>Sizes the lookup fonts to the screen: small screens get the small named size.</summary>
        public static Task BoundsChanged(double width, double height)
        {
            bool small = width > 0 && width < 480;
            var size = Device.GetNamedSize(small ? NamedSize.Small : NamedSize.Medium, typeof(Label));
            FontLookupForm = Font.SystemFontOfSize(size);
            FontLookupGrid = Font.SystemFontOfSize(size);
            FontLookupFont = Font.SystemFontOfSize(size);
            FontLookupDetails = Font.SystemFontOfSize(Device.GetNamedSize(NamedSize.Small, typeof(Label)));
            FontLookupLineCount = Font.SystemFontOfSize(Device.GetNamedSize(NamedSize.Micro, typeof(Label)));
            SizeLookupBottom = (int)Math.Round(size * 3);
            return Task.CompletedTask;
        }

        /// <summary>Opens a lookup over the rows the loader returns.</summary>
        public static async Task<T> ShowLookupAsync<T>(string caption, string msg, Func<Task<IEnumerable<T>>> loader)
        {
            var rows = await loader();
            return await ShowLookupAsync<T>(caption, msg, rows);
        }

        /// <summary>Opens a lookup over all pages the loader returns, reading pages until one is empty.</summary>
        public static async Task<T> ShowPagingLookupAsync<T>(string caption, string msg, Func<int, Task<IEnumerable<T>>> pageLoader)
        {
            var rows = new List<T>();
            for (int page = 0; ; page++)
            {
                var next = (await pageLoader(page)).ToList();
                if (next.Count == 0)
                    break;
                rows.AddRange(next);
            }
            return await ShowLookupAsync<T>(caption, msg, rows);
        }

        #region Warehouse wizard

        /// <summary>The warehouse wizard's data, held on the device.</summary>
        public static WarehouseDataAccess dataAccess = new WarehouseDataAccess();

        public static AppContainer mAppContainer = new AppContainer();

        /// <summary>Set by a wizard step that failed, read and cleared by the next one.</summary>
        public static bool bHasError;

        /// <summary>The wizard page in front.</summary>
        public static WizardPage batchContext
        {
            get { return ViewNavigation.Instance.CurrentPage; }
        }

        /// <summary>Drops queued scans and clears the input box.</summary>
        public static void FlushInput()
        {
            ClearNextScanBuffer();
            if (activeTextBox != null)
                activeTextBox.Text = string.Empty;
        }

        /// <summary>Makes the field the page's current one and puts its value in the input box.</summary>
        public static void FocusCurrentField(PiField field, TextBoxExtended textBox, WizardPage page)
        {
            if (page != null)
                page.PiCurrentField = field;
            if (textBox != null)
            {
                textBox.Text = field?.Value ?? string.Empty;
                textBox.Focus();
            }
        }

        public static void UpdateFocusedField(PiField field)
        {
            if (batchContext != null)
                batchContext.PiCurrentField = field;
        }

        /// <summary>Ends the wizard transaction: clears the input and, with warn, tells the user.</summary>
        public static async Task PostAsync(bool warn = true)
        {
            bHasError = false;
            FlushInput();
            if (warn)
                await ShowMessageBoxAsync("Post", "The collected data was posted.");
        }

        /// <summary>Shows the wizard's pages on the home screen's navigation stack.</summary>
        public class AppContainer
        {
            public Task NavigateToAsync(Page page)
            {
                return Form.Navigation.PushAsync(page);
            }
        }

        #endregion
    }
}
