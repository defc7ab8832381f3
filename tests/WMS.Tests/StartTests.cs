/*
 * Each test starts the device process on a new temporary home folder, which carries the saved
 * settings from one start to the next. With no script, the first screen is Settings with an empty
 * Server field, and settings.xml is already written. A server and port typed into Settings then
 * make the next start on the same folder skip Settings and open the home screen.
 */
using System.IO;
using Xunit;

namespace WMS.Tests
{
    public class StartTests
    {
        [Fact]
        public void AFreshHomeFolderOpensSettings()
        {
            var home = DeviceRun.NewHome();
            // No server is passed, so the device runs with only the appended quit command.
            var run = DeviceRun.Start(home);

            Assert.StartsWith("== Settings\n", run.Screens[0]);
            Assert.Contains("[Server: ]*", run.Screens[0]);
            Assert.True(File.Exists(Path.Combine(home, "settings.xml")));
            Directory.Delete(home, true);
        }

        [Fact]
        public void AServerTypedIntoSettingsGivesTheHomeScreenOnTheNextStart()
        {
            var home = DeviceRun.NewHome();
            var first = DeviceRun.Start(home, "answer OK", "type 127.0.0.1", "enter", "type 50001", "enter");
            // The screen before the last is checked, because the port is the final field typed
            // before quit.
            Assert.Contains("[Port: 50001]*", first.Screens[first.Screens.Count - 2]);

            var second = DeviceRun.Start(home, "answer OK");
            Assert.DoesNotContain("== Settings", second.Output);
            Assert.Contains("<Settings>", second.Last);
            Assert.Contains("<Login>", second.Last);
            Directory.Delete(home, true);
        }
    }
}
