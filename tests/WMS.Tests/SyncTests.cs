using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace WMS.Tests
{
    /// <summary>
    /// Offline mode and sync: Sync Now and Reload Now on the Sync page (Settings, Port, Sync), the
    /// package landing in wmsdata.db3, a quantity a sent material issue changed arriving with the next sync,
    /// going offline and back, and a package that cannot be saved.
    /// </summary>
    public class SyncTests
    {
        static readonly string[] Login = { "tap Login", "type JDS", "enter", "type Shop#2024", "enter", "enter" };
        static readonly string[] SyncPage = { "tap Settings", "enter", "tap Sync" };

        static long Count(string home, string sql, params object[] args)
        {
            using (var db = new SQLite.SQLiteConnection(Path.Combine(home, "wmsdata.db3")))
            {
                return db.ExecuteScalar<long>(sql, args);
            }
        }

        // The server's own data file: the items of the companies JDS syncs.
        static int ServerItems(params string[] companies)
        {
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(ServerRun).Assembly.Location), "../../../../../stubs/Server/data.json")));
            return data["Items"].AsArray().Count(i => companies.Contains(i["CompanyCode"].ToString()));
        }

        [Fact]
        public void SyncNowFillsTheTables_ASecondSyncHasNoChanges_ReloadLoadsAgain()
        {
            using (var server = new ServerRun())
            {
                var home = DeviceRun.NewHome();
                var run = DeviceRun.Start(home, server, Login.Concat(SyncPage).Concat(new[] { "tap Sync Now", "tap Sync Now" }).ToArray());

                Assert.Contains("<Sync Now>", run.Screens[run.Screens.Count - 3]);
                var first = run.Screens[run.Screens.Count - 2];
                Assert.Contains("Company: ABC Type: Item | downloaded", first);
                Assert.Contains("Company: XYZ Type: ItemLotSerial | downloaded", first);
                Assert.Contains("1. Company: All Type: Sync Finished | No changes found", run.Last);
                Assert.DoesNotContain("(progress:", run.Last);
                Assert.Equal(ServerItems("ABC", "XYZ"), Count(home, "select count(*) from Item"));
                Assert.Equal(1, Count(home, "select count(*) from Pallet where PalletID = ?", "PLT-0001"));
                Assert.True(Count(home, "select count(*) from MultiBin where CompanyCode = ?", "ABC") > 0);
                Assert.Equal(0, Count(home, "select count(*) from SyncHistory where SyncType = 0 and SyncDate = 0 and CompanyCode = ?", "ABC"));
                Assert.Single(server.Log.Split('\n').Where(l => l.Contains("GET /api/RecordCount/Get?fileName=sync_CT40.zip -> 200")));

                // Reload: the synced tables and their history are cleared and the whole package comes again.
                var reload = DeviceRun.Start(home, server, Login.Concat(SyncPage).Concat(new[] { "tap Reload Now" }).ToArray());
                Assert.Contains("Company: ABC Type: Item | downloaded", reload.Last);
                Assert.Equal(ServerItems("ABC", "XYZ"), Count(home, "select count(*) from Item"));
                Assert.Equal(2, server.Log.Split('\n').Count(l => l.Contains("GET /api/RecordCount/Get?fileName=sync_CT40.zip -> 200")));
            }
        }

        [Fact]
        public void AQuantityASentIssueChanged_ArrivesWithTheNextSync()
        {
            using (var server = new ServerRun())
            {
                var home = DeviceRun.NewHome();
                var run = DeviceRun.Start(home, server, Login.Concat(SyncPage).Concat(new[] { "tap Sync Now", "back", "back",
                    // Six sheets of the first lot issued to a work ticket step and sent.
                    "tap Material Issues", "type 10-0100", "enter", "type WT6001-010", "enter",
                    "type STL-SHEET", "enter", "tap Lookup", "pick 1", "enter", "tap Lookup", "pick 1", "type 6", "enter",
                    "tap Send", "answer Yes", "answer OK", "back" }).Concat(SyncPage).Concat(new[] { "tap Sync Now" }).ToArray());

                Assert.Contains("** alert: Success - Collected data was sent to be imported.", run.Output);
                // The second sync brings only the rows the issue changed: the lot, its item in the warehouse, the item.
                Assert.Contains("1. Company: ABC Type: ItemLotSerial | downloaded 1 records", run.Last);
                Assert.Contains("2. Company: ABC Type: ItemWarehouse | downloaded 1 records", run.Last);
                Assert.Contains("3. Company: ABC Type: Item | downloaded 1 records", run.Last);
                Assert.Contains("4. Company: All Type: Requesting sync", run.Last);
                Assert.Equal(1, Count(home, "select count(*) from ItemLotSerial where ItemCode = ? and LotSerialNo = ? and QuantityOnHand = 19", "STL-SHEET", "LOT2006A"));
                Assert.Equal(0, Count(home, "select count(*) from ItemLotSerial where ItemCode = ? and LotSerialNo = ? and QuantityOnHand <> 19", "STL-SHEET", "LOT2006A"));
                Assert.Equal(1, Count(home, "select count(*) from ItemWarehouse where ItemCode = ? and WarehouseCode = ? and QuantityOnHand = 34", "STL-SHEET", "000"));
                Assert.Equal(2, server.Log.Split('\n').Count(l => l.Contains("GET /api/RecordCount/Get?fileName=sync_CT40.zip -> 200")));
            }
        }

        [Fact]
        public void GoingOfflineOffersTheFinalSync_RefusesTheTiles_LoginWorksFromTheStoredSetup_AndBack()
        {
            using (var server = new ServerRun())
            {
                var home = DeviceRun.NewHome();
                var run = DeviceRun.Start(home, server, Login.Concat(new[]
                {
                    "tap Link", "answer Yes", "answer Yes",
                    "tap Material Issues", "answer OK",
                    "tap Login", "tap Login", "type JDS", "enter", "type Shop#2024", "enter", "enter",
                    "tap Settings", "back",
                    "tap Status", "answer Ok",
                    "tap Unlink",
                }).ToArray());

                Assert.Contains(run.Screens, s => s.Contains("** alert: Warning - Are you sure you want to start 'OfflineMode'? [Yes] [No]"));
                Assert.Contains(run.Screens, s => s.Contains("** alert: Final Sync - ") && s.Contains("Would like to initiate a final sync before going offline"));
                Assert.Contains(run.Screens, s => s.Contains("** alert: Warning - Application is not configured to work in OFFLINE mode [OK]"));
                // The final sync loaded the package before the device went offline.
                Assert.Equal(ServerItems("ABC", "XYZ"), Count(home, "select count(*) from Item"));

                // Offline, the second login is answered from the stored setup: the server sees one login only.
                var offline = run.Screens.Skip(run.Screens.FindIndex(s => s.Contains("Warning - Application is not configured"))).ToList();
                Assert.Contains(offline, s => s.StartsWith("== Settings") && s.Contains("BatchMode"));
                Assert.Contains(offline, s => DeviceRun.IsHome(s) && s.Contains("BatchMode") && s.Contains("JDS ABC") && s.Contains("<Unlink>"));
                Assert.Single(server.Log.Split('\n').Where(l => l.Contains("/api/WMSLogin/Logon")));
                // The import status comes from the lines collected on the device (Offline100Mapper).
                Assert.Contains(offline, s => s.Contains("** alert: Import Status - You have 0 headers waiting for import"));

                Assert.Contains("Connected", run.Last);
                Assert.Contains("<Link>", run.Last);
            }
        }

        [Fact]
        public void APackageThatCannotBeSaved_ClosesTheProgressDialog_AndLoadsNothing()
        {
            using (var server = new ServerRun())
            {
                var home = DeviceRun.NewHome();
                // A folder where the package file should go: the download cannot write it.
                Directory.CreateDirectory(Path.Combine(home, "sync_CT40.zip"));
                var run = DeviceRun.Start(home, server, Login.Concat(SyncPage).Concat(new[] { "tap Sync Now" }).ToArray());

                Assert.Contains("1. Company: All Type: Requesting sync", run.Last);
                Assert.DoesNotContain("downloaded", run.Last);
                Assert.DoesNotContain("(progress:", run.Last);
                Assert.Equal(0, Count(home, "select count(*) from Item"));
            }
        }
    }
}
