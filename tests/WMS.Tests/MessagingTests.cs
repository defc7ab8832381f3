using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace WMS.Tests
{
    /// <summary>
    /// Messaging between devices over the SignalR hub: two users on two devices see each other,
    /// exchange texts and a picture, a notification opens its conversation; messages come back
    /// after a restart, and one sent while the server is away goes out on the next connect.
    /// </summary>
    public class MessagingTests
    {
        static string[] Login(string user, string password, params string[] more) =>
            new[] { "tap Login", "type " + user, "enter", "type " + password, "enter", "enter" }.Concat(more).ToArray();

        [Fact]
        public void TwoUsersSeeEachOther_ExchangeTextsAndAPicture_TheNotificationOpensTheConversation()
        {
            using (var server = new ServerRun())
            {
                var homeA = DeviceRun.NewHome();
                var homeB = DeviceRun.NewHome();
                // Jane (JDS, company ABC) writes to Amy (AMB, company XYZ), who answers from the notification.
                var a = Task.Run(() => DeviceRun.Start(homeA, server, Login("JDS", "Shop#2024", "wait 6",
                    "tap Messaging", "tap New", "pick 2",
                    "tap entry", "type Hello Amy", "tap Send",
                    "tap Camera", "pick 2", "tap Send", "wait 20", "wait 2", "back", "wait 2")));
                var b = Task.Run(() => DeviceRun.Start(homeB, server, Login("AMB", "Parts!9", "wait 16",
                    "tap Messaging", "notification 1", "wait 1",
                    "tap entry", "type Hi Jane", "tap Send", "wait 1",
                    "pick 2", "wait 1", "back", "wait 2", "back", "wait 2")));
                var runA = a.Result;
                var runB = b.Result;

                // Amy is online on her device, Tom (never connected) is offline. A name the hub announced
                // before the list loaded shows as the setup gives it, upper case.
                Assert.Contains("== \n  Select User\n  <Cancel>\n  1. TOM BAKER | TOM\n  2. Amy Brown | AMB - CT40\n", runA.Output, System.StringComparison.OrdinalIgnoreCase);
                Assert.Contains("notification 1: Message from Jane Smith - Hello Amy", runB.Output);
                Assert.Contains("notification 1: Message from Amy Brown - Hi Jane", runA.Output);

                // The picture went up and its name came as the message text.
                var picture = Regex.Match(runA.Output, @"\(([0-9a-f-]{36})\.jpg\)").Groups[1].Value;
                Assert.NotEqual("", picture);
                Assert.Equal(1, server.Requests($"POST /api/enterprise/ABC/SaveMediaFile/{picture}.jpg -> 200"));

                // Amy's list counts the two unread messages; the notification opens their conversation.
                Assert.Matches(@"(?i)== \n  1\. Jane Smith \| [^|]+ \| \(" + picture + @"\.jpg\) \| 2\n", runB.Output);
                var conversation = runB.Screens.First(s => s.StartsWith("== Jane Smith\n", System.StringComparison.OrdinalIgnoreCase));
                Assert.Matches(@"(?i)1\.[^|\n]*\| Hello Amy \| Jane Smith \| ", conversation);
                Assert.Contains($"(picture {picture}-s.jpg)", conversation);
                Assert.True(server.Requests($"GET /api/Enterprise/XYZ/GetMediaFile/{picture}-s.jpg -> 200") > 0);
                // The picture full screen, loaded from the server.
                Assert.Contains($"== \n  (picture {picture}.jpg)\n", runB.Output);
                Assert.True(server.Requests($"GET /api/Enterprise/XYZ/GetMediaFile/{picture}.jpg -> 200") > 0);
                // Read: back in her list the conversation has no unread count left.
                Assert.Matches(@"(?i)== \n  1\. Jane Smith \| [^|]+ \| Hi Jane\n", runB.Last);

                // Jane's conversation shows her messages and Amy's reply; her list has nothing unread.
                Assert.Matches(@"1\. Hello Amy \|[^|\n]*\| ", runA.Output);
                Assert.Matches(@"(?i)3\.[^|\n]*\| Hi Jane \| Amy Brown \| ", runA.Output);
                Assert.Matches(@"(?i)== \n  1\. Amy Brown \| [^|]+ \| Hi Jane\n", runA.Last);
                // Drawing a conversation sends no message again: about 20 hub sends in all (a message
                // sent again on every redraw made 50).
                Assert.InRange(server.Requests("POST /signalr/send"), 1, 30);

                // Jane's read mark of the reply reached the server: on a new device her list has nothing unread either.
                // A new message with no one picked is not sent, and the list is still there.
                var homeC = DeviceRun.NewHome();
                var runC = DeviceRun.Start(homeC, server, Login("JDS", "Shop#2024", "wait 6", "tap Messaging",
                    "tap New", "tap Cancel", "tap entry", "type Hello", "tap Send", "back"));
                Assert.Contains("[: Hello]*", runC.After("tap Send"));
                Assert.DoesNotContain("NullReferenceException", runC.Output);
                Assert.Matches(@"(?i)== \n  1\. Amy Brown \| [^|]+ \| Hi Jane\n", runC.Last);
                Directory.Delete(homeC, true);
                Directory.Delete(homeA, true);
                Directory.Delete(homeB, true);
            }
        }

        [Fact]
        public void AMessageSentWhileTheServerIsAwayGoesOnReconnect_EarlierMessagesComeBackAfterARestart()
        {
            var homeA = DeviceRun.NewHome();
            var homeB = DeviceRun.NewHome();
            var away = new ServerRun();
            Task<DeviceRun> run;
            try
            {
                run = Task.Run(() => DeviceRun.Start(homeA, away, Login("JDS", "Shop#2024",
                    "tap Messaging", "tap New", "pick 2", "tap entry", "type Before the break", "tap Send",
                    "wait 25", "type While away", "tap Send", "wait 2")));
                while (away.Requests("/api/WMSLogin/Logon") == 0 && !run.IsCompleted)
                    Thread.Sleep(200);
                // The server goes away while Jane is in the conversation.
                Thread.Sleep(12000);
            }
            finally
            {
                away.Dispose();
            }
            var first = run.Result;
            // Both show on her device; the second is kept to be sent.
            Assert.Matches(@"1\. Before the break \|[^|\n]*\| ", first.Last);
            Assert.Matches(@"2\. While away \|[^|\n]*\| ", first.Last);

            using (var server = new ServerRun())
            {
                // Jane starts again: the queued message goes out on connect; Amy logs in meanwhile.
                var a = Task.Run(() => DeviceRun.Start(homeA, server, Login("JDS", "Shop#2024", "wait 3", "tap Messaging", "wait 20", "pick 1", "wait 1")));
                var b = Task.Run(() => DeviceRun.Start(homeB, server, Login("AMB", "Parts!9", "wait 8", "tap Messaging")));
                var again = a.Result;
                var amy = b.Result;

                // This server never had the first message: Amy has only the queued one, unread.
                Assert.Matches(@"(?i)== \n  1\. Jane Smith \| [^|]+ \| While away \| 1\n", amy.Last);
                Assert.DoesNotContain("Before the break", amy.Output);

                // After the restart Jane's conversation comes back from her device.
                Assert.Matches(@"(?i)== \n  1\. Amy Brown \| [^|]+ \| While away\n", again.Output);
                Assert.Matches(@"1\. Before the break \|[^|\n]*\| ", again.Last);
                Assert.Matches(@"2\. While away \|[^|\n]*\| ", again.Last);
            }
            Directory.Delete(homeA, true);
            Directory.Delete(homeB, true);
        }
    }
}
