/*
 * Logs in and collects labor on work tickets through the device's Labor Tracking and Labor Entry
 * pages, then checks the printed output and the server's request log. Login here stops at the
 * password, so each test supplies the next step itself: an enter for JDS, or Yes to the
 * reassignment question for TOM. The first test runs on the default server setup and the second on
 * the --older one, which has batch numbers.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace WMS.Tests
{
    /// <summary>
    /// Labor Tracking (newer setup) and Labor Entry (older setup, with batches): labor tracked in
    /// and out on work tickets, the review's edit and delete, and Send (tran code 73).
    /// </summary>
    public class LaborTests
    {
        static string[] Login(string user, string password, params string[] more) =>
            new[] { "tap Login", "type " + user, "enter", "type " + password, "enter" }.Concat(more).ToArray();

        /// <summary>
        /// An unknown ticket is refused, then WT3001-010 and WT3002-010 are tracked in. They are
        /// tracked out with 3 (after 2.5 is refused as not an integer) and with 1. In Review, the
        /// second line is deleted. The first line gets quantity 4, an activity code checked against
        /// its work center, and then a new work center. Send empties the review.
        /// </summary>
        [Fact]
        public void TwoTicketsTrackedInAndOut_OneLineEditedAndOneDeletedInReview_SendPostsTheRest()
        {
            using (var server = new ServerRun())
            {
                var home = DeviceRun.NewHome();
                var run = DeviceRun.Start(home, server, Login("JDS", "Shop#2024", "enter", "tap Labor Tracking",
                    "type 10-0100", "enter", "type WT9999-010", "enter", "answer OK",
                    "type WT3001-010", "enter", "tap Track In",
                    "type 10-0100", "enter", "type WT3002-010", "enter", "tap Track In",
                    "type 10-0100", "enter", "type WT3001-010", "enter", "type milled", "enter",
                    "type 2.5", "tap Track Out", "answer OK", "type 3", "tap Track Out",
                    "type 10-0100", "enter", "type WT3002-010", "enter", "enter", "type 1", "tap Track Out",
                    "type 10-0100", "enter", "tap Review", "pick 2", "tap More", "tap Record", "answer OK",
                    "pick 1", "tap Qty Compl", "type 4", "enter",
                    "tap Activity Code", "type XYZ", "enter", "answer OK", "type MILL", "enter",
                    // A new work center blanks the activity code, which is then entered for it.
                    "tap Work Center", "type ASSY", "enter", "type SETUP", "enter", "back",
                    "tap Send", "answer Yes", "answer Results", "answer OK",
                    "tap Review", "answer OK"));

                Assert.Contains("** alert: Error - Work ticket WT9999-010 does not exist in company ABC.", run.Output);
                // Entering a ticket fills in its work center and activity code.
                Assert.Contains("[Work Center: CNC1]\n  [Activity Code: MILL]", run.Output);
                Assert.Contains("** alert: Error - 2.5 is not a valid quantity. Only integer quantities are allowed.", run.Output);
                Assert.Contains("1. WT3001-010 | Employee: Lopez, Maria", run.Output);
                Assert.Contains("2. WT3002-010 | Employee: Lopez, Maria", run.Output);
                Assert.Contains("** alert: Labor Tracking Review - Activity code 'XYZ' is not valid for work center CNC1.", run.Output);
                // Changing the work center to ASSY cleared the activity code. SETUP was then
                // accepted for ASSY with no error, which the next assertion checks.
                Assert.Contains("[Work Center: ASSY]\n  [Activity Code: ]*", run.Output);
                Assert.DoesNotContain("for work center ASSY", run.Output);
                Assert.Contains("** alert: Delete Complete - Work Ticket WT3002-010 has been removed.", run.Output);
                Assert.Contains("** alert: Info - All records collected by User JDS have been imported properly.", run.Output);
                // After Send nothing of the employee's is left to review.
                Assert.Contains("** alert: Review Empty - There are no Work Ticket(s) for review.", run.Screens[run.Screens.Count - 2]);

                Assert.Equal(4, server.Requests("POST /api/Populate/PostPopulateLaborTransactionSplitted?companyCode=ABC&appModule=ProductionManagement -> 200"));
                Assert.Equal(4, server.Requests("POST /api/LaborEntry/UpdateWorkTicketInfo?companyCode=ABC&appModule=ProductionManagement -> 200"));
                // headerKey=2 is the second reviewed line, WT3002-010, which was deleted through
                // More and Record.
                Assert.Equal(1, server.Requests("GET /api/Delete/ABC/DeleteMFRecord?userID=JDS&tranCode=73&headerKey=2&detailKey= -> 200"));
                Assert.Equal(1, server.Requests("GET /api/Populate/ProceedManufacturingTransactions?tranCode=73&companyCode=ABC -> 200"));
                Directory.Delete(home, true);
            }
        }

        /// <summary>
        /// TOM answers Yes to the reassignment, and Next fetches a new batch number. The typed
        /// batch 40 is refused as closed and 42 is accepted. Tracking in WT3002-010 while
        /// WT3001-020 is still open tracks the first ticket out.
        /// </summary>
        [Fact]
        public void LaborEntryWithBatches_NextBatch_ClosedBatchRefused_TrackInOnASecondTicketTracksTheFirstOut()
        {
            using (var server = new ServerRun("--older"))
            {
                var home = DeviceRun.NewHome();
                var run = DeviceRun.Start(home, server, Login("TOM", "tom123", "answer Yes", "tap Labor Entry",
                    "type 10-0105", "enter", "tap Next", "type WT3001-020", "enter", "tap Track In",
                    "type 10-0105", "enter", "type 40", "enter", "answer OK", "type 42", "enter",
                    "type WT3002-010", "enter", "tap Track In",
                    "type 10-0105", "enter", "enter", "tap Review"));

                Assert.Contains("<Labor Entry>", run.Output);
                // The typed 42 is shown padded to five digits as 00042, and input moves on to an
                // empty Work Ticket.
                Assert.Contains("[Batch #: 00042]\n  [Work Ticket: ]*", run.Output);
                Assert.Contains("** alert: Error - Batch 00040 is closed.", run.Output);
                // The first ticket was tracked out when the second was tracked in.
                Assert.Matches(@"1\. -WT3001-020 \| Employee: Turner, Sam Start Date: \S+ \S+ End Date: \S+", run.Last);
                // The second ticket has an empty end date because it is still tracked in.
                Assert.Matches(@"2\. -WT3002-010 \| Employee: Turner, Sam Start Date: \S+ \S+ End Date:\s*\n", run.Last);

                Assert.Equal(1, server.Requests("GET /api/LaborEntry/GetNextBatchNo?&companyCode=ABC -> 200"));
                // There are two auto track-out posts, matching the two Track In taps.
                Assert.Equal(2, server.Requests("POST /api/LaborEntry/PerformAutoTrackOut?companyCode=ABC&appModule=ProductionManagement -> 200"));
                Directory.Delete(home, true);
            }
        }
    }
}
