/*
 * Hosts the desktop client as a Xamarin.Forms application. It builds the main form inside a maroon
 * navigation page, restores live mode and the attached-scanner flag from persisted properties, and
 * saves live mode on sleep. Navigation pops hand control back to the previous application on
 * DesktopClient's deck. Battery reports fed to BatteryInfoHandler are copied into the shared
 * header model.
 */
using System;
using Xamarin.Forms;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms.Internals;
using Evtetro.WMS.Desktop.Interfaces;
using Evtetro.Common;
using Evtetro.Common.UI;
using System.Timers;
using Device = Xamarin.Forms.Device;
using ScannerHardware;

namespace Evtetro.WMS.Desktop
{
	public class App : Application
	{
		private NavigationPage navi;
        /// <summary>
        /// Tint for pages whose key contains "Review"; the default is read back from the bar after
        /// the bar is set to maroon.
        /// </summary>
        Color reviewNavigationColor = Color.FromRgb(153, 204, 255);
		Color defaultNavigationColor;

		public EventHandler<ScannerBatteryInfo> eventBatteryInfo;

        public App ()
		{
			// OnSleep stores live mode under this key, so it survives restarts.
			if (Current.Properties.ContainsKey ("IsLiveMode")) {
				DesktopClient.AppHeaderModel.IsLiveMode = (bool)Current.Properties ["IsLiveMode"];
			}

			DesktopClient.Form = new MainForm ();
			Xamarin.Forms.DataGrid.DataGridComponent.Init ();
			navi = new NavigationPage (DesktopClient.Form);
			navi.BarBackgroundColor = Color.Maroon;
			navi.BarTextColor = Color.White;
			defaultNavigationColor = navi.BarBackgroundColor;

			MainPage = navi;
			navi.Popped += PoppedNavigation;
			navi.Pushed += PushedNavigation;
			eventBatteryInfo += UpdateScannerBatteryInfo;

			DesktopClient.ConfigTracer (GlobalProgramSettings.Settings.Default.EnableLogging);

            KeyboardChoices.Load();

			bool attached = false;
			if (Current.Properties.ContainsKey ("BtScannerAttached")) {
				attached = (bool)Current.Properties ["BtScannerAttached"];
			}

			// The persisted flag can only switch the scanner on; an attachment already set on
			// DesktopClient is kept.
			if (!DesktopClient.ScannerAttached) {
				DesktopClient.ScannerAttached = attached;
			}
		}

		private void PoppedNavigation(object sender, NavigationEventArgs ev)
		{
			DependencyService.Get<IForceKeyboardDismissalService> ().DismissKeyboard ();
			EvtetroApplication application = (ev.Page as EvtetroApplication);
			if (application != null) {
				// Only pages that are EvtetroApplication, and only while the deck holds more than
				// one entry; the popped entry becomes the current application.
				if (DesktopClient.AppDeck.Count > 1) {
					
					DesktopClient.CurrentApplication = DesktopClient.AppDeck.Pop ();
					DesktopClient.UpdateView();
					if (DesktopClient.CurrentApplication.CurrentField != null) {
						DesktopClient.ActivateInputFor ();
					}
				}
			}
		}

		private void PushedNavigation(object sender, NavigationEventArgs ev)
		{
			System.Console.WriteLine ("pushed");
		}


		protected override void OnStart ()
		{	
			// With no usable server (empty, or naming localhost in any letter case) the Settings
			// application opens first.
			if (String.IsNullOrEmpty (GlobalProgramSettings.Settings.Default.Server) ||
				GlobalProgramSettings.Settings.Default.Server.NullToEmptyString().ToUpper().ContainsOrStartsWith("LOCALHOST")) {
				DesktopClient.RunApplication ("Settings");
			}
		}

		protected override void OnSleep ()
		{
			Current.Properties ["IsLiveMode"] = DesktopClient.AppHeaderModel.IsLiveMode;
		}

		protected override void OnResume ()
		{
        }

		public void SetNavigationTint(string key)
		{
			// Case-sensitive: "ReviewOrders" gets the review tint, "review" does not.
			if (key.Contains ("Review")) {
				navi.BarBackgroundColor = reviewNavigationColor;
			} else {
				navi.BarBackgroundColor = defaultNavigationColor;
			}
		}

		/// <summary>
		/// Relays reports to every handler on eventBatteryInfo; the constructor subscribes
		/// UpdateScannerBatteryInfo.
		/// </summary>
		public void BatteryInfoHandler(object sender, ScannerBatteryInfo e)
		{
			if (eventBatteryInfo != null) {
				eventBatteryInfo (sender, e);
			}
		}

		private void UpdateScannerBatteryInfo(object sender, ScannerBatteryInfo e)
		{
			UpdateScannerBatteryInfoAsync (sender, e);

		}
		private async Task UpdateScannerBatteryInfoAsync(object sender, ScannerBatteryInfo e)
		{
			DesktopClient.AppHeaderModel.ScannerName = e.ScannerName;
			// Pistol reports set only the pistol percentage; others set the main percentage and
			// charging state.
			if (e.IsPistol) {
				DesktopClient.AppHeaderModel.BatteryPercentPistol = e.Percent;
			} else {
				DesktopClient.AppHeaderModel.BatteryPercent = e.Percent;
				DesktopClient.AppHeaderModel.BatteryCharging = e.Charging;
			}

		}
	}
}
