using System.Collections;
using System.Linq;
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
            using var client = Connect(1)[0];
            Parameters.GlobalOrderNum = 0;
            BusinessHandler.ReceiveArray = new ArrayList();

            BusinessHandler.Instance_ReceiveEvent(null, Frames.Event(Frames.Cards(
                Frames.Record(101, 0x00, 5, 0x10, 0x400400),   // answer card 101 % 50, 5 tries, progress 3
                Frames.Record(150, 0xC0, 1, 0x10, 0x000001),   // IC card: nothing is sent
                Frames.Record(200, 0x85, 2, 0x00, 0x000000)))); // teacher card, command 5, key 2

            // Order numbers 0000 and 0002 (the IC card takes 0001); CRCs worked out beforehand.
            string expected = "RTE000011                 00230100000001  005000000034C44"
                + "RTE000211                 002332       200050000000008829";
            Assert.Equal(expected, Read(client, expected.Length));
        }

        [Fact]
        public void QueuedFramesReachTheClientAfterAnEmptyPoll()
        {
            using var client = Connect(1)[0];
            new Thread(new ProcessRecever().Run) { IsBackground = true }.Start();
            Thread.Sleep(1500); // the worker's first poll finds the queue empty

            // reader 0x0102, card 0x00000065, command 5, question 7, answer 0x000102
            ReceverDataQueue.Instance.Add(Encoding.Latin1.GetString(new byte[] { 0x0A, 0x01, 0x02, 0x0E, 0x00, 0x00, 0x00, 0x65, 0x05, 0x00, 0x07, 0x00, 0x01, 0x02 }));

            Assert.Matches(@"^RTE\d{4}1258 {15}002305000000010100700000258[0-9A-F]{4}$", Read(client, 57));
        }

        [Fact]
        public void AClientWhoseSendFailsDoesNotStopTheOthers()
        {
            HtSocket.Instance.htClient.Clear();
            TcpClient[] clients = Connect(2);
            // The server's socket of the client it sends to first can send no more.
            string first = HtSocket.Instance.htClient.Keys.Cast<string>().First();
            HtSocket.Instance.GetItem(first).ClientSocket.Shutdown(SocketShutdown.Send);
            TcpClient other = clients.Single(c => !first.EndsWith(":" + ((IPEndPoint)c.Client.LocalEndPoint).Port));

            ProcessRecever.Send("RTE-to-all");

            Assert.Equal("RTE-to-all", Read(other, 10));
            foreach (TcpClient client in clients)
                client.Dispose();
        }

        /// <summary>
        /// Starts a MainSocket server on a free loopback port and connects count clients to it.
        /// </summary>
        static TcpClient[] Connect(int count)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = new MainSocket();
            var connected = new CountdownEvent(count);
            server.ReceiveEvent += (sender, e) => { if (e.RecStr.StartsWith("客户端连接")) connected.Signal(); };
            server.Start("127.0.0.1", port.ToString());
            TcpClient[] clients = Enumerable.Range(0, count).Select(_ => new TcpClient("127.0.0.1", port)).ToArray();
            Assert.True(connected.Wait(5000));
            return clients;
        }

        /// <summary>
        /// Reads length characters, or fewer if the server closes; a read that waits five seconds throws.
        /// </summary>
        static string Read(TcpClient client, int length)
        {
            var received = new StringBuilder();
            var buffer = new byte[256];
            client.ReceiveTimeout = 5000;
            while (received.Length < length)
            {
                int n = client.GetStream().Read(buffer, 0, buffer.Length);
                if (n == 0)
                    break;
                received.Append(Encoding.ASCII.GetString(buffer, 0, n));
            }
            return received.ToString();
        }
    }
}
