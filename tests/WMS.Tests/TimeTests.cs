/*
 * Drives the device through the Time Entry and Time Card screens against a stub server, then
 * checks the screens captured after chosen steps and the requests in the server log. Each test
 * makes a fresh device home and starts the server plainly, with --older, or with --data pointing
 * at an edited copy of its data file. It then plays the shared login and a script of taps, typing,
 * enters, picks and alert answers. The home, and any temporary data file, are deleted only after
 * the server has been disposed.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Xunit;

namespace WMS.Tests
{
    public class TimeTests
    {
        /// <summary>
        /// Every script starts with these steps, so enter counts passed to After include the
        /// login's enters, and the first enter typed on a time screen is the fourth.
        /// </summary>
        static readonly string[] Login = { "tap Login", "type JDS", "enter", "type Shop#2024", "enter", "enter" };

        // Login takes three enters (user, password, company).
        [Fact]
        public void TimeEntryPunchesInAndOutReviewsAndSends()
        {
            var home = DeviceRun.NewHome();
            using (var server = new ServerRun())
            {
                var run = DeviceRun.Start(home, server, Login.Concat(new[]
                {
                    "tap Time Entry",
                    "enter", "answer OK",
                    "type 10-9999", "enter", "answer OK",
                    "type 10-0100", "enter", "tap Track In",
                    "tap Lookup", "pick 2", "tap Track In",
                    "type 100100", "enter", "tap Track Out",
                    "type 10-0105", "enter", "tap Track Out",
                    // Review lists the latest start first: Turner, then Lopez.
                    "tap Review", "pick 1", "tap More", "tap Record", "answer OK",
                    "pick 1", "tap End Time", "type 2359", "enter",
                    "back",
                    "tap Send", "answer Yes", "answer Results", "answer OK",
                    "tap Review", "answer OK",
                    "type 10-0100", "enter",
                }).ToArray());

                // The fourth enter submits an empty employee number and the fifth an unknown one;
                // each is refused with an alert before any punch screen opens.
                Assert.Contains("** alert: Error - Please enter an employee number.", run.After("enter", 4));
                Assert.Contains("** alert: Error - Employee not found.", run.After("enter", 5));
                // The sixth enter finds an employee with no open punch, so the toolbar offers
                // Track In.
                Assert.Contains("toolbar: {Track In}", run.After("enter", 6));
                Assert.Contains("[Employee: TURNER, SAM]", run.After("pick 2"));
                // The seventh enter, a number typed without its dash, finds Lopez already punched
                // in by the first Track In, so the toolbar offers Track Out.
                Assert.Contains("toolbar: {Track Out}", run.After("enter", 7));
                Assert.Contains("[Employee: LOPEZ, MARIA]", run.After("enter", 7));
                // The eighth enter reaches the employee punched in through the lookup, who also
                // has an open punch.
                Assert.Contains("toolbar: {Track Out}", run.After("enter", 8));
                // The first Review entry is the later start; deleting its record removes employee
                // 0105.
                Assert.Contains("** alert: Delete Complete - Employee 0105 has been removed.", run.After("tap Record"));
                // Review shows names in mixed case while the entry screen shows them in upper
                // case, so the two checks spell Lopez differently.
                Assert.Contains("[Employee: Lopez, Maria]", run.After("pick 1", 2));
                // The ninth enter confirms the end time typed as 2359.
                Assert.Contains("[End Time: 23:59]", run.After("enter", 9));
                Assert.Contains("** alert: Info - All records collected by User JDS have been imported properly.", run.After("answer Results"));
                // The second Review finds nothing once the send has imported every record.
                Assert.Contains("** alert: Review Empty - There are no employees for review.", run.After("tap Review", 2));
                // Lopez's punch was closed and sent: a new punch starts with Track In.
                Assert.Contains("[Employee: LOPEZ, MARIA]", run.Last);
                Assert.Contains("toolbar: {Track In}", run.Last);

                var log = server.Log;
                // Four posts match the four Track In and Track Out taps.
                Assert.Equal(4, log.Split('\n').Count(l => l.Contains("POST /api/TimeCard/PostPopulateTimeCardTransaction?companyCode=ABC -> 200")));
                Assert.Contains("GET /api/LaborEntry/ABC/EmployeeNumberLookup?filter=", log);
                Assert.Contains("GET /api/Delete/ABC/DeleteMFRecord?userID=JDS&tranCode=75&headerKey=2&detailKey=1 -> 200", log);
                // The 23:59 end time reaches the server as 11:59:00; the pattern leaves the dates,
                // whatever follows that time, and the total hours open.
                Assert.Matches(@"GET /api/TimeCard/UpdateEmployeeDateTime\?companyCode=ABC&userID=JDS&headerKey=1&startDate=\S+&endDate=\S+11:59:00\S*&totalHours=\S+ -> 200", log);
                Assert.Contains("GET /api/Populate/ProceedManufacturingTransactions?tranCode=75&companyCode=ABC -> 200", log);
            }
            Directory.Delete(home, true);
        }

        [Fact]
        public void TimeCardOnTheOlderSetupSendsAPunchInAndReviewDeletesThePunchOut()
        {
            var home = DeviceRun.NewHome();
            // The --older flag starts the server on the older setup, which this script reaches
            // through the Time Card tile.
            using (var server = new ServerRun("--older"))
            {
                var run = DeviceRun.Start(home, server, Login.Concat(new[]
                {
                    "tap Time Card",
                    "type 20-0210", "enter", "tap Track In",
                    "tap Send", "answer Yes", "answer OK",
                    "type 20-0210", "enter", "tap Track Out",
                    "tap Review", "pick 1", "tap More", "tap Record", "answer OK", "answer OK",
                    "type 20-0210", "enter",
                }).ToArray());

                // Only one employee is typed, so the fourth and fifth enters are the lookups
                // before and after the punch in is sent.
                Assert.Contains("toolbar: {Track In}", run.After("enter", 4));
                Assert.Contains("** alert: Success - Collected data was sent to be imported.", run.After("answer Yes"));
                // The sent punch in is the employee's open punch: its start comes back with Track Out.
                var start = run.After("enter", 4).Split('\n').First(l => l.Contains("[Start Time: "));
                Assert.Contains(start, run.After("enter", 5));
                Assert.Contains("toolbar: {Track Out}", run.After("enter", 5));
                Assert.Contains("1. Chen, Lee | Start Date: ", run.After("tap Review"));
                Assert.Contains("** alert: Delete Complete - Employee 0210 has been removed.", run.After("tap Record"));
                // The second OK dismisses the delete alert, and Review, now empty, says so.
                Assert.Contains("** alert: Review Empty - There are no employees for review.", run.After("answer OK", 2));
                // The punch out was deleted: the punch is still open.
                Assert.Contains(start, run.Last);
                Assert.Contains("toolbar: {Track Out}", run.Last);

                var log = server.Log;
                // Two posts, the punch in and the punch out; the later delete is a separate
                // DeleteMFRecord call.
                Assert.Equal(2, log.Split('\n').Count(l => l.Contains("POST /api/TimeCard/PostPopulateTimeCardTransaction?companyCode=ABC -> 200")));
                Assert.Contains("GET /api/Populate/ProceedManufacturingTransactions?tranCode=75&companyCode=ABC -> 200", log);
                Assert.Contains("GET /api/Delete/ABC/DeleteMFRecord?userID=JDS&tranCode=75&headerKey=2&detailKey=1 -> 200", log);
            }
            Directory.Delete(home, true);
        }

        [Fact]
        public void TimeEntryClosesWhenTheCompanySetsPunchesFromWorkTickets()
        {
            // First throws if the test assembly carries no ServerPath metadata; the data.json
            // beside that path is the server's own data.
            var serverPath = typeof(ServerRun).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ServerPath").Value;
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(serverPath), "data.json")));
            // Only the parsed copy is changed, so the server's file and other tests keep the
            // original setting.
            data["Companies"].AsArray().First(c => (string)c["ERPCode"] == "ABC")["SetInOutTimeFromDirectTime"] = "Y";
            // A GUID in the name keeps each run's copy separate.
            var dataPath = Path.Combine(Path.GetTempPath(), "wms-time-" + System.Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(dataPath, data.ToJsonString());
            var home = DeviceRun.NewHome();
            using (var server = new ServerRun("--data", dataPath))
            {
                var run = DeviceRun.Start(home, server, Login.Concat(new[] { "tap Time Entry", "answer OK" }).ToArray());

                // Time Entry refuses to open while the flag is Y; after OK the device is back on
                // the screen with the Time Entry tile and no TimeCard request has been made.
                Assert.Contains("** alert: Error - Please disable 'Set Punch In/Out from Work Ticket' in Production Management Options before using Time Entry.", run.After("tap Time Entry"));
                Assert.Contains("<Time Entry>", run.Last);
                Assert.DoesNotContain("TimeCard/", server.Log);
            }
            Directory.Delete(home, true);
            File.Delete(dataPath);
        }
    }
}
