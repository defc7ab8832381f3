// Stands in for the app's web service: answers the Settings server search (a UDP probe sent to each port of 50000-50100).
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace Server
{
    public static class Discovery
    {
        // The word the Settings screen sends as its probe (SettingsApplication.PortCheckerAsync).
        const string Probe = "Manufacturing100";

        public static void Start(IPAddress address, int port)
        {
            var udp = new UdpClient(new IPEndPoint(address, port));
            // Made before the server says it listens: the app waits 300 ms for an answer.
            var reply = JsonSerializer.SerializeToUtf8Bytes(new { Address = address.ToString(), Port = port, Name = Dns.GetHostName() });
            Task.Run(async () =>
            {
                while (true)
                {
                    var received = await udp.ReceiveAsync();
                    if (Encoding.ASCII.GetString(received.Buffer) != Probe)
                    {
                        continue;
                    }
                    await udp.SendAsync(reply, reply.Length, received.RemoteEndPoint);
                    Console.WriteLine($"{DateTime.Now:HH:mm:ss} UDP search from {received.RemoteEndPoint} answered");
                }
            });
        }
    }
}
