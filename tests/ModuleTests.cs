/*
 * Runs the four user modules the way the example starts them — the JALDAZA server, the digital and
 * analog panel modules and ELTEVEL, which carries serials — through the Host helper, and checks
 * them against real WebSocket panels. Server tests cover start and stop, the connection limit,
 * reconnects and SSL; panel tests push inputs into a module and expect messages on the panel, and
 * send messages from the panel and expect module outputs. The traces show a module's zero-based
 * input or output landing on the wire one higher: digital input 8 goes out as index 9, and
 * incoming analog index 2 sets output 1.
 */
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Crestron.Logos.SplusObjects;
using Example;
using Newtonsoft.Json.Linq;
using UserModule_ELTEVEL;
using UserModule_JALDAZA;
using UserModule_ZENLETIX_WS_PANEL_ANALOG;
using UserModule_ZENLETIX_WS_PANEL_DIGITAL;
using Xunit;
using static Tests.PanelClient;

namespace Tests
{
    /// <summary>
    /// The four modules started as example/ starts them, with panels connecting over WebSocket.
    /// </summary>
    public class ModuleTests
    {
        /// <summary>
        /// Both are index 0, but IS_RUNNING is read as a digital output and CONNECTIONS as an
        /// analog one, so they do not clash.
        /// </summary>
        const uint IS_RUNNING = 0, CONNECTIONS = 0;

        /// <summary>
        /// Messages as "Type Index Value" lines, for comparing.
        /// </summary>
        internal static string[] Lines(JArray messages)
        {
            // JValue turns a boolean into "True" or "False", which is why expected lines read like
            // "Digital 2 True".
            return messages.Select(m => m["Type"] + " " + m["Index"] + " " + m["Value"]).ToArray();
        }

        static UserModuleClass_ZENLETIX_WS_PANEL_DIGITAL Digital(string panelId)
        {
            return Host.StartPanel(new UserModuleClass_ZENLETIX_WS_PANEL_DIGITAL("DIGITAL", "2", CrestronStringEncoding.Ascii), panelId);
        }

        static UserModuleClass_JALDAZA Running(ushort port, ushort useSsl = 0, ushort connectionCount = 10)
        {
            // Pushing START after setup is what brings the server up;
            // StartBeforeConfigurationActsOnlyIfHeld covers the input being set during setup
            // instead.
            UserModuleClass_JALDAZA server = Host.StartServer(useSsl, port, connectionCount);
            Host.Push(server, Host.START);
            return server;
        }

        [Fact]
        public async Task StartConnectStop()
        {
            ushort port = FreePort();
            UserModuleClass_JALDAZA server = Host.StartServer(0, port, 10);
            Assert.Equal(0, server.GetDigitalOutput(IS_RUNNING));

            Host.Push(server, Host.START);
            Assert.Equal(1, server.GetDigitalOutput(IS_RUNNING));
            using PanelClient client = await Connect(port);
            // The connection count is an analog output updated from the server's own threads, so
            // it is polled rather than read once.
            WaitFor(() => server.GetAnalogOutput(CONNECTIONS) == 1);

            Host.Push(server, Host.STOP);
            Assert.Equal(0, server.GetDigitalOutput(IS_RUNNING));
            WaitFor(() => server.GetAnalogOutput(CONNECTIONS) == 0);
            // Stopping closes open connections, so the panel's next read fails instead of timing
            // out.
            await Assert.ThrowsAsync<WebSocketException>(() => client.Receive());
        }

        [Fact]
        public void StartBeforeConfigurationActsOnlyIfHeld()
        {
            // The first module gets only a port and a START pulsed inside the setup callback, and
            // the second gets a port, a connection count and a START left high; only the second
            // ends up running.
            UserModuleClass_JALDAZA pushed = Host.Start(new UserModuleClass_JALDAZA("SERVER", "1", CrestronStringEncoding.Ascii), m =>
            {
                m.SetParameter(Host.IP_PORT, FreePort());
                Host.Push(m, Host.START);
            });
            Assert.Equal(0, pushed.GetDigitalOutput(IS_RUNNING));

            UserModuleClass_JALDAZA held = Host.Start(new UserModuleClass_JALDAZA("SERVER", "1", CrestronStringEncoding.Ascii), m =>
            {
                m.SetParameter(Host.IP_PORT, FreePort());
                m.SetParameter(Host.CONNECTION_COUNT, (ushort)10);
                m.SetDigitalInput(Host.START, 1);
            });
            Assert.Equal(1, held.GetDigitalOutput(IS_RUNNING));
            Host.Push(held, Host.STOP);
        }

        [Fact]
        public async Task FullServerListensAgainWhenAClientLeaves()
        {
            ushort port = FreePort();
            UserModuleClass_JALDAZA server = Running(port, connectionCount: 1);
            PanelClient first = await Connect(port);
            WaitFor(() => server.GetAnalogOutput(CONNECTIONS) == 1);
            // With the limit at 1 and one client connected, a second handshake must fail;
            // ThrowsAnyAsync also accepts derived exception types.
            await Assert.ThrowsAnyAsync<WebSocketException>(() => Connect(port));

            await first.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            WaitFor(() => server.GetAnalogOutput(CONNECTIONS) == 0);
            using PanelClient second = await Connect(port);
            WaitFor(() => server.GetAnalogOutput(CONNECTIONS) == 1);
            Host.Push(server, Host.STOP);
        }

        /// <summary>
        /// A reloaded page: the old panel sends its Close frame as the new one connects. The window
        /// is narrow, so this runs 100 times, with enough pool threads for the new panel's accept to
        /// run beside the old panel's receive callback.
        /// </summary>
        [Fact]
        public async Task PanelReconnectingRightAfterClosingGetsItsFeedback()
        {
            // Without enough pool threads, the new panel's accept would wait behind the old
            // panel's receive callback, and the overlap under test would never happen.
            ThreadPool.SetMinThreads(16, 16);
            ushort port = FreePort();
            UserModuleClass_JALDAZA server = Running(port);
            Digital("J3").SetDigitalInput(1, 1);

            PanelClient panel = await Register(port, "J3");
            for (int round = 0; ; round++)
            {
                // Round 0 checks the first registration; every later round checks that the
                // replacement panel received the held feedback again.
                Assert.Equal(new[] { "Digital 2 True" }, Lines(await panel.Receive()));
                if (round == 100) break;
                using PanelClient closed = panel;
                Task close = panel.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                panel = await Register(port, "J3");
                // The close is started before the new registration and awaited after it, so the
                // two overlap on the server.
                await close;
            }
            panel.Dispose();
            Host.Push(server, Host.STOP);
        }

        [Fact]
        public async Task SecureClientGetsItsPanelsFeedback()
        {
            ushort port = FreePort();
            UserModuleClass_JALDAZA server = Running(port, useSsl: 1);
            // Input 6 goes out as index 7; the client is given a wss URI and accepts any
            // certificate the server presents.
            Digital("J2").SetDigitalInput(6, 1);

            PanelClient client = await Register(port, "J2", secure: true);
            Assert.Equal(new[] { "Digital 7 True" }, Lines(await client.Receive()));
            client.Dispose();
            Host.Push(server, Host.STOP);
        }

        [Fact]
        public async Task RegistrationGetsHeldFeedbackThenUpdatesOfItsPanelOnly()
        {
            ushort port = FreePort();
            UserModuleClass_JALDAZA server = Running(port);
            UserModuleClass_ZENLETIX_WS_PANEL_DIGITAL digital = Digital("J4A");
            UserModuleClass_ZENLETIX_WS_PANEL_ANALOG analog = Host.StartPanel(new UserModuleClass_ZENLETIX_WS_PANEL_ANALOG("ANALOG", "3", CrestronStringEncoding.Ascii), "J4A");
            digital.SetDigitalInput(2, 1);
            analog.SetAnalogInput(4, 500);

            Digital("J4B").SetDigitalInput(0, 1);

            PanelClient panel = await Register(port, "J4A");
            // Descending order puts the Digital line before the Analog one.
            Assert.Equal(new[] { "Digital 3 True", "Analog 5 500" }, Lines(await panel.Receive()).OrderByDescending(l => l));
            PanelClient other = await Register(port, "J4B");
            Assert.Equal(new[] { "Digital 1 True" }, Lines(await other.Receive()));
            PanelClient unregistered = await Connect(port);
            PanelClient nameless = await Connect(port);
            // Registers without an Id, then sends a change for J4A: the change still reaches J4A's
            // digital module, output 0 for index 1.
            await nameless.Send("{\"Type\":\"Registration\"}");
            await nameless.Send("{\"Type\":\"Digital\",\"Id\":\"J4A\",\"Index\":1,\"Value\":true}");
            WaitFor(() => digital.GetDigitalOutput(0) == 1);

            digital.SetDigitalInput(2, 0);
            Assert.Equal(new[] { "Digital 3 False" }, Lines(await panel.Receive()));
            // Only the J4A panel may see J4A's update; the other clients become unusable after
            // ReceiveNothing, which is acceptable because the test ends here.
            await Task.WhenAll(other.ReceiveNothing(), unregistered.ReceiveNothing(), nameless.ReceiveNothing());
            Host.Push(server, Host.STOP);
        }

        [Fact]
        public async Task DigitalPanel()
        {
            ushort port = FreePort();
            UserModuleClass_JALDAZA server = Running(port);
            UserModuleClass_ZENLETIX_WS_PANEL_DIGITAL digital = Digital("J5");
            PanelClient client = await Register(port, "J5");

            await client.Send("{\"Type\":\"Digital\",\"Id\":\"J5\",\"Index\":0,\"Value\":true}");
            await client.Send("{\"Type\":\"Digital\",\"Id\":\"J5\",\"Index\":5,\"Value\":true}");
            // Index 0 has no output to map to, and index 5 lands on output 4; only output 4 is
            // awaited.
            WaitFor(() => digital.GetDigitalOutput(4) == 1);

            digital.SetDigitalInput(8, 1);
            Assert.Equal(new[] { "Digital 9 True" }, Lines(await client.Receive()));
            digital.SetDigitalInput(8, 0);
            Assert.Equal(new[] { "Digital 9 False" }, Lines(await client.Receive()));
            Host.Push(server, Host.STOP);
        }

        [Fact]
        public async Task AnalogPanel()
        {
            ushort port = FreePort();
            UserModuleClass_JALDAZA server = Running(port);
            UserModuleClass_ZENLETIX_WS_PANEL_ANALOG analog = Host.StartPanel(new UserModuleClass_ZENLETIX_WS_PANEL_ANALOG("ANALOG", "3", CrestronStringEncoding.Ascii), "J6");
            PanelClient client = await Register(port, "J6");

            await client.Send("{\"Type\":\"Analog\",\"Id\":\"J6\",\"Index\":2,\"Value\":40000}");
            // 40000 fits in the unsigned analog range and arrives unchanged.
            WaitFor(() => analog.GetAnalogOutput(1) == 40000);

            analog.SetAnalogInput(2, 1234);
            Assert.Equal(new[] { "Analog 3 1234" }, Lines(await client.Receive()));
            Host.Push(server, Host.STOP);
        }

        [Fact]
        public async Task SerialPanel()
        {
            ushort port = FreePort();
            UserModuleClass_JALDAZA server = Running(port);
            UserModuleClass_ELTEVEL serial = Host.StartPanel(new UserModuleClass_ELTEVEL("SERIAL", "4", CrestronStringEncoding.Ascii), "J7");
            PanelClient client = await Register(port, "J7");

            await client.Send("{\"Type\":\"Serial\",\"Id\":\"J7\",\"Index\":3,\"Value\":\"hello\"}");
            WaitFor(() => serial.GetStringOutput(2) == "hello");

            serial.SetStringInput(3, "there");
            Assert.Equal(new[] { "Serial 4 there" }, Lines(await client.Receive()));
            Host.Push(server, Host.STOP);
        }
    }
}
