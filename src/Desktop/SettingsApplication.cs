/*
 * Settings screen for the device client. It lets the user enter a server address and port,
 * discover servers by UDP broadcast, switch to a demo account, and toggle scanner, keyboard and
 * audio preferences. Init builds the fields through CreateInputFields and fills them from stored
 * settings. Entering a server saves it everywhere, rebuilds the fields and moves input to the
 * port. Saving the port reconnects, resets the local database when address or port changed,
 * reloads company data and closes the screen. Audio toggles keep booleans in the Xamarin.Forms
 * application Properties dictionary and share the changingValidationAudio flag.
 */
using Newtonsoft.Json;
using Plugin.CurrentActivity;
using Plugin.DeviceInfo;
using Plugin.Vibrate;
using Evtetro.Common;
using Evtetro.Common.Model;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Services;
using Evtetro.WMS.Sync.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using XLabs.Ioc;
using Xamarin.Forms;
using Plugin.TextToSpeech;
using Application = Evtetro.WMS.Desktop.Helpers.Application;

namespace Evtetro.WMS.Desktop
{
	public class SettingsApplication : EvtetroApplication
	{
		/// <summary>
		/// Set at the end of CreateInputFields to whether a server was already stored when the
		/// fields were last built.
		/// </summary>
		bool hasServer;
		/// <summary>
		/// Raised while ToggleValidationAudioAsync runs, so the cue and value toggles return
		/// without flipping their stored preferences if they fire while that method rewrites their
		/// switches.
		/// </summary>
		bool changingValidationAudio;
		/// <summary>
		/// The real server and port saved just before demo mode is switched on and written back
		/// when it is switched off; static, so they outlive this screen instance.
		/// </summary>
		static string oldAddress = string.Empty;
		static string oldPort = string.Empty;
		/// <summary>
		/// Baseline address and port taken in Init, with the port refreshed after a server is
		/// entered; PortProceedAsync compares the saved values against these to decide whether to
		/// reset the local database.
		/// </summary>
		string sAddress = string.Empty;
		string sPort = string.Empty;
		string externalIp = string.Empty;
		/// <summary>
		/// Filled concurrently by the PortCheckerAsync tasks, so every add goes through locker;
		/// cleared at the start of each discovery.
		/// </summary>
		HashSet<UdpServer> servers = new HashSet<UdpServer>();
		readonly object locker = new object();

		/// <summary>
		/// One server that answered a discovery probe: the sender's address paired with the port
		/// that was probed. A list of these is offered for selection when more than one server
		/// answers.
		/// </summary>
		public class UdpServer
		{
			public string Address { get; set; }

			public int Port { get; set; }
		}

		#region InitFunctions

		/// <summary>
		/// Initialize a new instance of the <see cref="T:Evtetro.WMS.Desktop.SettingsApplication"/> class.
		/// </summary>
		public SettingsApplication() : base("Settings", "Settings", ApplicationMode.All)
		{

		} 

		/// <summary>
		/// Creates the input fields.
		/// </summary>
		public virtual void CreateInputFields()
		{
			// Both optional actions stay null unless their conditions below hold; each action list
			// holds whatever these variables are at the moment that list is built.
			FieldAction serverAction = null;
			FieldAction ttsAction = null;

			// Create individual item fields
			var svField = new Field()
			{
				Name = "Server",
				Visible = true,
				ReadOnly = false,
				Label = "Server",
				MaxLength = 100,
				Actions = new List<FieldAction>() { new FieldAction("Enter", Properties.Resources.Tool_Enter, ServerProceed, ""), new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard, ""), serverAction, ttsAction }
			};
			// Lookup starts the UDP server discovery on the local network.
			svField.Actions.Add(new FieldAction("Lookup", Properties.Resources.Tool_Lookup, ServerLookup, ""));

			// The sync log action is offered only in live mode, while connected, with a user code
			// present.
			if (DesktopClient.AppHeaderModel.IsLiveMode && DesktopClient.AppHeaderModel.Connected == ApplicationHeaderModel.ConnectionStatus.Connected && DeviceSettings.CurrentUser.UserCode != null)
			{
				serverAction = new FieldAction("Sync", Properties.Resources.Tool_SyncLog, ShowSyncLog, "");
			}

			// TTS Settings Button
			if (DeviceSettings.HasModKey("WH_AUDIO_ASSISTANCE"))
			{
				// The voice settings page is offered only to devices that have the audio
				// assistance mod key.
				ttsAction = new FieldAction("TTS", Properties.Resources.Speech, ShowSpeechSettings, "Voice Settings");
			}

			// An exception while building these core fields is logged, and the fields after the
			// try block are still added.
			try
			{
				// Fields is replaced on every call, so a rebuild (as ServerProceedAsync does)
				// drops all earlier field values and the caller must refill them.
				Fields = new List<Field> { svField };

				// Port
				Fields.Add(new Field()
				{
					Name = "Port",
					Visible = !DesktopClient.GetStringSetting("Server").IsNullOrEmpty(),
					ReadOnly = false,
					Label = "Port",
					NumericOnly = true,
					Actions = new List<FieldAction>() {
						new FieldAction("Enter", Properties.Resources.Tool_Enter, PortProceed, ""),
						new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard, ""),
						new FieldAction("Test", Properties.Resources.Tool_Server, Test_Server, "Test /\nReload"),
						serverAction,
						ttsAction
					},
					ContextActions = new List<FieldAction>() {
						new FieldAction("Speed Test", Properties.Resources.Tool_Gauge, SpeedTest, "")
					}
				});

				// Device Id
				Fields.Add(new Field()
				{
					Name = "DeviceId",
					Visible = !DesktopClient.GetStringSetting("Server").IsNullOrEmpty(),
					ReadOnly = true,
					Focusable = false,
					Label = $"DeviceId",
					Actions = new List<FieldAction>()
				});

				// Version is the only read-only field shown before a server is stored.
				Fields.Add(new Field()
				{
					Name = "Version",
					Visible = true,
					ReadOnly = true,
					Focusable = false,
					Label = $"Version",
					Actions = new List<FieldAction>()
				});

				// Shows the stored ConnectIt setting; like Port and DeviceId it is hidden until a
				// server is stored.
				Fields.Add(new Field()
				{
					Name = "ConnectIt",
					Visible = !DesktopClient.GetStringSetting("Server").IsNullOrEmpty(),
					ReadOnly = true,
					Focusable = false,
					Label = "ConnectIt",
					Actions = new List<FieldAction>()
				});

				// The demo switch is shown when either the server field or the stored server
				// setting is empty, or when demo mode is already on, so demo mode can always be
				// turned back off.
				Fields.Add(new Field(ToggleDemoAccount)
				{
					Name = "Demo",
					Visible = GetField("Server").Value.IsNullOrEmpty() || DesktopClient.GetStringSetting("Server").IsNullOrEmpty() || DesktopClient.DemoMode,
					ReadOnly = false,
					Focusable = false,
					Label = $"Demo Account",
					HasSwitch = true,
					Actions = new List<FieldAction>()
				});

                // Stored Bluetooth scanner preference; false when never saved.
                bool attached = false;
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("BtScannerAttached"))
                {
                    attached = (bool)Xamarin.Forms.Application.Current.Properties["BtScannerAttached"];
                }

                bool isActive = true;

                // When the client reports a scanner but the preference says none, the switch is
                // hidden and shown as on. Example: ScannerAttached true and stored false gives a
                // hidden switch with value true; stored true gives a visible switch with value
                // true.
                if (DesktopClient.ScannerAttached && !attached)
                {
                    isActive = false;
                    attached = true;
                }

                Fields.Add(new Field(ToggleScannerAttached)
                {
                    Name = "ScannerAttached",
                    Visible = !DesktopClient.GetStringSetting("Server").IsNullOrEmpty() && isActive,
                    ReadOnly = false,
                    Focusable = false,
                    Label = $"BT Scanner Attached",
                    HasSwitch = true,
					ReadString="Blue tooth scanner is attached",
					Actions = new List<FieldAction>(),
					ValueAsBoolean = attached
                });
            }
			catch (Exception e)
            {
				// Logged only; the fields built before the failure remain in Fields.
				LogWriterClass.WriteErrorLog("CreateInputFields", e, "None");
			}

			// The always-show-keyboard switch exists only while a scanner is attached; its value
			// is the stored AlwaysShowKeyboard setting converted to a non-negative integer string.
			if (DesktopClient.ScannerAttached)
            {
				Fields.Add(new Field(ToggleKeyboardAlwaysVisible)
				{
					Name = "VisibleKeyboard",
					Visible = !DesktopClient.GetStringSetting("Server").IsNullOrEmpty(),
					ReadOnly = false,
					Focusable = false,
					Label = $"Keyboard Visible",
					HasSwitch = true,
					Actions = new List<FieldAction>(),
					Value = Math.Abs(Convert.ToInt32(Evtetro.Common.GlobalProgramSettings.Settings.Default.AlwaysShowKeyboard)).ToString()
				});
            }

			// Only add audio settings for customers with audio modkey
			if (DeviceSettings.HasModKey("WH_AUDIO_ASSISTANCE"))
			{
				// This is the default state for each item
				bool value = false;
				// Check if user has an existing validation audio preference and 
				if (Xamarin.Forms.Application.Current.Properties.ContainsKey("ValidationAudio"))
				{
					// If true, set both other audio fields to false since they are overridden
					value = (bool)Xamarin.Forms.Application.Current.Properties["ValidationAudio"];
					// Validation audio overrides the other two options, so both are forced off
					// here as well as when it is toggled; SavePropertiesAsync is not awaited, so
					// persisting finishes in the background.
					if (value)
					{
						Xamarin.Forms.Application.Current.Properties["AudioCues"] = false;
						Xamarin.Forms.Application.Current.Properties["AudioValues"] = false;
						Xamarin.Forms.Application.Current.SavePropertiesAsync();
					}
				}
				else
				{
					// Initialize validation audio preference
					Xamarin.Forms.Application.Current.Properties["ValidationAudio"] = false;
					// A missing key is created as false so later casts of this property find a
					// value.
					Xamarin.Forms.Application.Current.SavePropertiesAsync();
				}

				// Validation audio switch field
				Fields.Add(new Field(ToggleValidationAudio)
				{
					Name = "ValidationAudio",
					Visible = !DesktopClient.GetStringSetting("Server").IsNullOrEmpty(),
					ReadOnly = false,
					Focusable = false,
					Label = $"Validation Audio",
					HasSwitch = true,
					ValueAsBoolean = value,
					Actions = new List<FieldAction>()
				});

				// This is the default state for each item
				bool cues = false;
				// Check if user has an existing audio cues preference
				if (Xamarin.Forms.Application.Current.Properties.ContainsKey("AudioCues"))
				{
					cues = (bool)Xamarin.Forms.Application.Current.Properties["AudioCues"];
				}
				else
				{
					// Initialize audio cues preference
					Xamarin.Forms.Application.Current.Properties["AudioCues"] = false;
					Xamarin.Forms.Application.Current.SavePropertiesAsync();
				}

				Fields.Add(new Field(ToggleAudioCues)
				{
					Name = "AudioCues",
					Visible = !DesktopClient.GetStringSetting("Server").IsNullOrEmpty(),
					ReadOnly = value,
					Focusable = false,
					Label = $"Audio Cues (popups and labels)",
					HasSwitch = true,
					ValueAsBoolean = cues,
					Actions = new List<FieldAction>()
				});

				// This is the default state for each item
				bool audioValues = false;
				// Check if user has an existing audio values preference
				if (Xamarin.Forms.Application.Current.Properties.ContainsKey("AudioValues"))
				{
					audioValues = (bool)Xamarin.Forms.Application.Current.Properties["AudioValues"];
				}
				else
				{
					// Initialize audio values preference
					Xamarin.Forms.Application.Current.Properties["AudioValues"] = false;
					Xamarin.Forms.Application.Current.SavePropertiesAsync();
				}

				Fields.Add(new Field(ToggleAudioValues)
				{
					Name = "AudioValues",
					Visible = !DesktopClient.GetStringSetting("Server").IsNullOrEmpty(),
					ReadOnly = value,
					Focusable = false,
					Label = $"Audio Values (user entries)",
					HasSwitch = true,
					ValueAsBoolean = audioValues,
					Actions = new List<FieldAction>()
				});
			}
			else if (DeviceSettings.Setup != null && DeviceSettings.Setup.Companies != null && DeviceSettings.Setup.Companies.Any())
			{
				// Without the audio mod key, but once company setup is loaded, all three audio
				// preferences are forced off and saved.
				Xamarin.Forms.Application.Current.Properties["ValidationAudio"] = false;
				Xamarin.Forms.Application.Current.Properties["AudioCues"] = false;
				Xamarin.Forms.Application.Current.Properties["AudioValues"] = false;
				Xamarin.Forms.Application.Current.SavePropertiesAsync();
			}

			// One action instance is shared by the Server and Port fields and runs the ConnectIt
			// service update.
			FieldAction serverRefreshAction = new FieldAction("Update", Properties.Resources.Tool_reload, UpdateConnectIt, "Update Server");

            GetField("Server").Actions.Add(serverRefreshAction);
            GetField("Port").Actions.Add(serverRefreshAction);

            Actions = new List<FieldAction>();
			// The server field is always shown and gets focus first, whatever the other fields'
			// visibility.
			Fields[0].Visible = true;
			CurrentField = Fields[0];

			// Check to see if server is set so can save values later before autologin
			hasServer = !GlobalProgramSettings.Settings.Default.Server.IsNullOrEmpty();

			// With no server stored, discovery starts by itself: after 500 ms it is posted to the
			// UI thread. The outer task is not awaited, so this method returns first and any
			// discovery error is only logged.
			if (GlobalProgramSettings.Settings.Default.Server.IsNullOrEmpty())
			{
				Task.Run(async () =>
				{
					await Task.Delay(500);
					Device.BeginInvokeOnMainThread(async () =>
					{
						try
						{
							await ServerLookupAsync();
						}
						catch (Exception e)
						{
							LogWriterClass.WriteErrorLog("ServerLookupAsync call", e, "None");
						}
					});
				});
			}
		}

		/// <summary>
		/// Runs the ConnectIt service update.
		/// </summary>
		private void UpdateConnectIt()
		{
			// Runs the update as a child application; the closing handler restores this screen's
			// state once the update closes.
			ServiceUpdate updater = new ServiceUpdate();
			updater.OnEvtetroApplicationClosing += UpdaterOnEvtetroApplicationClosing;
			DesktopClient.RunApplication(updater, false, "");
		}

		/// <summary>
		/// Updaters the on evtetro application closing.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="cancelEventArgs">Cancel event arguments.</param>
		private void UpdaterOnEvtetroApplicationClosing(object sender, System.ComponentModel.CancelEventArgs cancelEventArgs)
		{
			// Puts the current field's value back into the shared text box and re-enables the
			// server check that Init disabled. Five seconds later, on a background task, the
			// ConnectIt field is refreshed from settings.
			DesktopClient.activeTextBox.Text = CurrentField.Value;
			DesktopClient.CheckForServer.EnableCheckForServer();

			Task.Run(async () =>
			{
				await Task.Delay(5000);
				GetField("ConnectIt").Value = DesktopClient.GetStringSetting("ConnectIt");
				DesktopClient.SetTextBoxText(DesktopClient.GetStringSetting("ConnectIt"), GetField("ConnectIt"));
			});
		}

		/// <summary>
		/// Initialize the page
		/// </summary>
		public override async Task Init(string firstField = null, string firstFieldValue = null)
		{
			// Create individual item fields and actions
			CreateInputFields();

            // This screen doesnt need server connection information
            DesktopClient.CheckForServer.DisableCheckForServer();

            // The chained assignment also records the baseline address that PortProceedAsync
            // compares against.
            GetField("Server").Value =  sAddress = DesktopClient.GetStringSetting("Server");
			GetField("Port").Value = sPort = DesktopClient.GetStringSetting("Port");
			GetField("DeviceId").Value = DeviceSettings.DeviceId;
			GetField("Version").Value = Application.ProductVersion;
			GetField("ConnectIt").Value = DesktopClient.GetStringSetting("ConnectIt");
			// In demo mode the address and port cannot be edited.
			GetField("Server").ReadOnly = DesktopClient.DemoMode;
			GetField("Port").ReadOnly = DesktopClient.DemoMode;

			// With no server yet, input goes straight to the server field.
			if (string.IsNullOrEmpty(GetField("Server").Value))
			{
				DesktopClient.ActivateInputFor("Server", "");
			}
		}

		#endregion

		/// <summary>
		/// Servers the proceed.
		/// </summary>
		public void ServerProceed()
		{
			// Fire and forget; the task is not awaited and its exceptions are not observed here.
			ServerProceedAsync();
		}

		/// <summary>
		/// Servers the proceed async.
		/// </summary>
		/// <returns>The proceed async.</returns>
		public async Task ServerProceedAsync()
		{
			// Empty input: the first Enter reveals the Demo switch if it is hidden and returns;
			// later presses, with the switch visible, show a warning instead.
			if (DesktopClient.GetInputText().IsNullOrEmpty())
			{
				if (!GetField("Demo").Visible)
				{
					GetField("Demo").Visible = true;
					DesktopClient.UpdateView();
					DesktopClient.ActivateInputFor(CurrentField);
					return;
				}
				else
				{
					await DesktopClient.ShowMessageBoxAsync("Missing Server", "Please press enter to save the server address before entering the port number.");
					DesktopClient.ActivateInputFor(CurrentField);
					return;
				}
			}

			string save = DesktopClient.activeTextBox.Text.NullToEmptyString().ToLower().Replace("http://", "").Replace("https://", "");

			// The server is stored in four places: the Settings dictionary, the client setting,
			// the global settings (saved to disk) and the default setup. Warehouse selections are
			// then cleared.
			DesktopClient.Settings["Server"] = CurrentField.Value = save;
			DesktopClient.SetSetting("Server", save);
			GlobalProgramSettings.Settings.Default.Server = save;
			GlobalProgramSettings.Settings.Save();
			DeviceSettings.DefaultSetup.WebAddress = save;
			DeviceSettings.CurrentWarehouse = null;
			DeviceSettings.CurrentWarehouseTo = null;

			// Rebuilding updates the visibility that depends on a stored server; because the
			// rebuild discards values, every field is refilled below.
			CreateInputFields();

			// The port baseline is refreshed here as well, so a later port comparison uses the
			// stored port.
			GetField("Port").Value = sPort = DesktopClient.GetStringSetting("Port");
			GetField("DeviceId").Value = DeviceSettings.DeviceId;
			GetField("Version").Value = Application.ProductVersion;
			GetField("ConnectIt").Value = DesktopClient.GetStringSetting("ConnectIt");
			GetField("Server").Value = DesktopClient.GetStringSetting("Server");
			GetField("IPAddress").Value = externalIp;
			// Handled marks the key input as consumed before focus moves on to the port entry.
			DesktopClient.activeTextBox.Handled = true;
			DesktopClient.ActivateInputFor("Port", "");
		}

		/// <summary>
		/// Ports the proceed.
		/// </summary>
		public void PortProceed()
		{
			// Fire and forget; the boolean result is discarded.
			PortProceedAsync();
		}

		/// <summary>
		/// Ports the proceed async.
		/// </summary>
		/// <returns>The proceed async.</returns>
		public async Task<bool> PortProceedAsync()
		{
			// The port is stored in the same four places as the server, then the hub connects and
			// the server check is re-enabled.
			DesktopClient.Settings["Port"] = CurrentField.Value = DesktopClient.activeTextBox.Text;
			DesktopClient.SetSetting("Port", CurrentField.Text);
			GlobalProgramSettings.Settings.Default.Port = CurrentField.Text;
			GlobalProgramSettings.Settings.Save();
			DeviceSettings.DefaultSetup.Port = CurrentField.Value;
			DesktopClient.activeTextBox.Handled = true;
			DesktopClient.Hub.Connect();
			DesktopClient.CheckForServer.EnableCheckForServer();
			// A case-insensitive change of address or port resets the local database. Example:
			// baseline "wms01"/"50000" and new "wms02"/"50000" resets; new "WMS01"/"50000" does
			// not.
			if (!sAddress.Equals(GlobalProgramSettings.Settings.Default.Server, StringComparison.CurrentCultureIgnoreCase)
				|| !sPort.Equals(GlobalProgramSettings.Settings.Default.Port, StringComparison.CurrentCultureIgnoreCase))
			{
				await Resolver.Resolve<IDataAsyncService>().ResetDatabase();
			}
			// Company data is then reloaded, the current user is replaced by an empty MFUser, this
			// screen closes and the login is marked as not performed.
			DesktopClient.LoadCompanyData(true, 90000, true);
			DeviceSettings.CurrentUser = new MFUser();
			DesktopClient.CloseCurrentApplication();
			DesktopClient.LoginPerformed = false;
			return true;
		}

		/// <summary>
		/// Tests the server.
		/// </summary>
		public void Test_Server()
		{
			TestServerAsync();
		}

		/// <summary>
		/// Tests the server async.
		/// </summary>
		/// <returns>The server async.</returns>
		private async Task TestServerAsync()
		{
			// While the port box is active, its text goes only into the Settings dictionary, so
			// the test uses it without saving it permanently.
			if (DesktopClient.activeTextBox.StyleId.Contains("Port"))
			{
				DesktopClient.Settings["Port"] = CurrentField.Value = DesktopClient.activeTextBox.Text;
			}

			// Calls the server's test endpoint behind a wait message and gets null when no data
			// comes back.
			var testData = await DesktopClient.GetJsonAsync<SystemTest>("Test/Get", "Please wait. Testing server...", true, 50, CompressionRequestMode.Automatic);

            string exMessage = "";

			if(testData != null)
			{
                try
                {
                    // Any exception while building or showing the details is reported as "Server
                    // is not available" with its message.
                    await DesktopClient.ShowMessageBoxAsync("Server Test", 
                                                            $"ConnectIt Version: {testData.ConnectItVersion.NullToEmptyString()}\n" +
                                                            $"MAS Version: {testData.MASVersion.NullToEmptyString()}\n" +
                                                            $"{testData.PortalCompanyCount}\n" +
                                                            $"Server Date Time: {testData.CurrentDateTime}\n" +
                                                            $"CPU type: {(testData.Is_x64 ? "x64" : "x86")}\n" +
                                                            $"CPU#: {testData.CPUCount.NullToEmptyString()}\n" +
                                                            $"{testData.CPU_Usage.NullToEmptyString()}\n" +
                                                            $"{testData.Total_Machine_Memory.NullToEmptyString()}\n" +
                                                            $"{testData.Available_RAM.NullToEmptyString()}");
                }
                catch (Exception e)
                {
                    exMessage = e.Message;
                }

                if (!string.IsNullOrEmpty(exMessage))
                {
                    await DesktopClient.ShowMessageBoxAsync("Server Test", $"Server is not available\n{exMessage}");
                }
			}
			else
			{
                // No test data: the same unavailable message, with an empty detail.
                await DesktopClient.ShowMessageBoxAsync("Server Test", $"Server is not available\n{exMessage}");
            }

			// Unsaved port text is replaced by the stored port after the test.
			if(CurrentField.Name.Equals("Port"))
			{
				CurrentField.Value = DesktopClient.activeTextBox.Text = DesktopClient.GetStringSetting("Port");
			}
		}

		/// <summary>
		/// Toggles the demo account.
		/// </summary>
		public void ToggleDemoAccount()
		{
			ToggleDemoAccountAsync();
		}

		/// <summary>
		/// Toggles the demo account async.
		/// </summary>
		/// <returns>The demo account async.</returns>
		async Task ToggleDemoAccountAsync()
		{
			// Demo mode flips on each call; the new value decides which branch runs.
			bool value = !DesktopClient.DemoMode;
			
			DesktopClient.DemoMode = value;

			if (value)
			{
				// The real server and port are kept in the static fields before the demo values
				// overwrite them.
				oldAddress = GetField("Server").Value;
				oldPort = GetField("Port").Value;
				CurrentField = GetField("Server");
				DesktopClient.activeTextBox = new TextBoxExtended();
				DesktopClient.activeTextBox.Text = CurrentField.Value = GlobalProgramSettings.Settings.Default.DemoServer;
				// When the input is not empty, ServerProceedAsync has no await on its path, so it
				// finishes, including the field rebuild, before the next line; the GetField calls
				// below therefore see the new fields.
				ServerProceed();
				GetField("DeviceId").Value = "0011AABB22CC";
				CurrentField = GetField("Port");
				// PortProceedAsync saves the demo port, reconnects, possibly resets the database
				// and closes this screen.
				DesktopClient.activeTextBox.Text = CurrentField.Value =  "50000";
				await PortProceedAsync();
			}
			else
			{
				// Switching back restores the saved address and port in every store, but does not
				// reconnect or reload data.
				GetField("Server").Value = oldAddress;
				DesktopClient.Settings["Server"] = oldAddress;
				GetField("Port").Value = DesktopClient.Settings["Port"] = oldPort;
				DesktopClient.SetSetting("Server", oldAddress);
				DesktopClient.SetSetting("Port", oldPort);
				GlobalProgramSettings.Settings.Default.Server = oldAddress;
				GlobalProgramSettings.Settings.Default.Port = oldPort;
				GlobalProgramSettings.Settings.Save();
				DeviceSettings.DefaultSetup.WebAddress = oldAddress;
				DeviceSettings.DefaultSetup.Port = oldPort;
				GetField("DeviceId").Value = DeviceSettings.DeviceId;
			}

			// The server and port fields are locked exactly while demo mode is on.
			GetField("Server").ReadOnly = DesktopClient.DemoMode;
			GetField("Port").ReadOnly = DesktopClient.DemoMode;
			DesktopClient.UpdateView("DeviceId");

		}

		/// <summary>
		/// Toggles the keyboard always visible.
		/// </summary>
		public void ToggleKeyboardAlwaysVisible()
        {
			// Only flips the client mode; persisting it is left to the client property.
			DesktopClient.AlwaysShowKeyboardMode = !DesktopClient.AlwaysShowKeyboardMode;
        }

        /// <summary>
        /// Toggles the bold fonts.
        /// </summary>
        public void ToggleBoldFonts()
		{
			ToggleBoldFontsAsync();
		}

		/// <summary>
		/// Toggles the bold fonts async.
		/// </summary>
		/// <returns>The bold fonts async.</returns>
		public async Task ToggleBoldFontsAsync()
		{
			// A missing BoldFont key counts as false, so the first toggle turns bold fonts on.
			bool boldFont = false;

			if (Xamarin.Forms.Application.Current.Properties.ContainsKey("BoldFont"))
			{
				boldFont = (bool)Xamarin.Forms.Application.Current.Properties["BoldFont"];
			}

			boldFont = !boldFont;

			Xamarin.Forms.Application.Current.Properties["BoldFont"] = boldFont;

			await Xamarin.Forms.Application.Current.SavePropertiesAsync();

			// The change is spoken only when the audio values preference is on.
			if((bool)Xamarin.Forms.Application.Current.Properties["AudioValues"])
			{
				string check = "not ";

				if(boldFont)
				{
					check = "";
				}

				await DesktopClient.SpeakTextAsync($"Darker fonts are now {check} enabled.", true, false);
			}
        }

		/// <summary>
		/// Toggles the validation audio setting
		/// </summary>
		public void ToggleValidationAudio()
		{
			ToggleValidationAudioAsync();
		}

		/// <summary>
		/// Toggles the validation audio settings async.
		/// </summary>
		private async Task ToggleValidationAudioAsync()
		{   
			// Raised before any switch is changed and lowered at the end of this method.
			changingValidationAudio = true;

			// This is the default state for each item
			bool validate = false;
			// Check if user has an existing validation audio preference
			if (Xamarin.Forms.Application.Current.Properties.ContainsKey("ValidationAudio"))
			{
				validate = (bool)Xamarin.Forms.Application.Current.Properties["ValidationAudio"];
			}

			// Toggle validation audio preference
			validate = !validate;

			// Update to new validation audio preference
			Xamarin.Forms.Application.Current.Properties["ValidationAudio"] = validate;

			// If validation audio is on, automatically disable the other audio options
			if (validate)
			{
				Xamarin.Forms.Application.Current.Properties["AudioCues"] = false;
				Xamarin.Forms.Application.Current.Properties["AudioValues"] = false;
				// Changing these switches may fire ToggleAudioCues and ToggleAudioValues; the flag
				// set above makes them return without toggling.
				GetField("AudioCues").ValueAsBoolean = false;
				GetField("AudioValues").ValueAsBoolean = false;
			}

			// Change the readonly state of the other audio settings (locked if the validation setting is on)
			GetField("AudioCues").ReadOnly = validate;
			GetField("AudioValues").ReadOnly = validate;

			// Views are refreshed before saving so the locked, cleared switches show at once.
			DesktopClient.UpdateView("AudioCues");
			DesktopClient.UpdateView("AudioValues");
			await Xamarin.Forms.Application.Current.SavePropertiesAsync();

			// If user has audio values setting enabled, speak the changed value out-loud
			if ((bool)Xamarin.Forms.Application.Current.Properties["AudioValues"])
			{
				string check = "not ";

				if (validate)
				{
					check = "";
				}

				await DesktopClient.SpeakTextAsync($"A confirmation tone will {check} be played after a value has been entered into a prompt field.", true, false);
			}

			changingValidationAudio = false;
		}

		/// <summary>
		/// Toggles the audio cues setting
		/// </summary>
		public void ToggleAudioCues()
		{
			// Fire and forget, like the other toggle wrappers.
			ToggleAudioCuesAsync();
		}

		/// <summary>
		/// Toggles the audio cues settings async.
		/// </summary>
		public async Task ToggleAudioCuesAsync()
		{
			// Do not toggle value if the validation audio setting was the one that changed the readonly state
			if (changingValidationAudio)
			{
				// Returns early so the switch change made by ToggleValidationAudioAsync does not
				// flip this preference again.
				return;
			}

			// This is the default state for each item
			bool cue = false;
			// Check if user has an existing audio cues preference
			if (Xamarin.Forms.Application.Current.Properties.ContainsKey("AudioCues"))
			{
				cue = (bool)Xamarin.Forms.Application.Current.Properties["AudioCues"];
			}

			// Toggle audio cues preference
			cue = !cue;

			// Update to new audio cues preference
			Xamarin.Forms.Application.Current.Properties["AudioCues"] = cue;
			// Saved before speaking, so the preference persists even if speech fails.
			await Xamarin.Forms.Application.Current.SavePropertiesAsync();

			// If user has audio values setting enabled, speak the changed value out-loud
			if ((bool)Xamarin.Forms.Application.Current.Properties["AudioValues"])
			{
				string check = "not ";

				if (cue)
				{
					check = "";
				}

				await DesktopClient.SpeakTextAsync($"I will {check} read the label for the prompt fields.", true, false);
			}
		}

		/// <summary>
		/// Toggles the audio values setting
		/// </summary>
		public void ToggleAudioValues()
		{
			// Fire and forget, like the other toggle wrappers.
			ToggleAudioValuesAsync();
		}

		/// <summary>
		/// Toggles the audio values settings async.
		/// </summary>
		public async Task ToggleAudioValuesAsync()
		{
			// Do not toggle value if the validation audio setting was the one that changed the readonly state
			if (changingValidationAudio)
			{
				// Returns early so the switch change made by ToggleValidationAudioAsync does not
				// flip this preference again.
				return;
			}

			// This is the default state for each item
			bool cue = false;
			// Check if user has an existing audio values preference
			if (Xamarin.Forms.Application.Current.Properties.ContainsKey("AudioValues"))
			{
				cue = (bool)Xamarin.Forms.Application.Current.Properties["AudioValues"];
			}

			// Toggle audio values preference
			cue = !cue;

			// Update to new audio values preference
			Xamarin.Forms.Application.Current.Properties["AudioValues"] = cue;
			await Xamarin.Forms.Application.Current.SavePropertiesAsync();

			// Unlike the other toggles, this always speaks, so the user hears both turning values
			// on and turning them off.
			string check = "not ";

			if (cue)
			{
				check = "";
			}

			await DesktopClient.SpeakTextAsync($"I will {check} read the values entered into the prompt fields.", true, false);
		}

		/// <summary>
		/// Gets the external IP address.
		/// </summary>
		/// <returns>The external IP.</returns>
		public string GetExternalIP()
		{
			// Downloads a page and returns the text between the first ": " and the next "</"; for
			// a body like "X: value</p>" it returns "value". Any failure returns "Not available".
			try
			{
				string url = "http://checkip.dyndns.com/";
				string response = (new System.Net.WebClient().DownloadString(url));
				int first = response.IndexOf(": ", StringComparison.OrdinalIgnoreCase) + 2;
				int last = response.IndexOf("</", first, StringComparison.OrdinalIgnoreCase);
				return response.Substring(first, last - first);
			}
			catch
			{
				return "Not available";
			}
		}

		/// <summary>
		/// Confirms application is closing
		/// </summary>
		/// <returns>The application closing.</returns>
		public override async Task<bool> EvtetroApplicationClosing()
		{
			// With no server in the field or in stored settings, this shows an error, refocuses
			// the server field and returns true; otherwise it returns false.
			if (GetField("Server").Value.IsNullOrEmpty() || GlobalProgramSettings.Settings.Default.Server.IsNullOrEmpty())
			{
				await DesktopClient.ShowMessageBoxAsync("Error", "Please setup the SERVER before leaving.");
				CurrentField = GetField("Server");
				DesktopClient.ActivateInputFor(CurrentField.Name);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Speeds the test.
		/// </summary>
		/// <returns>The test.</returns>
		public virtual async void SpeedTest()
		{
			// async void, so callers cannot await it and its exceptions stay inside its own catch
			// block. The port text goes into the Settings dictionary before the test.
			var watch = new Stopwatch();
			DesktopClient.Settings["Port"] = CurrentField.Value = DesktopClient.activeTextBox.Text;
			long result = 0;
			byte[] response;
			DesktopClient.LockScreen("Testing network throughput...");

			try
			{
				using (var client = new WebClient())
				{
					watch.Start();
					// A 1 MB test file is downloaded first. The rate is bytes per millisecond
					// times 1000, using integer division: 1,048,576 bytes in 400 ms gives 2621 ×
					// 1000 = 2,621,000 bytes per second.
					response = await client.DownloadDataTaskAsync(new Uri($"https://{DesktopClient.GetStringSetting("Server")}:{DesktopClient.GetStringSetting("Port")}/api/test/getspeedtestfile?mb={1}&ticks={DateTime.Now.Ticks}"));
					watch.Stop();
					result = ((response.Length) / watch.ElapsedMilliseconds) * 1000;
				}

				// When the small download is quick (under 3 s), a 50 MB file is fetched for a
				// steadier figure, and its result replaces the first.
				if (watch.ElapsedMilliseconds < 3000)
				{
					using (var client = new WebClient())
					{
						watch.Start();
						response = await client.DownloadDataTaskAsync(new Uri($"https://{DesktopClient.GetStringSetting("Server")}:{DesktopClient.GetStringSetting("Port")}/api/test/getspeedtestfile?mb={50}&ticks={DateTime.Now.Ticks}"));
						watch.Stop();
						result = ((response.Length) / watch.ElapsedMilliseconds) * 1000;
					}
				}

				// The last downloaded bytes are uploaded back. On success, the upload rate comes
				// from the response's DecimalValue divided by its Int64Value, times 1000; on
				// failure, the dialog shows the response's error text instead.
				var resp = JsonConvert.DeserializeObject<ResponseSet>(new Evtetro.WMS.Native.FileSourceUploader().UploadFileToRemoteUrl($"https://{DesktopClient.GetStringSetting("Server")}:{DesktopClient.GetStringSetting("Port")}/api/test/PostSpeedTestFile?id=test", "test", DeviceSettings.DeviceId, response));
				long result2 = 0;

				if (resp.BooleanValue)
				{
					result2 = ((long)resp.DecimalValue / resp.Int64Value) * 1000;
				}

				// The screen is unlocked before the result dialog so the dialog can be dismissed.
				DesktopClient.UnlockScreen();
				await DesktopClient.ShowMessageBoxAsync("Speed Test Results", $"Network Speed:\n Download: {result.SizeSuffix()}\n Upload: { (result2 > 0 ? result2.SizeSuffix() : resp.ErrorDescription)}");
			}
			catch (Exception ex)
			{
				// On any failure the error is logged, the screen unlocked, and the error dialog
				// shown from a task that is not awaited.
				LogWriterClass.WriteErrorLog("Settings.SpeedTest", ex, "None");
				DesktopClient.UnlockScreen();
				Task.Run(async () =>
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Could not perform the network speed test.");
				});
			}
		}

		/// <summary>
		/// Shows the sync log.
		/// </summary>
		public void ShowSyncLog()
		{
			// Pushes the sync settings page without awaiting the navigation.
			Navigation.PushAsync(new Sync100Settings());
		}

		/// <summary>
		/// Shows the speech settings.
		/// </summary>
		public void ShowSpeechSettings()
		{
			// Pushes the speech settings page without awaiting the navigation.
			Navigation.PushAsync(new TextToSpeechPage());
		}

        /// <summary>
        /// Toggles the scanner attached.
        /// </summary>
        private void ToggleScannerAttached()
        {
            // Fire and forget, like the other toggle wrappers.
            ToggleScannerAttachedAsync();
        }

		/// <summary>
		/// Toggles the scanner attached async.
		/// </summary>
        private async Task ToggleScannerAttachedAsync()
        {
            // A missing key counts as false; the flipped value is saved and then copied to the
            // client's ScannerAttached flag.
            bool cue = false;
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("BtScannerAttached"))
            {
                cue = (bool)Xamarin.Forms.Application.Current.Properties["BtScannerAttached"];
            }

            // Toggle scanner attached
            cue = !cue;

            // Update to new scanner attached setting
            Xamarin.Forms.Application.Current.Properties["BtScannerAttached"] = cue;
            await Xamarin.Forms.Application.Current.SavePropertiesAsync();

            DesktopClient.ScannerAttached = cue;
        }

        /// <summary>
        /// Fire and forget; ServerLookupAsync reports its own "No servers found" message.
        /// </summary>
        private void ServerLookup()
        {
            ServerLookupAsync();
        }

        private async Task ServerLookupAsync()
        {
            // The screen stays locked for the whole discovery; the 500 ms pause after unlocking
            // comes before any dialog.
            DesktopClient.LockScreen("Searching for ConnectIt servers...");
            await GetServersAsync();
            DesktopClient.UnlockScreen();
            await Task.Delay(500);
            if (!servers.Any())
            {
                await DesktopClient.ShowMessageBoxAsync("Error", "No servers found");
                DesktopClient.ActivateInputFor(CurrentField);
                return;
            }

            HashSet<UdpServer> srv = servers;

            UdpServer serv;
            // A single responder is taken without asking; with several, a lookup list is shown,
            // and a null pick leaves everything unchanged.
            if (servers.Count == 1)
            {
                serv = servers.First();
            }
            else
            {
                serv = await DesktopClient.ShowLookupAsync<UdpServer>("Server Lookup", null, srv);
            }

            if (serv != null)
            {
                // The chosen server runs through the same entry path as typed input:
                // ServerProceedAsync rebuilds the fields, then the port is filled and
                // PortProceedAsync saves it and closes the screen.
                CurrentField = GetField("Server");
                GetField("Server").Value = DesktopClient.activeTextBox.Text = serv.Address;

                await ServerProceedAsync();
                CurrentField = GetField("Port");
                CurrentField.Value = DesktopClient.activeTextBox.Text = serv.Port.ToString();
                await PortProceedAsync();
            }
        }

        private async Task GetServersAsync()
        {
            // Probes ports 50000 to 50100 inclusive, 101 in all, at the same time, waits for every
            // probe, and logs the total time.
            servers.Clear();
            Stopwatch timer = Stopwatch.StartNew();

            var findservers = new List<int>();

            for (int y = 50000; y <= 50100; y++)
            {
                findservers.Add(y);
            }

            await Task.WhenAll(findservers.Select(PortCheckerAsync));

            timer.Stop();
            LogWriterClass.WriteLog("Settings.GetServersAsync", $"Time to find servers: {timer.ElapsedMilliseconds}ms", "None");
        }

        /// <summary>
        /// Runs on the thread pool and sends an ASCII probe to the configured broadcast address at
        /// one port. Every reply that differs from the probe text adds its sender's address, paired
        /// with that port, to servers.
        /// </summary>
        private Task PortCheckerAsync(int port)
        {
            return Task.Run(() =>
            {

                Stopwatch timer = Stopwatch.StartNew();

                var data = Encoding.ASCII.GetBytes("Manufacturing100");
                var run = true; 
                try
                {
                    using (var client = new UdpClient())
                    {
                        // Receive overwrites this endpoint with each reply's sender.
                        var endpoint = new IPEndPoint(IPAddress.Any, 0);
                        client.EnableBroadcast = true;
                        // The loop has no other exit, so it ends when Receive throws, normally
                        // after this 300 ms timeout; the empty catch swallows that, and the using
                        // block disposes the client.
                        client.Client.ReceiveTimeout = 300;
                        client.Send(data, data.Length, new IPEndPoint(IPAddress.Parse(GlobalProgramSettings.Settings.Default.BroadcastAddress), port));

                        while (run)
                        {
                            var address = client.Receive(ref endpoint);
                            var json = ASCIIEncoding.ASCII.GetString(address);
                            // Another probe of this search, caught by a socket on an ephemeral port in the range, is no server.
                            if (json == Encoding.ASCII.GetString(data))
                                continue;
                            // Up to 101 probe tasks add to the shared set at once, so the lock
                            // keeps the HashSet consistent.
                            lock (locker)
                            {
                                servers.Add(new UdpServer() { Address = endpoint.Address.ToString(), Port = port});
                            }
                        }
                        client.Close();
                    }
                }
                catch (Exception)
                {
                }

                run = false;
                timer.Stop();
            });
        }
    }
}
