/*
 * Defines the launcher screen's application, which starts with no fields and two actions, Login
 * and Settings, and hands control to other applications through DesktopClient. Login first removes
 * any Status and Submit actions from the current application. It then stops with an error when any
 * company in the device setup uses the ACS or SWK multibin type. A PBKDF2 helper checks a string
 * against a stored hash record. The submit flow asks for confirmation, locks the launcher screen
 * while SubmitAll runs, and unlocks it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Properties;
using Evtetro.WMS.Desktop.Services;
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop
{
    public static class ColumnName
    {
        public static readonly string Order = "Order";
        public static readonly string Item = "Item";
        public static readonly string Warehouse = "Warehouse";
    }

    public static class HashValidator
    {
        private static byte[] PBKDF2(string value, byte[] salt, int iterations, int outputBytes)
        {
            // This constructor uses HMAC-SHA1, and the iteration count must be set before GetBytes
            // for it to take effect.
            var pbkdf2 = new System.Security.Cryptography.Rfc2898DeriveBytes(value, salt);
            pbkdf2.IterationCount = iterations;
            return pbkdf2.GetBytes(outputBytes);
        }

        /// <summary>
        /// goodHash must have the form iterations:base64 salt:base64 hash. With fewer than three
        /// parts indexing throws, and a non-numeric first part makes Int32.Parse throw. The derived
        /// key is as long as the stored hash, so a 24-byte stored hash is compared with 24 derived
        /// bytes.
        /// </summary>
        public static bool ValidateHash(this string value, string goodHash)
        {
            char[] delimiter = { ':' };
            string[] split = goodHash.Split(delimiter);
            int iterations = Int32.Parse(split[0]);
            byte[] salt = Convert.FromBase64String(split[1]);
            byte[] hash = Convert.FromBase64String(split[2]);

            byte[] testHash = PBKDF2(value, salt, iterations, hash.Length);
            return SlowEquals(hash, testHash);
        }

        /// <summary>
        /// The length difference and every byte XOR are ORed into diff with no early exit, so any
        /// mismatch leaves it nonzero. For lengths 20 and 24, 20 XOR 24 is 12, giving false.
        /// </summary>
        private static bool SlowEquals(byte[] a, byte[] b)
        {
            uint diff = (uint)a.Length ^ (uint)b.Length;
            for (int i = 0; i < a.Length && i < b.Length; i++)
                diff |= (uint)a[i] ^ (uint)b[i];
            return diff == 0;
        }
    }

    public class LauncherApplication : EvtetroApplication
    {
        public LauncherApplication()
            : base("Evtetro", "Launcher", ApplicationMode.OneByOne)
        {
            Fields = new List<Field>();
            Actions = new List<FieldAction>
            {
                new FieldAction("Login", Resources.Login, new DoAction(DoLogin), ""),
                new FieldAction("Settings", Resources.Settings, new DoAction(ShowSettings), "")
            };
        }

        void ShowSettings()
        {
            DesktopClient.RunApplication("Settings", "", "");
        }

        void DoLogin()
        {
            // The returned task is not awaited, so DoLogin returns before any message box is
            // answered.
            DoLoginAsync();            
        }

        async Task DoLoginAsync()
        {            
            if (DesktopClient.LoginPerformed)
            {
                var login = DeviceSettings.CurrentProfile;
                DesktopClient.UpdateView("", false);
            }            
            // This also drops the Status action that ShowSubmit adds.
            DesktopClient.CurrentApplication.Actions.RemoveAll(a => a.Name == "Status");
            DesktopClient.CurrentApplication.Actions.RemoveAll(a => a.Name == "Submit");

            if (DeviceSettings.Setup.Companies.Any(c => c.MultiBinType.Equals("ACS") || c.MultiBinType.Equals("SWK")))
            {
                await DesktopClient.ShowMessageBoxAsync("Error", "This product does not work with Multibin.", false, false, false);
                DesktopClient.UpdateView("", false);           
            }
            else
            {
                DesktopClient.RunApplication("Login", "", "");
            }
        }

        public void ShowSubmit()
        {
            // The action is added to the Launcher entry, and UpdateView redraws so that it
            // appears.
            DesktopClient.Applications["Launcher"].Actions.Add(new FieldAction("Status", Resources.Tool_CheckData, new DoAction(CheckStatus), "Status"));

            DesktopClient.UpdateView("", false);
        }

        public void CheckStatus()
        {
            DesktopClient.CheckStatus();
        }

        public void DoSubmitAll()
        {
            // Runs on the thread pool, while the dialog and submission are marshalled to the main
            // thread. An exception's message is kept and shown only after the screen is unlocked.
            Task.Run(async () => {
                bool error = false;
                string message = string.Empty;

                try
                {
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        if (await DesktopClient.ShowMessageBoxAsync("Confirmation", "You are about to apply the data collected to your server.  Is it OK to proceed?", true, false, false) == DialogResult.Yes)
                        {
                            DesktopClient.LockLauncherScreen("Please wait. Posting collected data..");
                            var responses = await SubmitAll();
                            // A null response shows no report.
                            if (responses != null)
                            {
                                await DesktopClient.ShowMessageBoxAsync("Report", responses.StringValue + responses.ErrorDescription, false, false, false);
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    error = true;
                    message = ex.Message;
                }
                finally
                {
                    // This runs even when the user declines, although the screen was never locked
                    // in that case.
                    DesktopClient.UnlockLauncherScreen();
                }
                if (error == true)
                    await DesktopClient.ShowMessageBoxAsync("Error", message, false, false, false);
            });
        }
    }
}
