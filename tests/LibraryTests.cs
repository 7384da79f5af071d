/*
 * Tests the library's components, proxy stores, message parsing and send queue against a WSServer
 * that each test gets fresh from the constructor and stops in Dispose. Incoming changes are
 * simulated by calling the server's listener methods directly, with no socket. Outgoing feedback
 * is read by registering a real WebSocket panel and taking the first message it gets. The
 * concurrency test drives a second WebSocketServer through its message and drop entry points, with
 * only connection numbers and no sockets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;
using ZENLETIX.WebSocketServerLIB;
using ZENLETIX.WebSocketServerLIB.Components;
using ZENLETIX.WebSocketServerLIB.Extentions;
using ZENLETIX.WebSocketServerLIB.Models;
using ZENLETIX.WebSocketServerLIB.Servers;
using ZENLETIX.WebSocketServerLIB.SmartComponents;
using ZENLETIX.WebSocketServerLIB.Utlities;
using static Tests.ModuleTests;
using static Tests.PanelClient;

namespace Tests
{
    /// <summary>
    /// The library's components as a control program uses them: changes arrive through WSServer's
    /// listener calls, and feedback leaves through it to registered panels.
    /// </summary>
    public class LibraryTests : IDisposable
    {
        /// <summary>
        /// A loopback port free at probe time; xUnit builds a new instance per test, so each test
        /// listens on its own port.
        /// </summary>
        readonly ushort port = FreePort();
        readonly WSServer server = new WSServer();
        readonly IWSServerListener listener;

        public LibraryTests()
        {
            server.Configure(0, port, 10);
            server.Start();
            // Held as the listener interface so tests can inject signal changes as if they came
            // from the control program.
            listener = server;
        }

        public void Dispose()
        {
            server.Stop();
        }

        /// <summary>
        /// What a panel registering under the id gets at once, sorted.
        /// </summary>
        async Task<string[]> Snapshot(string panelId)
        {
            using PanelClient client = await Register(port, panelId);
            // Receive reads one whole message; sorting makes the comparison independent of the
            // order in which held feedback is serialised, and disposing the client afterwards
            // drops the registration.
            return Lines(await client.Receive()).OrderBy(line => line).ToArray();
        }

        [Fact]
        public async Task SmartComponentCarriesEveryTypeOnItsObject()
        {
            SmartComponent smart = new SmartComponent();
            // Object 2 here is the first argument that BuildJoin takes below; only joins built on
            // it belong to this component.
            smart.Configure("J8", 2, 0);
            List<string> events = new List<string>();
            smart.OnDigitalSignalChange += (sender, args) => events.Add("Digital " + args.Index + " " + args.Payload);
            smart.OnAnalogSignalChange += (sender, args) => events.Add("Analog " + args.Index + " " + args.Payload);
            smart.OnSignedAnalogSignalChange += (sender, args) => events.Add("SignedAnalog " + args.Index + " " + args.Payload);
            smart.OnSerialSignalChange += (sender, args) => events.Add("Serial " + args.Index + " " + args.Payload);

            // Handlers see the bare index, not the built join, and a digital true arrives as
            // payload 1. The last call is on object 3, so it raises nothing here and four events
            // are expected.
            listener.OnDigitalSignalChange("J8", JoinUtil.BuildJoin(2, 5), true);
            listener.OnAnalogSignalChange("J8", JoinUtil.BuildJoin(2, 6), 600);
            listener.OnSignedAnalogSignalChange("J8", JoinUtil.BuildJoin(2, 7), -7);
            listener.OnSerialSignalChange("J8", JoinUtil.BuildJoin(2, 8), "eight");
            listener.OnDigitalSignalChange("J8", JoinUtil.BuildJoin(3, 5), true);
            Assert.Equal(new[] { "Digital 5 1", "Analog 6 600", "SignedAnalog 7 -7", "Serial 8 eight" }, events);

            smart.SetDigitalFeedback(1, 1);
            smart.SetAnalogFeedback(2, 200);
            smart.SetSignedAnalogFeedback(3, -3);
            smart.SetSerialFeedback(4, "four");
            // Feedback goes out under built joins: 8193 is 2 × 4096 + 1, index 1 on object 2, and
            // the signed value keeps its sign.
            Assert.Equal(new[] { "Analog 8194 200", "Digital 8193 True", "Serial 8196 four", "SignedAnalog 8195 -3" }, await Snapshot("J8"));
        }

        [Fact]
        public async Task KeypadRaisesDigitsAndSetsItsJoins()
        {
            KeypadComponent keypad = new KeypadComponent();
            keypad.Configure("J9", 3, 0);
            List<string> digits = new List<string>();
            keypad.OnDigitSignalChange += (sender, args) => digits.Add(args.Index + " " + args.Payload);

            // Of these three joins on object 3, only 103 yields a digit event (digit 3); 100 and
            // 113 raise none.
            foreach (ushort join in new ushort[] { 100, 103, 113 })
                listener.OnDigitalSignalChange("J9", JoinUtil.BuildJoin(3, join), true);
            Assert.Equal(new[] { "3 1" }, digits);

            keypad.SetDigitTextMain(3, "3");
            keypad.SetDigitTextAlpha(3, "DEF");
            keypad.SetDigitFeedback(5, 1);
            keypad.SetDisableFeedback(1);
            keypad.SetHideFeedback(1);
            // All five joins sit on object 3's base of 12288 (3 × 4096): digit 5's feedback on
            // 105, digit 3's main and alpha texts on 123 and 143, and the disable and hide flags
            // on 1 and 2.
            Assert.Equal(new[] { "Digital 12289 True", "Digital 12290 True", "Digital 12393 True", "Serial 12411 3", "Serial 12431 DEF" }, await Snapshot("J9"));
        }

        [Fact]
        public void DialpadBuildsItsDialString()
        {
            DialpadComponent dialpad = new DialpadComponent();
            // Object 0, so press and type below use raw joins without BuildJoin.
            dialpad.Configure("J10", 0, 0);
            List<string> dialStrings = new List<string>();
            List<string> others = new List<string>();
            dialpad.OnDialstringChange += (sender, args) => dialStrings.Add(args.Payload);
            dialpad.OnOtherButtonSignalChange += (sender, args) => others.Add(args.Index + " " + args.Payload);
            Action<ushort> press = join => listener.OnDigitalSignalChange("J10", join, true);
            Action<string> type = text => listener.OnSerialSignalChange("J10", 1, text);

            dialpad.SetDigitTextMain(1, "1");
            dialpad.SetDigitTextMain(2, "2");
            dialpad.SetDigitFeedback(1, 1);
            // A digit feedback going to 0 is the release and adds nothing to the dial string.
            dialpad.SetDigitFeedback(1, 0);
            dialpad.SetDigitFeedback(2, 1);
            type("5");
            type("Backspace");
            type("55");
            press(DialpadComponent.BACK_JOIN);
            press(DialpadComponent.CLEAR_JOIN);
            press(93);

            dialpad.SetDialstringUseDTMFFeedback(1);
            dialpad.SetDigitFeedback(1, 1);
            type("7");
            press(DialpadComponent.BACK_JOIN);

            // Traced: digits 1 and 2 give "1" and "12", typed "5" gives "125", "Backspace" drops
            // it back to "12", "55" adds nothing, and the back and clear joins give "1" and "".
            // After DTMF feedback is switched on, the digit, typed 7 and back press add no further
            // string.
            Assert.Equal(new[] { "1", "12", "125", "12", "1", "" }, dialStrings);
            Assert.Equal(new[] { "2 1", "1 1", "3 1" }, others);
        }

        /// <summary>
        /// Writes index 1, then 2, then overwrites 1, so the store must keep exactly two keys with
        /// the latest value for each.
        /// </summary>
        static void CheckStore<T>(Action<ushort, T> update, Func<Dictionary<ushort, T>> signals, T first, T second, T third)
        {
            update(1, first);
            update(2, second);
            update(1, third);
            Assert.Equal(new Dictionary<ushort, T> { { 1, third }, { 2, second } }, signals());
        }

        [Fact]
        public void ProxyStoresAddAndOverwriteSignals()
        {
            ProxyInputDigital inputDigital = new ProxyInputDigital("P", 1);
            CheckStore<ushort>(inputDigital.UpdateSignal, inputDigital.GetSignals, 1, 1, 0);
            ProxyInputAnalog inputAnalog = new ProxyInputAnalog("P", 1);
            CheckStore<ushort>(inputAnalog.UpdateSignal, inputAnalog.GetSignals, 10, 20, 30);
            ProxyInputSignedAnalog inputSigned = new ProxyInputSignedAnalog("P", 1);
            CheckStore<short>(inputSigned.UpdateSignal, inputSigned.GetSignals, -1, 2, -3);
            ProxyInputSerial inputSerial = new ProxyInputSerial("P", 1);
            CheckStore(inputSerial.UpdateSignal, inputSerial.GetSignals, "a", "b", "c");
            ProxyOutputDigital outputDigital = new ProxyOutputDigital("P", 1);
            CheckStore<ushort>(outputDigital.UpdateSignal, outputDigital.GetSignals, 1, 1, 0);
            ProxyOutputAnalog outputAnalog = new ProxyOutputAnalog("P", 1);
            CheckStore<ushort>(outputAnalog.UpdateSignal, outputAnalog.GetSignals, 10, 20, 30);
            ProxyOutputSignedAnalog outputSigned = new ProxyOutputSignedAnalog("P", 1);
            CheckStore<short>(outputSigned.UpdateSignal, outputSigned.GetSignals, -1, 2, -3);
            ProxyOutputSerial outputSerial = new ProxyOutputSerial("P", 1);
            CheckStore(outputSerial.UpdateSignal, outputSerial.GetSignals, "a", "b", "c");

            // A store that has never been given an object, whether built without arguments or read
            // from an empty JSON object, returns null rather than an empty dictionary.
            Assert.Null(new ProxyInputDigital().GetSignals());
            Assert.Null(new ProxyInputSerial().GetSignals());
            Assert.Null(JsonConvert.DeserializeObject<ProxyOutputAnalog>("{}").GetSignals());
            Assert.Null(new ProxyOutputSerial().GetSignals());
        }

        /// <summary>
        /// Feedback going out on one thread while clients register and leave on two others.
        /// </summary>
        [Fact]
        public void FeedbackWhileClientsRegisterAndLeave()
        {
            // Driven only through ParsedMessage, DropConnection and UpdateDigital with made-up
            // connection numbers, so nothing connects to the port it opens.
            Server sockets = new WebSocketServer(server, FreePort(), 10);
            List<Exception> errors = new List<Exception>();
            DateTime end = DateTime.Now.AddSeconds(1);
            Func<Action<uint>, Thread> loop = step => new Thread(() =>
            {
                // Each thread repeats its step until the shared one-second deadline; any exception
                // is collected under a lock, since three threads append to one list.
                try { for (uint i = 0; DateTime.Now < end; i++) step(i); }
                catch (Exception e) { lock (errors) errors.Add(e); }
            });
            Thread[] threads =
            {
                loop(i => ((IWebSocketServer)sockets).UpdateDigital("R5", 1, true)),
                loop(i => { sockets.ParsedMessage(1 + i % 20, "{\"Type\":\"Registration\",\"Id\":\"R5\"}"); sockets.DropConnection(1 + i % 20); }),
                loop(i => { sockets.ParsedMessage(21 + i % 20, "{\"Type\":\"Registration\",\"Id\":\"R5\"}"); sockets.DropConnection(21 + i % 20); }),
            };
            foreach (Thread thread in threads) thread.Start();
            // A five-second join bound turns a deadlock into a failure instead of a hung run.
            foreach (Thread thread in threads) Assert.True(thread.Join(5000), "hung");
            Assert.Empty(errors);
        }

        [Fact]
        public async Task TypeFieldPicksTheMessageClass()
        {
            // The Type field is matched regardless of case and selects the derived message class.
            MessageBase digital = JsonConvert.DeserializeObject<MessageBase>("{\"Type\":\"dIGITAL\",\"Id\":\"J12\",\"Index\":5,\"Value\":true}");
            Assert.True(Assert.IsType<DigitalMessage>(digital).Value);
            Assert.Equal(MessageType.Unknown, Assert.IsType<MessageBase>(JsonConvert.DeserializeObject<MessageBase>("{\"Type\":\"Unheard\",\"Id\":\"J12\"}")).Type);
            // Without a Type field the result is a plain MessageBase even though Index and Value
            // are present.
            Assert.IsType<MessageBase>(JsonConvert.DeserializeObject<MessageBase>("{\"Id\":\"J12\",\"Index\":5,\"Value\":true}"));

            DigitalComponent component = new DigitalComponent();
            component.Configure("J12", 0, 0);
            List<ushort> pressed = new List<ushort>();
            component.OnSignalChange += (sender, args) => pressed.Add(args.Index);
            using PanelClient client = await Connect(port);
            await client.Send("{\"Type\":\"Unheard\",\"Id\":\"J12\",\"Index\":1,\"Value\":true}");
            await client.Send("{\"Id\":\"J12\",\"Index\":2,\"Value\":true}");
            await client.Send("{\"Type\":\"Digital\",\"Id\":\"J12\",\"Index\":3,\"Value\":true}");
            // Only the message typed Digital reaches the component; the unknown and missing types
            // are dropped, so index 3 must be the only entry once an event has arrived.
            WaitFor(() => pressed.Count > 0);
            Assert.Equal(new ushort[] { 3 }, pressed);
        }

        [Fact]
        public void ConfigureMovesHeldFeedbackToTheNewObject()
        {
            DigitalComponent digital = new DigitalComponent();
            digital.Configure("R1", 1, 0);
            digital.SetFeedback(5, true);
            digital.Configure("R1", 2, 0);
            // Feedback held at index 5 on object 1 must be re-keyed to object 2, with the old key
            // gone.
            Assert.Equal(new Dictionary<uint, bool> { { JoinUtil.BuildJoin(2, 5), true } }, digital.FeedbackSignalState);
        }

        [Fact]
        public void DequeueMaxTakesAtMostItsCount()
        {
            // Items come out in insertion order; asking for more than remain returns the rest and
            // leaves the queue empty.
            PackageQueue<int> queue = new PackageQueue<int> { 1, 2, 3, 4, 5 };
            Assert.Equal(new[] { 1, 2 }, queue.DequeueMax(2));
            Assert.Equal(new[] { 3, 4, 5 }, queue.DequeueMax(10));
            Assert.Empty(queue);
        }

        [Fact]
        public async Task SenderSendsAtMost500MessagesAFrame()
        {
            DigitalComponent digital = new DigitalComponent();
            digital.Configure("R3", 0, 0);
            // 1200 feedback values are held before any panel registers, so all of them go out in
            // one burst on registration.
            for (ushort index = 1; index <= 1200; index++) digital.SetFeedback(index, true);

            using PanelClient client = await Register(port, "R3");
            List<int> frames = new List<int>();
            while (frames.Sum() < 1200) frames.Add((await client.Receive()).Count);
            Assert.Equal(new[] { 500, 500, 200 }, frames);
        }
    }
}
