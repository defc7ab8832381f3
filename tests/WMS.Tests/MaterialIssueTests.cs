/*
 * Drives the device's Material Issues, Material Completion and Material Auto Issue pages against a
 * ServerRun, then checks the screens, the alerts and the posts the server logged. All tests log in
 * as JDS with the shared helper except the last. That one logs in as AMB in company XYZ, using a
 * data file whose XYZ entry has no PalletSetup. Send asks the server to proceed with the collected
 * transactions, and a later lookup shows the quantities they left.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace WMS.Tests
{
    /// <summary>
    /// Material Issues (tran code 71): a lot, a serial and an aliased item issued to a work ticket step,
    /// one line deleted in review, Send; the checks on item, bin, serial and quantity; Material Auto
    /// Issue of a step's components, Send, and the stock it leaves.
    /// </summary>
    public class MaterialIssueTests
    {
        /// <summary>
        /// Runs the steps from the home page through the JDS login and its extra enter, then the
        /// test's own steps.
        /// </summary>
        static string[] Login(params string[] more) =>
            new[] { "tap Login", "type JDS", "enter", "type Shop#2024", "enter", "enter" }.Concat(more).ToArray();

        // data.json where company XYZ, which uses no pallets, has no pallet setup at all.
        static string DataWithoutXyzPalletSetup() =>
            ServerRun.DataFile(data => data["Companies"].AsArray().First(c => (string)c["ERPCode"] == "XYZ").AsObject().Remove("PalletSetup"));

        /// <summary>
        /// Three lines are collected: a lot item with quantity 6, one serial (the repeated serial
        /// is refused), and the washer reached by its alias after the app asks. The washer is
        /// listed first in Review and is deleted before Send.
        /// </summary>
        [Fact]
        public void LotSerialAndAliasIssued_OneDeletedInReview_SendIssuesTheRest()
        {
            using (var server = new ServerRun())
            {
                var home = DeviceRun.NewHome();
                var run = DeviceRun.Start(home, server, Login("tap Material Issues",
                    "type 10-0100", "enter", "type WT6001-010", "enter",
                    // Lot item: bin by lookup, no pallet, lot by lookup, quantity.
                    "type STL-SHEET", "enter", "tap Lookup", "pick 1", "enter", "tap Lookup", "pick 1", "type 6", "enter",
                    // Serial item: one serial, then the same serial again.
                    "type MTR-75", "enter", "type C-03-01", "enter", "enter", "type MTR-0001", "enter", "type MTR-0001", "enter", "answer OK",
                    // An item outside the step scanned by its alias (the app asks before issuing it).
                    "tap Item Number", "scan 0400638133393", "answer Yes", "type C-03-02", "enter", "enter", "type 10", "enter",
                    // Review: the washer line deleted.
                    "tap Review", "pick 1", "tap More", "tap Item", "answer OK", "back", "back",
                    "tap Send", "answer Yes", "answer OK",
                    // The step's lines as the server now holds them (Send went back to the work ticket).
                    "type WT6001-010", "enter", "tap Lookup"));

                // Before a quantity is entered, the chosen bin shows 25 available, with 20
                // required and none issued.
                Assert.Contains("[Qty Avail: 25] (off)\n  [QtyReq/QtyIssued: 20/0] (off)", run.Output);
                // After the first serial, the motor line shows 1 of 10 issued.
                Assert.Contains("[QtyReq/QtyIssued: 10/1] (off)", run.Output);
                Assert.Contains("** alert: Error - Serial already exists!", run.Output);
                Assert.Contains("[Item Number: WSH-M8]", run.Output);
                Assert.Contains("** alert: Delete Complete - Item WSH-M8 has been removed.", run.Output);
                Assert.Contains("** alert: Success - Collected data was sent to be imported.", run.Output);
                // Issuing 6 against a requirement of 20 leaves 14 remaining, and the motor's 1 of
                // 10 leaves 9.
                Assert.Contains("1. STL-SHEET | Steel sheet 2mm Line: 000001 Required: 20 Issued: 6 Remaining: 14 Qty Avail: 34", run.Last);
                Assert.Contains("2. MTR-75 | Drive motor 0.75 kW Line: 000002 Required: 10 Issued: 1 Remaining: 9 Qty Avail: 2", run.Last);

                // There are three parts usage posts, one for each collected line, including the
                // washer deleted later. detailKey=3 is that third line.
                Assert.Equal(3, server.Requests("POST /api/Populate/PostPopulatePartsUsageTransaction?companyCode=ABC&appModule=ProductionManagement -> 200"));
                Assert.Equal(1, server.Requests("GET /api/Delete/ABC/DeleteItemEach?warehouseCode=000&userId=JDS&tranCode=71&detailKey=3 -> 200"));
                Assert.Equal(1, server.Requests("GET /api/Populate/ProceedManufacturingTransactions?tranCode=71&companyCode=ABC -> 200"));
                Directory.Delete(home, true);
            }
        }

        /// <summary>
        /// A GS1 scan fills the item and the lot at once. The camera picture taken afterwards is
        /// uploaded, and wait 2 gives the upload time to finish.
        /// </summary>
        [Fact]
        public void Gs1ScanFillsItemAndLot_CameraPictureIsUploaded()
        {
            using (var server = new ServerRun())
            {
                var home = DeviceRun.NewHome();
                // GTIN (01) an alias of STL-SHEET, lot (10), the reader's GS separator, quantity (30).
                var run = DeviceRun.Start(home, server, Login("tap Material Issues",
                    "type 10-0100", "enter", "type WT6001-010", "enter",
                    "scan 010501234500001710LOT2006B\u001d304", "type B-02-01", "enter", "enter",
                    "tap Tool_Camera", "wait 2"));

                Assert.Contains("[Item Number: STL-SHEET]", run.Output);
                Assert.Contains("[Lot Number: LOT2006B]*", run.Output);
                // The lines lookup carries the GTIN from the scan as the alias item code.
                Assert.Equal(1, server.Requests("GET /api/PartsUsage/GetLines4SOItem?itemCode=STL-SHEET&companyCode=ABC&workTicket=WT6001-010&aliasItemCode=05012345000017&"));
                Assert.Contains(server.Log.Split('\n'), l => l.Contains("POST /api/test/ABC/SaveImage?fileName=MI_") && l.Contains(".jpg -> 200"));
                Directory.Delete(home, true);
            }
        }

        /// <summary>
        /// Each refusal is answered with OK and the next entry is tried on the same screen. Because
        /// nothing is accepted, the parts usage post is never made.
        /// </summary>
        [Fact]
        public void UnknownItem_BinWithoutStock_ZeroAndNegativeQuantity_AreRefused()
        {
            using (var server = new ServerRun())
            {
                var home = DeviceRun.NewHome();
                var run = DeviceRun.Start(home, server, Login("tap Material Issues",
                    "type 10-0100", "enter", "type WT6001-020", "enter",
                    "type NOPE-1", "enter", "answer OK",
                    "type WSH-M8", "enter", "type C-03-03", "enter", "answer OK",
                    "type C-03-02", "enter", "enter",
                    "type 0", "enter", "answer OK", "type -3", "enter", "answer OK"));

                Assert.Contains("** alert: Error - Item not found.", run.Output);
                Assert.Contains("** alert: Error - Bin C-03-03 has no quantity available of item WSH-M8.", run.Output);
                Assert.Contains("** alert: Zero Quantity - Please enter a non-zero quantity.", run.Output);
                Assert.Contains("** alert: Warning - -3 is not a valid quantity.", run.Output);
                Assert.Equal(0, server.Requests("PostPopulatePartsUsageTransaction"));
                Directory.Delete(home, true);
            }
        }

        /// <summary>
        /// Working in XYZ from the lookups, the test issues 5 from the first ticket's item and lot,
        /// then completes 2, then auto-issues 2 of a step's components after -1 is refused. Each of
        /// the three Sends gives a Success alert. The last lookup shows the stock after the auto
        /// issue.
        /// </summary>
        [Fact]
        public void JobOpsTicketsFromTheLookup_IssuedCompletedAndAStepAutoIssued_SendTakesTheComponentsFromStock()
        {
            // First throws if the data has no XYZ company, so this data file depends on XYZ being
            // present.
            var data = DataWithoutXyzPalletSetup();
            using (var server = new ServerRun("--data", data))
            {
                var home = DeviceRun.NewHome();
                // Amy (Materials profile) in company XYZ, whose tickets are SalesOrder-Ticket-Step.
                var run = DeviceRun.Start(home, server, "tap Login", "type AMB", "enter", "type Parts!9", "enter", "enter",
                    "tap Material Issues", "tap Lookup", "pick 1", "tap Lookup", "pick 1", "tap Lookup", "pick 1", "type 5", "enter",
                    "tap Send", "answer Yes", "answer OK", "back",
                    "tap Material Completion", "tap Lookup", "pick 1", "type ACTUAL", "enter", "type 2", "enter",
                    "tap Work Ticket", "tap Send", "answer Yes", "answer OK", "back",
                    "tap Material Auto Issue", "tap Lookup", "pick 1", "type 020", "enter", "type 020", "enter", "type 2", "enter",
                    "tap Lookup", "pick 1", "type -1", "enter", "answer OK", "type 2", "enter", "tap Send", "answer Yes", "answer OK",
                    "tap Lookup", "pick 1", "type 020", "enter", "type 020", "enter", "type 2", "enter");

                Assert.Contains("1. SO7001-001-010\n", run.After("tap Lookup"));
                Assert.Contains("[Work Ticket: SO7001-001-010]\n  [Item Number: ]*", run.After("pick 1"));
                // The third pick 1 chose the lot, and input moves on to Quantity.
                Assert.Contains("[Lot Number: TB-0601]\n  [Quantity: ]*", run.After("pick 1", 3));
                // Completing 2 leaves 4 remaining.
                Assert.Contains("[Qty Completed: 2] (off)\n  [Qty Remaining: 4] (off)", run.Output);
                Assert.Contains("[Item: PAINT-BLK] (off)", run.Output);
                Assert.Contains("[Qty Req/Iss: 2/0] (off)\n  [Qty Available: 55] (off)", run.Output);
                Assert.Contains("** alert: Error - Negative/Zero Quantity is not allowed.", run.Output);
                Assert.Equal(3, run.Screens.Count(s => s.Contains("** alert: Success - Collected data was sent to be imported.")));
                // The lot the auto issue took from is 2 lower.
                Assert.Contains("[Work Ticket: SO7001-001]", run.Last);
                // The quantity was 55 before the auto issue of 2 and is 53 after it.
                Assert.Contains("[Qty Available: 53] (off)", run.Last);

                Assert.Equal(1, server.Requests("POST /api/Populate/PostPopulatePartsUsageTransaction?companyCode=XYZ&appModule=JobOps -> 200"));
                Assert.Equal(1, server.Requests("POST /api/Populate/PostPopulateMakeToStockTransaction?companyCode=XYZ&appModule=JobOps -> 200"));
                Assert.Equal(1, server.Requests("POST /api/PartsUsage/PopulateMaterialAutoIssueComponents?companyCode=XYZ&appModule=JobOps -> 200"));
                // There are three proceed calls, one for each Send: tran code 71 twice and 74
                // once.
                Assert.Equal(2, server.Requests("GET /api/Populate/ProceedManufacturingTransactions?tranCode=71&companyCode=XYZ -> 200"));
                Assert.Equal(1, server.Requests("GET /api/Populate/ProceedManufacturingTransactions?tranCode=74&companyCode=XYZ -> 200"));
                Directory.Delete(home, true);
            }
            File.Delete(data);
        }
    }
}
