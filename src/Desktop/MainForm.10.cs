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
        /// No server configured is Critical; in offline mode, Offline; otherwise the setup is
        /// fetched and its outcome decides (SetupCompleted is raised by the fetch).
        /// </summary>
        private async Task<SetupCheckResult> SetupCheck()
        {
            if (string.IsNullOrEmpty(GlobalProgramSettings.Settings.Default.Server))
                return SetupCheckResult.Critical;
            if (!DesktopClient.AppHeaderModel.IsLiveMode)
                return SetupCheckResult.Offline;
            return await DeviceSettings.GetMFSetup(false) ? SetupCheckResult.Connected : SetupCheckResult.Offline;
        }

        protected virtual void OnUserCodeVerified(object sender, EventArgs e)
        {
            if (DeviceSettings.CurrentUser != null)
                DesktopClient.AppHeaderModel.UserId = DeviceSettings.CurrentUser.UserCode;
        }

        private void ShowToast(Toast toast)
        {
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
