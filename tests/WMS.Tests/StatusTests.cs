/*
 * Checks the status change screens end to end through the device and server processes: Status
 * Change on the default server setup and Status Update with the server's --older option. Screens
 * are located with run.After(command, n), which returns what the device showed after the n-th run
 * of a command, so the enter counts below depend on the exact script, Login included. Server
 * results are read from the server's request log.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace WMS.Tests
{
    public class StatusTests
    {
        /// <summary>
        /// Shared login as JDS, whose three enters count toward every run.After("enter", n) index
        /// below.
        /// </summary>
        static readonly string[] Login = { "tap Login", "type JDS", "enter", "type Shop#2024", "enter", "enter" };

        [Fact]
        public void StatusChangesAreReviewedDeletedAndSent()
        {
            var home = DeviceRun.NewHome();
            using (var server = new ServerRun())
            {
                var run = DeviceRun.Start(home, server, Login.Concat(new[]
                {
                    "tap Status Change",
                    "type 10-0100", "enter",
                    "type WT5001-010", "enter", "type HOLD", "enter", "type 3", "enter", "type waiting for parts", "enter",
                    "type WT5002-010", "enter", "tap Lookup", "pick 2", "type 2", "enter", "type second shift", "enter",
                    "tap Review", "pick 1", "tap More", "tap Record", "answer OK",
                    "back", "back",
                    "tap Send", "answer Yes", "answer Results", "answer OK",
                }).ToArray());

                Assert.Contains("[Status Code: INPR]", run.After("pick 2"));
                // Enter count: 3 from Login, 1 for 10-0100, 4 for the first record and 3 for the
                // second, so the 11th enter ends the second record and leaves an empty Work Ticket
                // field as the current field.
                Assert.Contains("[Work Ticket: ]*", run.After("enter", 11));
                Assert.Contains("HIDEME_WorkTicket = WT5002-010", run.After("tap Review"));
                // Record 1 is the first ticket: its comment, typed in lower case, shows in upper
                // case.
                Assert.Contains("[Comment: WAITING FOR PARTS]", run.After("pick 1"));
                Assert.Contains("** alert: Delete Complete - Work Ticket WT5001-010 has been removed.", run.After("tap Record"));
                // The first answer OK in the script is the one that closes the delete alert, so
                // the screen after it shows the review without WT5001-010.
                Assert.DoesNotContain("WT5001-010", run.After("answer OK"));
                Assert.Contains("** alert: Success - Collected data was sent to be imported.", run.After("answer Yes"));
                Assert.Contains("** alert: Info - All records collected by User JDS have been imported properly.", run.After("answer Results"));
                // The delete reaches the server as tran code 78 with header key 1.
                Assert.Contains("DeleteMFRecord?userID=JDS&tranCode=78&headerKey=1", server.Log);
                Assert.Contains("ProceedManufacturingTransactions?tranCode=78&companyCode=ABC", server.Log);
                Assert.Contains("GetUserTranImportStatus?companyCode=ABC&userId=JDS&tranCode=78", server.Log);
                // Only the kept record is posted: status INPR from the lookup's second entry and
                // quantity 2. The deleted WT5001 never reaches the server.
                Assert.Contains("Work ticket WT5002 step 010 (ABC): status OPEN -> INPR, ticket INPR, completed 2", server.Log);
                Assert.DoesNotContain("Work ticket WT5001", server.Log);
            }
            Directory.Delete(home, true);
        }

        [Fact]
        public void StatusUpdateOnTheOlderSetupIsReviewedAndSent()
        {
            var home = DeviceRun.NewHome();
            // The --older option starts the server on the older setup, where the menu entry is
            // Status Update instead of Status Change.
            using (var server = new ServerRun("--older"))
            {
                var run = DeviceRun.Start(home, server, Login.Concat(new[]
                {
                    "tap Status Update",
                    "type 10-0105", "enter",
                    "type WT5001-020", "enter", "tap Lookup", "pick 4", "type 1.5", "enter", "type final", "enter",
                    "tap Review", "pick 1", "back",
                    "tap Send", "answer Yes", "answer OK",
                }).ToArray());

                // Lookup pick 4 gives status DONE, and the quantity 1.5 is accepted on this setup.
                // The review line shows the work ticket with a leading minus.
                Assert.Contains("1. -WT5001-020 | Employee: Turner, Sam Status: DONE Qty Completed: 1.5", run.After("tap Review"));
                var review = run.After("pick 1");
                Assert.Contains("[Work Ticket: -WT5001-020]", review);
                // Fields of a record opened from the review are shown with the (off) mark.
                Assert.Contains("[Qty Compl: 1.5] (off)", review);
                Assert.Contains("[Comment: FINAL] (off)", review);
                Assert.Contains("** alert: Success - Collected data was sent to be imported.", run.After("answer Yes"));
                // The step's status moves to DONE while the ticket's own status stays OPEN.
                Assert.Contains("Work ticket WT5001 step 020 (ABC): status OPEN -> DONE, ticket OPEN, completed 1.5", server.Log);
            }
            Directory.Delete(home, true);
        }

        [Fact]
        public void StatusChangeRefusesAnUnknownTicketAnUnknownStatusAndAPartQuantity()
        {
            var home = DeviceRun.NewHome();
            using (var server = new ServerRun())
            {
                var run = DeviceRun.Start(home, server, Login.Concat(new[]
                {
                    "tap Status Change",
                    "type 10-0100", "enter",
                    "type WT9999-010", "enter", "answer OK",
                    "type WT5001-010", "enter",
                    "type ZZZZ", "enter", "answer OK",
                    "type OPEN", "enter",
                    "type 2.5", "enter", "answer OK",
                }).ToArray());

                // Enter count: 3 from Login, 1 for 10-0100, then the 5th enter submits WT9999-010.
                // Later the 7th enter submits ZZZZ (the 6th is WT5001-010) and the 9th submits 2.5
                // (the 8th is OPEN).
                Assert.Contains("** alert: Error - Work ticket WT9999-010 does not exist in company ABC.", run.After("enter", 5));
                Assert.Contains("** alert: Status Change - Status code 'ZZZZ' does not exist in company ABC.", run.After("enter", 7));
                Assert.Contains("** alert: Error - 2.5 is not a valid quantity. Only integer quantities are allowed.", run.After("enter", 9));
                // After a refused quantity, the Qty Completed field is left empty and current.
                Assert.Contains("[Qty Completed: ]*", run.Last);
                // No refused entry produced a record, so nothing was posted to the server.
                Assert.DoesNotContain("PostPopulateStatusUpdateTransaction", server.Log);
            }
            Directory.Delete(home, true);
        }
    }
}
