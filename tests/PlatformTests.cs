using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace TeachMidDll.Tests
{
    public class PlatformTests
    {
        [Fact]
        public void CardRepliesReachTheConnectedClientAsRteMessages()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = new MainSocket();
            var connected = new ManualResetEventSlim();
            server.ReceiveEvent += (sender, e) => connected.Set();
            server.Start("127.0.0.1", port.ToString());
            using var client = new TcpClient("127.0.0.1", port);
            Assert.True(connected.Wait(5000));
            Parameters.GlobalOrderNum = 0;
            BusinessHandler.ReceiveArray = new ArrayList();

            BusinessHandler.Instance_ReceiveEvent(null, Frames.Event(Frames.Cards(
                Frames.Record(101, 0x00, 5, 0x10, 0x400400),   // answer card 101 % 50, 5 tries, progress 3
                Frames.Record(150, 0xC0, 1, 0x10, 0x000001),   // IC card: nothing is sent
                Frames.Record(200, 0x85, 2, 0x00, 0x000000)))); // teacher card, command 5, key 2

            // Order numbers 0000 and 0002 (the IC card takes 0001); CRCs worked out beforehand.
            string expected = "RTE000011                 00230100000001  005000000034C44"
                + "RTE000211                 002332       200050000000008829";
            var received = new StringBuilder();
            var buffer = new byte[256];
            client.ReceiveTimeout = 5000;
            while (received.Length < expected.Length)
            {
                int n = client.GetStream().Read(buffer, 0, buffer.Length);
                if (n == 0)
                    break;
                received.Append(Encoding.ASCII.GetString(buffer, 0, n));
            }
            Assert.Equal(expected, received.ToString());
        }
    }
}
