using System.IO;
using System.Linq;
using Xunit;

namespace WMS.Tests
{
    /// <summary>
    /// Material Completion (newer setup) and Make To Stock (older setup): completions of a lot and a
    /// serial parent item posted as they are entered, labels printed through the print preparation
    /// screen, the review's delete, and Send (tran code 74).
    /// </summary>
    public class CompletionTests
    {
        static string[] Login(params string[] more) =>
            new[] { "tap Login", "type JDS", "enter", "type Shop#2024", "enter", "enter" }.Concat(more).ToArray();

        [Fact]
        public void LotAndSerialCompleted_EachLabelled_SerialDeletedInReview_SendPostsTheLot()
        {
            using (var server = new ServerRun())
            {
                var home = DeviceRun.NewHome();
                var run = DeviceRun.Start(home, server, Login("tap Material Completion",
                    "type 10-0100", "enter", "type WT9999", "enter", "answer OK",
                    // Lot item into a multi-bin warehouse: bin, pallet type, next pallet, cost method, lot, quantity.
                    "type WT4002", "enter", "type B-02-01", "enter", "enter", "tap Next", "type ACTUAL", "enter", "enter",
                    "type 0", "enter", "answer OK", "type 3", "enter",
                    // Its label: the count asked for (0 is refused), the label chosen from the print configuration.
                    "tap Work Ticket", "tap Print", "pick 2", "wait 1", "type 0", "enter", "answer OK", "type 1", "enter", "wait 1",
                    // Serial item: the ticket's cost method is applied; a serial on hand is refused.
                    "type WT4001", "enter", "type SN-500-0001", "enter", "answer OK", "type SN-500-0101", "enter",
                    // Printing is on with the Prompt method: the entry asks for the method, then its labels.
                    "pick 2", "wait 1", "tap Options", "pick 2", "pick 1", "type 2", "enter", "wait 1",
                    "tap Work Ticket", "tap More", "tap Review", "pick 1", "tap More", "tap Item", "answer OK", "answer OK",
                    "tap Send", "answer Yes", "answer Results", "answer OK",
                    "tap More", "tap Review"));

                Assert.Contains("** alert: Error - Invalid Work Ticket.", run.Output);
                Assert.Contains("[Warehouse: 000 | (MB) MAIN WAREHOUSE] (off)\n  [Bin: ]*", run.Output);
                Assert.Contains("[Plt Type: PL]\n  [Pallet No: PL00000001]\n  [Cost Method: ]*", run.Output);
                Assert.Contains("[Lot: WT4002000000001]*", run.Output);
                Assert.Contains("** alert: Zero Quantity - Please enter a non-zero quantity.", run.Output);
                Assert.Contains("[Label Name: ITEM4X2] (off)\n  [Label Qty: 1]*", run.Output);
                Assert.Contains("** alert: Error - Not valid quantity.", run.Output);
                Assert.Contains("[Cost Method: STANDARD] (off)", run.Output);
                Assert.Contains("[Serial: WT4001000000001]*", run.Output);
                Assert.Contains("** alert: Error - Serial already exists!", run.Output);
                Assert.Contains("[Qty Completed: 1] (off)\n  [Qty Remaining: 4] (off)", run.Output);
                Assert.Contains("[Printer: Zebra-Shipping]\n  [Label: FG4X3]", run.Output);
                Assert.Contains("1. ASM-500 | Work Ticket: WT4001 Employee: Lopez, Maria Is Completed: NO UOM: EACH Whse: 002 Serial: SN-500-0101 Qty: 1", run.Output);
                Assert.Contains("** alert: Delete Complete - Item ASM-500 has been removed.", run.Output);
                Assert.Contains("** alert: Success - Collected data was sent to be imported.", run.Output);
                // After Send nothing is left to review.
                Assert.Contains("** alert: Review Empty - There are no items for review.", run.Last);

                Assert.Equal(2, server.Requests("POST /api/Populate/PostPopulateMakeToStockTransaction?companyCode=ABC&appModule=ProductionManagement -> 200"));
                Assert.Equal(2, server.Requests("POST /api/Print/PostPrintMFLabel -> 200"));
                Assert.Equal(1, server.Requests("GET /api/Delete/ABC/DeleteMFItem?warehouseCode=002&userId=JDS&itemCode=ASM-500&tranCode=74&workTicket=WT4001 -> 200"));
                Assert.Equal(1, server.Requests("GET /api/Populate/ProceedManufacturingTransactions?tranCode=74&companyCode=ABC -> 200"));
                Directory.Delete(home, true);
            }
        }

        [Fact]
        public void MakeToStockOnTheOlderSetup_SerialCompletedAndSent_TheSerialIsThenOnHand()
        {
            using (var server = new ServerRun("--older"))
            {
                var home = DeviceRun.NewHome();
                var run = DeviceRun.Start(home, server, Login("tap Make To Stock",
                    "type 10-0100", "enter", "type WT4001", "enter", "wait 1", "type SN-500-0201", "enter", "wait 1",
                    "tap Work Ticket", "tap Send", "answer Yes", "answer OK",
                    "type WT4001", "enter", "wait 1", "type SN-500-0201", "enter"));

                Assert.Contains("<Make To Stock>", run.Output);
                Assert.Contains("[Qty Completed: 1]", run.Output);
                // Sent: the serial is on hand now, so it cannot be completed again.
                Assert.Contains("** alert: Error - Serial already exists!", run.Last);
                Assert.Equal(1, server.Requests("GET /api/Populate/ProceedManufacturingTransactions?tranCode=74&companyCode=ABC -> 200"));
                Directory.Delete(home, true);
            }
        }
    }
}
