/*
 * Each test starts a ServerRun, runs the device process on a fresh home folder with a script of
 * taps, typed text, picks and answers, then checks the printed screens and the server's request
 * log. The device keeps its settings in its home folder, so a second DeviceRun.Start on the same
 * folder, as in the Settings test, sees the server and switches that the first run stored. Screens
 * are found in three ways: by their alert text, through After for the text that follows the n-th
 * run of a command, or by position counted from the end. Each test deletes its home folder. Tests
 * that build a data file delete it only after the server using it has been disposed.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace WMS.Tests
{
    /// <summary>
    /// The general jobs: Settings (server search, switches, Test, Sync), the Updater, Login with the
    /// home tiles, Status and In Process, Logout, and the errors of a wrong password, an unknown user
    /// and an unreachable server.
    /// </summary>
    public class GeneralTests
    {
        /// <summary>
        /// Logs in from the home page. The second enter after the password belongs to every login
        /// in this class, and callers append their own steps with Concat.
        /// </summary>
        static string[] Login(string user, string password) => new[] { "tap Login", "type " + user, "enter", "type " + password, "enter", "enter" };

        // data.json with a labor line of JDS in ABC that failed to pass the import.
        static string DataWithARejectedPost() => ServerRun.DataFile(data => data["Posts"] = JsonNode.Parse(@"[
                { ""CompanyCode"": ""ABC"", ""UserCode"": ""JDS"", ""TranCode"": 73, ""Status"": ""Rejected"", ""Error"": ""Work ticket WT1002 is closed."", ""Header"": { ""EmployeeNo"": ""0100"", ""WorkTicketNo"": ""WT1002"", ""WorkTicketStep"": ""010"" } }
            ]"));

        /// <summary>
        /// Uses two device runs on one home folder. The first has no settings yet, so it must find
        /// the server through the broadcast search, flip the switches and run Test. The second
        /// reads the stored server, logs in and reaches Sync.
        /// </summary>
        [Fact]
        public void SettingsFindsTheServer_StoresTheSwitches_TestsTheServer_AndOpensSync()
        {
            using (var server = new ServerRun())
            {
                var home = DeviceRun.NewHome();
                var run = DeviceRun.Start(home, server,
                    "tap Settings", "tap Validation Audio", "tap Keyboard Visible", "tap Port", "tap Test", "answer OK", "back");

                // The search found the server: its setup came, so Login is on.
                Assert.True(DeviceRun.IsHome(run.Screens[0]));
                Assert.Contains("  <Login>\n", run.Screens[0]);
                Assert.Contains("UDP search from", server.Log);
                // Exactly one forced setup request was answered 200, which means the search result
                // fetched the setup once.
                Assert.Equal(1, server.Requests("GET /api/MFSetup/Get?", "&force=True -> 200"));
                // The device writes the address and port it found to settings.xml in the home
                // folder, so the file is read after the run has quit.
                var settings = File.ReadAllText(Path.Combine(home, "settings.xml"));
                Assert.Contains("<Server>" + ServerRun.Address + "</Server>", settings);
                Assert.Contains("<Port>" + ServerRun.Port + "</Port>", settings);

                // Validation audio turns the other two off and locks them; the keyboard switch goes to settings.xml.
                var switches = run.Screens.First(s => s.Contains("[Keyboard Visible: on]"));
                Assert.Contains("[Validation Audio: on]", switches);
                Assert.Contains("[Audio Cues (popups and labels): off] (off)", switches);
                Assert.Contains("<AlwaysShowKeyboard>true</AlwaysShowKeyboard>", File.ReadAllText(Path.Combine(home, "settings.xml")));
                // ValidationAudio is kept in the forms property store under the home's
                // .local/share, not in settings.xml. The pattern allows any element names around
                // the key and its true value.
                var properties = File.ReadAllText(Path.Combine(home, ".local", "share", "PropertyStore.forms"));
                Assert.Matches("ValidationAudio</[^>]+><[^>]+>true<", properties);

                // The Server Test alert shows the versions that the single Test/Get request
                // returned.
                Assert.Contains(run.Screens, s => s.Contains("** alert: Server Test - ") && s.Contains(" Version: 20.5.1.4 MAS Version: 6.20.1.0 Portal Companies: 3"));
                Assert.Equal(1, server.Requests("GET /api/Test/Get -> 200"));
                // After back, the run ends on the home page with the server shown as Connected.
                Assert.True(DeviceRun.IsHome(run.Last));
                Assert.Contains("  Connected\n", run.Last);

                // Sync shows on the Port field once a user is logged in, and opens the Sync page.
                var sync = DeviceRun.Start(home, server, Login("JDS", "Shop#2024").Concat(new[] { "tap Settings", "tap Port", "tap Sync" }).ToArray());
                // The second-to-last screen is Settings after the tap on Port, which now offers
                // Sync. The last screen is the Sync page that the tap opened.
                Assert.Contains("{Sync}", sync.Screens[sync.Screens.Count - 2]);
                Assert.Contains("<Sync Now>", sync.Last);
                Assert.Contains("<Reload Now>", sync.Last);
                Directory.Delete(home, true);
            }
        }

        /// <summary>
        /// The server listens on 50000, so the port the search finds and the demo account's port
        /// are equal. The demo-on and demo-off screens therefore differ only in the (off) marks on
        /// Server and Port and in the DeviceId.
        /// </summary>
        [Fact]
        public void SpeedTestMeasuresBothWays_DemoAccountReachesTheServerAndGivesThePreviousOneBack()
        {
            // The demo account's server is the device's server address at the code's port 50000.
            using (var server = new ServerRun("--port", "50000"))
            {
                var home = DeviceRun.NewHome();
                // Settings is tapped three times: at the start, after the Speed Test's back, and
                // after turning Demo Account on closed Settings. After("tap Settings", 3) reads
                // that last one. The two Demo Account taps turn the demo on and then off.
                var run = DeviceRun.Start(home, server, "tap Settings", "enter", "tap More", "tap Speed Test", "answer OK", "back",
                    "tap Settings", "tap Demo Account", "tap Settings", "tap Demo Account");

                // The first Settings screen shows the Version field but does not allow it to be
                // edited.
                Assert.Contains("[Version: 1.0.0.0] (off)", run.After("tap Settings"));
                Assert.Matches(@"\*\* alert: Speed Test Results - Network Speed: Download: [\d.]+ \w+ Upload: [\d.]+ \w+ \[OK\]", run.After("tap Speed Test"));
                // The measurement takes one 1 MB download and one upload.
                Assert.Equal(1, server.Requests("GET /api/test/getspeedtestfile?mb=1&", "-> 200"));
                Assert.Equal(1, server.Requests("POST /api/test/PostSpeedTestFile?id=test -> 200"));

                // Demo on: Settings closes, connected to the server with Login on; Settings shows the demo device.
                var demoOn = run.After("tap Demo Account");
                Assert.True(DeviceRun.IsHome(demoOn));
                Assert.Contains("  Connected\n", demoOn);
                // After cuts the text before the next command's echo, so this screen ends exactly
                // at an enabled Login with no (off) after it.
                Assert.EndsWith("  <Login>", demoOn);
                Assert.Equal(1, server.Requests("GET /api/MFSetup/Get?deviceId=0011AABB22CC&", "-> 200"));
                Assert.Contains($"[Server: {ServerRun.Address}] (off)\n  [Port: 50000] (off)\n  [DeviceId: 0011AABB22CC] (off)", run.After("tap Settings", 3));
                // Demo off: the server and port from before, and the device's own id.
                Assert.Contains($"[Server: {ServerRun.Address}]\n  [Port: 50000]\n  [DeviceId: 020000000000] (off)", run.After("tap Demo Account", 2));
                Assert.Contains("[Demo Account: off]", run.After("tap Demo Account", 2));
                Directory.Delete(home, true);
            }
        }

        /// <summary>
        /// The script opens the Updater twice. It updates the first time (pick 2) and restores the
        /// second time (pick 3). Each wait 6 gives the device's ping loop time to see the service
        /// go down and come back up.
        /// </summary>
        [Fact]
        public void TheUpdaterUpdatesTheServiceAndRestoresIt()
        {
            using (var server = new ServerRun())
            {
                var home = DeviceRun.NewHome();
                var run = DeviceRun.Start(home, server,
                    "wait 6", "tap Settings", "tap Update Server", "type secret", "enter", "pick 2", "answer OK", "wait 6",
                    "tap Update Server", "type secret", "enter", "pick 3", "answer OK", "wait 6");

                // The version the ping reported is the current one.
                var update = run.Screens.First(s => s.Contains(" Maintenance\n"));
                Assert.Contains("1. Current | 20.5.1.4", update);
                Assert.Contains("2. Update | 20.6.1.0", update);
                Assert.Contains("3. Restore | 20.5.0.3", update);
                Assert.Contains(run.Screens, s => s.Contains("** alert: Process Started - "));
                // The service went down while it updated, came back with the new version, and the Updater closed.
                Assert.Contains(run.Screens, s => s.StartsWith("== Settings\n") && s.Contains(": 20.6.1.0]"));
                // The last Maintenance screen comes from the second opening, after the update. The
                // update version is now current, and the version that was current before has
                // become the restore point.
                var restore = run.Screens.Last(s => s.Contains(" Maintenance\n"));
                Assert.Contains("1. Current | 20.6.1.0", restore);
                Assert.Contains("2. Update | Already Current", restore);
                Assert.Contains("3. Restore | 20.5.1.4", restore);
                // After the restore, the run ends on a screen that shows the old version again.
                Assert.Contains(": 20.5.1.4]", run.Last);

                Assert.Equal(1, server.Requests("GET /api/Update/KickOffUpdate -> 200"));
                Assert.Equal(1, server.Requests("GET /api/Update/KickOffRestore -> 200"));
                // Subtracting the Update/Get requests with product=MF leaves two, matching the two
                // openings of the Updater.
                Assert.Equal(2, server.Requests("/api/Update/Get?") - server.Requests("&product=MF"));
                // At least one ping was answered 503 while the service was updating. The exact
                // count depends on timing, so only a lower bound is checked.
                Assert.True(server.Requests("GET /api/Ping/GetPingSimple?", "-> 503") > 0);
                Directory.Delete(home, true);
            }
        }

        /// <summary>
        /// The Time Entry punch and the Labor Tracking track-in become the two headers waiting for
        /// import. The rejected post from the data file is the one failed record named in the
        /// Status alert. Login at the end logs the user off.
        /// </summary>
        [Fact]
        public void LoginShowsTheTiles_StatusOpensInProcess_LoginAgainLogsOff()
        {
            var data = DataWithARejectedPost();
            using (var server = new ServerRun("--data", data))
            {
                var home = DeviceRun.NewHome();
                var run = DeviceRun.Start(home, server, Login("JDS", "Shop#2024").Concat(new[]
                {
                    "tap Time Entry", "type 10-0105", "enter", "tap Track In", "type 10-0105", "enter", "tap Track Out", "back",
                    "tap Labor Tracking", "type 20-0210", "enter", "type WT3001-010", "enter", "tap Track In", "back",
                    // In Process: by code, by employee, the record's detail; No backs up, Cancel (back) goes to the codes.
                    "tap Status", "answer Show In Process", "pick 1", "pick 1", "pick 1", "answer No", "back",
                    "pick 2", "pick 1", "pick 1", "answer Yes",
                    "tap Login",
                }).ToArray());

                // The first screen that shows the user and company is the home page right after
                // login, with the six tiles and Status.
                var tiles = run.Screens.First(s => s.Contains("JDS ABC"));
                foreach (var tile in new[] { "Material Issues", "Labor Tracking", "Material Completion", "Status Change", "Time Entry", "Material Auto Issue" })
                    Assert.Contains("  <" + tile + ">\n", tiles);
                Assert.Contains("  <Status>\n", tiles);
                Assert.Equal(1, server.Requests("GET /api/WMSLogin/Logon"));
                Assert.Equal(1, server.Requests("GetUpdatedMultiBinStatus4Warehouse?companyCode=ABC&warehouseList='000',%20'002'"));

                Assert.Contains("** alert: Import Status - You have 2 headers waiting for import, and 1 record that failed to pass the import process. [Ok] [Show In Process]", run.After("tap Status"));
                // The picks in order: pick 1 opens the Labor Tracking employees, pick 1 the
                // employee's records, and pick 1 one record's detail, where No backs up and back
                // returns to the codes. Then pick 2 opens the Time Entry employees and the fourth
                // pick 1 opens the punch list. So After("pick 1", 2) and After("pick 1", 4) are
                // the two record lists.
                var byCode = run.After("answer Show In Process");
                Assert.Contains("1. Labor Tracking Record: 1", byCode);
                Assert.Contains("2. Time Entry Record: 1", byCode);
                Assert.Contains("1. Employee: Chen, Lee Record: 1", run.After("pick 1"));
                // The open labor line: its start, no end and no hours yet.
                Assert.Matches(@"1\. Work Ticket: WT3001-010 Department: 20 Activity Code: MILL Status Code: OPEN Work Center: CNC1 Start Date: \S+ End Date: Hours: Quantity: 0$", run.After("pick 1", 2));
                Assert.Contains("1. Employee: Turner, Sam Record: 1", run.After("pick 2"));
                // The punch the run tracked in and out, with the hours between.
                Assert.Matches(@"1\. Start Date: \d+/\d+/\d{4} [\d:]+ [AP]M End Date:\d+/\d+/\d{4} [\d:]+ [AP]M Hours:0 hr\. 0 min\. \d+ sec\.$", run.After("pick 1", 4));

                // Login again logs off: the logo screen without tiles, user or Status.
                Assert.Equal(1, server.Requests("GET /api/WMSLogin/LogOff"));
                // Login, tapped while logged in, leaves the logo screen with no user, Status or
                // tiles, and Login is still offered.
                Assert.DoesNotContain("JDS ABC", run.Last);
                Assert.DoesNotContain("<Status>", run.Last);
                Assert.DoesNotContain("<Time Entry>", run.Last);
                Assert.Contains("  <Login>\n", run.Last);
                Directory.Delete(home, true);
            }
            // The data file is removed only after the using block has disposed the server that
            // read it.
            File.Delete(data);
        }

        /// <summary>
        /// The server is disposed from the test thread while the device still runs in a task, so
        /// the device's next In Process request cannot reach it.
        /// </summary>
        [Fact]
        public void InProcessShowsTheErrorAndCloses_WhenTheServerIsGoneWhileBrowsing()
        {
            var home = DeviceRun.NewHome();
            var away = new ServerRun();
            Task<DeviceRun> run;
            try
            {
                // DeviceRun.Start blocks until the device quits, so it runs on a task while this
                // thread watches the server log. The wait 8 step holds the device until the server
                // is gone, before the second pick 1 asks for the records.
                run = Task.Run(() => DeviceRun.Start(home, away, Login("JDS", "Shop#2024").Concat(new[]
                {
                    "tap Time Entry", "type 10-0105", "enter", "tap Track In", "back",
                    "tap Status", "answer Show In Process", "pick 1", "wait 8", "pick 1", "answer OK",
                }).ToArray()));
                // The server goes away once the employees of the code are listed.
                while (away.Requests("/api/Utilities/GetMFTransactionInProcessByCode") == 0 && !run.IsCompleted)
                    Thread.Sleep(200);
            }
            finally
            {
                // Disposing in finally also stops the server if the wait throws. The loop ends as
                // soon as the device has finished, so it cannot wait forever when the by-code
                // request never arrives.
                away.Dispose();
            }
            // Result waits for the device to quit. If the run failed or timed out, it rethrows
            // that exception wrapped in an AggregateException.
            var result = run.Result;
            // The second pick 1 gives the In Process error because the server is gone. After OK,
            // the page closes back to the home tiles.
            Assert.Contains("** alert: In Process Error - ", result.After("pick 1", 2));
            Assert.Contains("  <Time Entry>\n", result.Last);
            Directory.Delete(home, true);
        }

        /// <summary>
        /// The --older setup logs TOM on another device. Answering Yes moves the login to this
        /// device through ReassignUserDevice, and the home page then shows the older labor tiles,
        /// three of them off.
        /// </summary>
        [Fact]
        public void TomOnAnotherDeviceIsAskedToMoveHere_AndGetsTheOlderLaborTiles()
        {
            using (var server = new ServerRun("--older"))
            {
                var home = DeviceRun.NewHome();
                var run = DeviceRun.Start(home, server, Login("TOM", "tom123").Concat(new[] { "answer Yes" }).ToArray());

                Assert.Contains(run.Screens, s => s.Contains(" User is already logged on Device 'Dock scanner 2'. Do you want to log it off there and continue on this device? [Yes] [No]"));
                Assert.Equal(1, server.Requests("GET /api/WMSLogin/ReassignUserDevice?deviceID="));
                Assert.Contains("TOM ABC", run.Last);
                foreach (var tile in new[] { "Labor Entry", "Status Update", "Time Card" })
                    Assert.Contains("  <" + tile + ">\n", run.Last);
                foreach (var tile in new[] { "Parts Usage", "Make To Stock", "Auto Issue" })
                    Assert.Contains("  <" + tile + "> (off)\n", run.Last);
                Directory.Delete(home, true);
            }
        }

        /// <summary>
        /// The run makes three failed logins. Each OK returns to the login page, and each user is
        /// checked once through LoginMFUser/Get, but Logon is never called.
        /// </summary>
        [Fact]
        public void AWrongPasswordAndUnknownUsersGetTheLoginError()
        {
            using (var server = new ServerRun())
            {
                var home = DeviceRun.NewHome();
                var run = DeviceRun.Start(home, server,
                    "tap Login", "type JDS", "enter", "type wrong", "enter", "answer OK",
                    "type KEN", "enter", "type ken2019", "enter", "answer OK",
                    "type ZZZ", "enter", "type abc", "enter", "answer OK");

                Assert.Equal(3, run.Screens.Count(s => s.Contains("** alert: Error - Password or UserId is not valid. [OK]")));
                // The run ends on the login page with the User ID field empty.
                Assert.Contains("[User ID: ]*", run.Last);
                Assert.Equal(0, server.Requests("/api/WMSLogin/Logon"));
                foreach (var user in new[] { "JDS", "KEN", "ZZZ" })
                    Assert.Equal(1, server.Requests("GET /api/LoginMFUser/Get?", "&userid=" + user + " -> 200"));
                Directory.Delete(home, true);
            }
        }

        /// <summary>
        /// The device is started without a ServerRun, so no certificate is set and the search on
        /// the fresh home finds nothing.
        /// </summary>
        [Fact]
        public void AnUnreachableServerIsReported_AndLoginStaysOff()
        {
            var home = DeviceRun.NewHome();
            // No server answers the search on a fresh home: the address is typed with a port nothing listens on.
            var run = DeviceRun.Start(home, "answer OK", "type " + ServerRun.Address, "enter", "type 50078", "enter", "answer OK", "wait 6",
                "tap Settings", "tap Port", "tap Test");

            // The very first screen carries the failed search. After its OK, the script types the
            // address and the unused port 50078, and the second OK answers the failed attempt to
            // reach it.
            Assert.Contains("** alert: Error - No servers found [OK]", run.Screens[0]);
            Assert.Contains(run.Screens, s => s.Contains("** alert: Server Error - Cannot reach the server at " + ServerRun.Address + ":50078"));
            // The ping loop shows the server as not connected; without a setup there is no one to log in.
            var homeScreen = run.Screens.Last(DeviceRun.IsHome);
            Assert.Contains("  NotConnected\n", homeScreen);
            Assert.Contains("  <Login> (off)\n", homeScreen);
            // The final Test from Settings reports the server as not available.
            Assert.Contains("** alert: Server Test - Server is not available", run.Last);
            Directory.Delete(home, true);
        }
    }
}
