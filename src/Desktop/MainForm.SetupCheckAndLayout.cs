/*
 * Holds the start-up check that decides between connected, offline and critical, and the user and
 * toast hooks. Its layout helpers pass straight to PageLayout, so MainForm builds the same parts
 * as the MyContentPage screens.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

using Acr.UserDialogs;

using Evtetro.Common;
using Evtetro.WMS.Desktop.Services;

using Xamarin.Forms;

namespace Evtetro.WMS.Desktop
{
    public partial class MainForm : ContentPage, ISynchronizeInvoke
    {
        /// <summary>
        /// The start-up body: InitAppTask loads the settings, makes the Launcher current, builds
        /// the home page and starts the setup fetch. No server configured is Critical. An
        /// application App.OnStart already opened (Settings) stays current, the Launcher under it.
        /// </summary>
        private async Task<SetupCheckResult> SetupCheck()
        {
            // This is read before InitAppTask, because InitAppTask replaces CurrentApplication
            // with the Launcher.
            var running = DesktopClient.CurrentApplication;
            await InitAppTask();
            if (running != null)
            {
                // The Launcher goes onto AppDeck first, so leaving the restored application
                // returns to it.
                DesktopClient.AppDeck.Push(DesktopClient.CurrentApplication);
                DesktopClient.CurrentApplication = running;
                await UpdateApplicationViewAsync();
            }
            // A missing server outranks the connection state. Without a server the result is
            // Critical even in live mode.
            if (string.IsNullOrEmpty(GlobalProgramSettings.Settings.Default.Server))
                return SetupCheckResult.Critical;
            return DesktopClient.AppHeaderModel.IsLiveMode ? SetupCheckResult.Connected : SetupCheckResult.Offline;
        }

        protected virtual void OnUserCodeVerified(object sender, EventArgs e)
        {
            // UserId is one of the two values the header grid's user label formats.
            if (DeviceSettings.CurrentUser != null)
                DesktopClient.AppHeaderModel.UserId = DeviceSettings.CurrentUser.UserCode;
        }

        private void ShowToast(Toast toast)
        {
            // With no title only the content shows; otherwise the title sits on its own line above
            // it. Duration is read as milliseconds.
            UserDialogs.Instance.Toast(string.IsNullOrEmpty(toast.Title) ? toast.Content : toast.Title + "\n" + toast.Content,
                TimeSpan.FromMilliseconds(toast.Duration));
        }

        protected Grid CreateContentGrid(bool isMenu = false)
        {
            return PageLayout.CreateContentGrid(isMenu);
        }

        protected Grid CreateHeaderGrid()
        {
            return PageLayout.CreateHeaderGrid();
        }

        protected StackLayout CreateToolBar()
        {
            return PageLayout.CreateToolBar();
        }

        protected Label CreateInfoBar()
        {
            return PageLayout.CreateInfoBar();
        }
    }
}
