/*
 * Polls the server with a ping on a timer and reports each result through eventServerStatus as
 * connected, offline or unauthorized. Each check stops the timer and runs the ping on a background
 * task. It stores the returned version and logging flag in settings, then rearms a timer: 30
 * seconds after success, or 5 seconds after failure or while an update check is active. bRunTask
 * gates the rearming, so disabling lets a pending check finish but schedules no more. After a
 * success it also creates the hub if the hub is not connected.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using Evtetro.Common;
using Evtetro.Common.GlobalProgramSettings;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Services
{
	public class CheckForServerEventArgs : EventArgs
	{
		public readonly bool IsConnected;
		public readonly string Message;

		public CheckForServerEventArgs(bool isConnected, string message)
		{
			IsConnected = isConnected;
			Message = message;
		}
	}

	public class CheckForServerService
	{
		#region Private members
		private readonly PingService _pingService;

		#endregion
		public event CheckForServerEvent eventServerStatus;

		Timer timer;

		const long waitTimeGood = 30000; // 30 seconds
		const long waitTimeOff = 5000; // 5 seconds


		bool _inUpdateCheck = false;
		bool bRunTask;
		bool _isConnected;
		bool _enableLogging;
		public bool IsTimerEnabled
		{
			get { return timer.Enabled && bRunTask; }
		}

		public string ConnectItVersion
		{ get; set; }
		public bool IsConnected
		{
			get { return _isConnected; }
			set { _isConnected = value; }
		}

		public bool EnableLogging
		{
			get { return _enableLogging; }
			set { _enableLogging = value; }
		}
		public CheckForServerService()
		{
			_pingService = new PingService();

			timer = new Timer();

			timer.Enabled = false;
			timer.Interval = waitTimeGood;
			timer.Elapsed += (a, b) =>
			{
				StartChecking();
			};
		}

		public void EnableCheckForServer()
		{
			// Calling this again while checking is enabled does nothing, so repeated calls cannot
			// start extra checks.
			if (bRunTask) return;

			bRunTask = true;
			StartChecking();
		}

		public void DisableCheckForServer()
		{
			bRunTask = false;
		}


		public void StartChecking()
		{
			timer.Stop();

			bool saved = bRunTask;
			bRunTask = false;
			Task checkTask = new Task(() => { GoCheckServerForConnection(); });
			bRunTask = saved;

			Task.Run(() =>
			{
				checkTask.Start();
			});
		}

		public void SetForUpdateCheck()
		{
			DisableCheckForServer();
			timer.Stop();
			// Polling drops to 5 seconds until ResetUpdateCheck. The Disable call comes first
			// because Enable returns early while already enabled.
			timer.Interval = waitTimeOff;
			_inUpdateCheck = true;
			EnableCheckForServer();

		}

		public void ResetUpdateCheck()
		{
			_inUpdateCheck = false;
			DisableCheckForServer();
			timer.Stop();
			timer.Interval = waitTimeOff;
			StartChecking();
		}



		private async void GoCheckServerForConnection()
		{
			timer.Stop();
			try
			{
				//update settings
				var productVersion = await _pingService.GetPingAsync((error) =>
				{
					_isConnected = false;
					RaiseMessage(false, "offline");

					timer.Interval = waitTimeOff;
					if (bRunTask) timer.Start();
				});

				ConnectItVersion = productVersion.StringValue.NullToEmptyString();
				EnableLogging = productVersion.Int32Value == 1;

				DesktopClient.Settings["ConnectIt"] = ConnectItVersion;
				DesktopClient.Settings["EnableDeviceLogging"] = EnableLogging.ToString();
				Evtetro.Common.GlobalProgramSettings.Settings.Default.EnableDeviceLogging = EnableLogging;
				Evtetro.Common.LogWriterClass.EnableLog = Evtetro.Common.GlobalProgramSettings.Settings.Default.EnableLogging;

				long newInterval = _inUpdateCheck ? waitTimeOff : waitTimeGood;

				//ping for Server succeeded
				if (productVersion.BooleanValue)
				{

					_isConnected = true;
					RaiseMessage(true, "connected");

					newInterval = _inUpdateCheck ? waitTimeOff : waitTimeGood;
				}
				else
				{
					// Matched as a lowercase substring, so an error of "Unauthorized request" is
					// reported as unauthorized. Any other failure is reported as offline, and both
					// retry after 5 seconds.
					if (productVersion.ErrorDescription.ToLower().Contains("unauth"))
					{
						_isConnected = false;

						RaiseMessage(false, "unauthorized");
					}
					else
					{
						_isConnected = false;
						RaiseMessage(false, "offline");
					}

					newInterval = waitTimeOff;
				}



				timer.Interval = newInterval;

				if (_isConnected && !DesktopClient.Hub.IsConnected)
				{
					DesktopClient.CreateHub();
				}
				// create brand new timer, nicely resetting the interval
				if (bRunTask)
				{
					timer = new Timer();
					timer.Enabled = false;
					timer.Interval = newInterval;
					timer.Elapsed += (a, b) =>
					{
						StartChecking();
					};
					timer.Start();
				}

			}
			catch (Exception)
			{
				timer.Interval = waitTimeOff;
				if (bRunTask) timer.Start();
			}
		}


		public void RaiseMessage(bool connected, string message)
		{
			if (eventServerStatus != null)
				eventServerStatus(null, new CheckForServerEventArgs(connected, message));
		}
	}
}
