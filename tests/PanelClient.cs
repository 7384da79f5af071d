/*
 * Plays a browser panel for the tests: it connects to the server on loopback, sends JSON in binary
 * frames and reads each whole reply as an array of messages. Static helpers pick free ports, poll
 * for conditions, and connect or register in one call; receives are bounded in time so a silent
 * server fails a test instead of stalling it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

// Tests start servers and share the process-wide registrar: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A browser panel: a WebSocket client on 127.0.0.1 trading JSON in binary frames.
    /// </summary>
    sealed class PanelClient : IDisposable
    {
        public readonly ClientWebSocket Socket = new ClientWebSocket();

        public static ushort FreePort()
        {
            // Port 0 lets the OS pick a free port, which is read back and released for the server
            // to bind.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            ushort port = (ushort)((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Polls until the condition holds, failing after five seconds.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            while (!condition())
            {
                // Checked only after a failed condition, so a condition that already holds passes
                // even after the deadline.
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(10);
            }
        }

        public static async Task<PanelClient> Connect(ushort port, bool secure = false)
        {
            PanelClient client = new PanelClient();
            // Accepts any server certificate, so wss connections succeed against whatever
            // certificate the server is configured with.
            client.Socket.Options.RemoteCertificateValidationCallback = delegate { return true; };
            using (CancellationTokenSource timeout = new CancellationTokenSource(5000))
                await client.Socket.ConnectAsync(new Uri((secure ? "wss" : "ws") + "://127.0.0.1:" + port + "/"), timeout.Token);
            return client;
        }

        public static async Task<PanelClient> Register(ushort port, string panelId, bool secure = false)
        {
            PanelClient client = await Connect(port, secure);
            // Registration is a single message carrying the panel id; the server sends back no
            // acknowledgement.
            await client.Send("{\"Type\":\"Registration\",\"Id\":\"" + panelId + "\"}");
            return client;
        }

        public Task Send(string json)
        {
            return Socket.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Binary, true, CancellationToken.None);
        }

        /// <summary>
        /// One message from the server, read within five seconds.
        /// </summary>
        public async Task<JArray> Receive()
        {
            // A 1 MiB buffer; fragments are appended at count until the end-of-message flag, so a
            // reply split over several frames is parsed as one array.
            byte[] buffer = new byte[1 << 20];
            int count = 0;
            using (CancellationTokenSource timeout = new CancellationTokenSource(5000))
            {
                WebSocketReceiveResult result;
                do
                {
                    result = await Socket.ReceiveAsync(new ArraySegment<byte>(buffer, count, buffer.Length - count), timeout.Token);
                    count += result.Count;
                } while (!result.EndOfMessage);
                Assert.Equal(WebSocketMessageType.Binary, result.MessageType);
            }
            return JArray.Parse(Encoding.UTF8.GetString(buffer, 0, count));
        }

        /// <summary>
        /// Fails if anything arrives within half a second; the client is unusable afterwards.
        /// </summary>
        public async Task ReceiveNothing()
        {
            // The read is never cancelled and stays pending, and a WebSocket allows only one
            // outstanding receive, so any later Receive on this client fails.
            Task<WebSocketReceiveResult> read = Socket.ReceiveAsync(new byte[1024], CancellationToken.None);
            Assert.NotSame(read, await Task.WhenAny(read, Task.Delay(500)));
        }

        public void Dispose()
        {
            Socket.Dispose();
        }
    }
}
