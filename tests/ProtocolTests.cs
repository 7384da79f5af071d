/*
 * Tests WebSocket framing against a WSServer using a raw TCP client that writes the handshake and
 * frames byte for byte, so the server's parser is checked against an encoding built independently.
 * A SerialComponent registered under a per-instance panel id queues each Serial value it receives,
 * and the tests wait on that queue or read the server's frames back from the stream. The cases
 * cover handshake acceptance and rejection, ping and close handling, the three payload length
 * encodings, and frames split across or packed within TCP reads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using ZENLETIX.WebSocketServerLIB;
using ZENLETIX.WebSocketServerLIB.Components;
using static Tests.PanelClient;

namespace Tests
{
    /// <summary>
    /// WebSocket framing through WebSocketParser and Server, as WSServer joins them, with a raw
    /// socket client; Serial messages land on a SerialComponent.
    /// </summary>
    public class ProtocolTests : IDisposable
    {
        /// <summary>
        /// The handshake test expects the Base64 SHA-1 of this key joined with the protocol's fixed
        /// GUID in the server's accept header.
        /// </summary>
        const string RFC_KEY = "dGhlIHNhbXBsZSBub25jZQ==";
        readonly WSServer server = new WSServer();
        readonly SerialComponent component = new SerialComponent();
        readonly ConcurrentQueue<string> received = new ConcurrentQueue<string>();
        readonly TcpClient client;
        readonly NetworkStream stream;
        /// <summary>
        /// A GUID suffix keeps each instance's panel id unique in the process-wide registrar; it
        /// makes the id 41 characters long.
        /// </summary>
        readonly string panelId = "PROTO" + Guid.NewGuid();

        public ProtocolTests()
        {
            ushort port = FreePort();
            server.Configure(0, port, 10);
            server.Start();
            component.Configure(panelId, 0, 0);
            component.OnSignalChange += (sender, args) => received.Enqueue(args.Payload);
            // The five-second receive timeout makes a missing reply fail the read instead of
            // blocking the test.
            client = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 5000 };
            stream = client.GetStream();
        }

        public void Dispose()
        {
            client.Dispose();
            server.Stop();
        }

        /// <summary>
        /// A masked client frame, encoded here apart from the code under test.
        /// </summary>
        static byte[] Frame(int firstByte, byte[] payload)
        {
            List<byte> frame = new List<byte> { (byte)firstByte };
            // Payloads up to 125 bytes are stored in the second byte; up to 65535 they take marker
            // 126 and two big-endian bytes; anything larger takes 127 and eight. A 126-byte
            // payload, for example, gives 0xFE, 0x00, 0x7E.
            int lengthBytes = payload.Length > 65535 ? 8 : (payload.Length > 125 ? 2 : 0);
            // 0x80 sets the mask bit, which client frames must carry.
            frame.Add((byte)(0x80 | (lengthBytes == 8 ? 127 : (lengthBytes == 2 ? 126 : payload.Length))));
            for (int i = lengthBytes - 1; i >= 0; i--) frame.Add((byte)((long)payload.Length >> (8 * i)));
            byte[] mask = { 0x37, 0xfa, 0x21, 0x3d };
            frame.AddRange(mask);
            // Each payload byte is XORed with the mask byte at its position modulo 4.
            frame.AddRange(payload.Select((b, i) => (byte)(b ^ mask[i % 4])));
            return frame.ToArray();
        }

        byte[] SerialJson(string value)
        {
            return Encoding.UTF8.GetBytes("{\"Type\":\"Serial\",\"Id\":\"" + panelId + "\",\"Index\":1,\"Value\":\"" + value + "\"}");
        }

        byte[] SerialFrame(string value)
        {
            // 0x82 is a final binary frame, the form panels send.
            return Frame(0x82, SerialJson(value));
        }

        string Handshake(string key)
        {
            string request = "GET / HTTP/1.1\r\nHost: 127.0.0.1\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n" +
                (key == null ? "" : "Sec-WebSocket-Key: " + key + "\r\n") + "Sec-WebSocket-Version: 13\r\n\r\n";
            stream.Write(Encoding.ASCII.GetBytes(request));
            string answer = "";
            while (!answer.EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                // A server that closes without answering ends the read with -1, and null signals
                // that.
                if (b < 0) return null;
                answer += (char)b;
            }
            return answer;
        }

        (int, byte[]) ReadFrame()
        {
            // Server frames are unmasked, so after the length the payload follows with no mask
            // key.
            byte[] head = new byte[2];
            stream.ReadExactly(head);
            long length = head[1] & 0x7f;
            if (length >= 126)
            {
                byte[] extended = new byte[length == 126 ? 2 : 8];
                stream.ReadExactly(extended);
                // Extended lengths are big-endian: each byte shifts the running total left by
                // eight bits.
                length = extended.Aggregate(0L, (sum, b) => (sum << 8) | b);
            }
            byte[] payload = new byte[length];
            stream.ReadExactly(payload);
            return (head[0], payload);
        }

        [Fact]
        public void HandshakeAnswersTheKey()
        {
            string answer = Handshake(RFC_KEY);
            Assert.StartsWith("HTTP/1.1 101 Switching Protocols\r\n", answer);
            Assert.Contains("\r\nSec-WebSocket-Accept: s3pPLMBiTxaQ9kYGzzhZRbK+xOo=\r\n", answer);
        }

        [Fact]
        public void RequestWithoutKeyIsDropped()
        {
            Assert.Null(Handshake(null));
        }

        [Fact]
        public void PingIsAnsweredByPongWithItsPayload()
        {
            Handshake(RFC_KEY);
            stream.Write(Frame(0x89, Encoding.UTF8.GetBytes("are you there")));
            (int first, byte[] payload) = ReadFrame();
            // 0x89 is a final ping and 0x8a the final pong that echoes its payload.
            Assert.Equal(0x8a, first);
            Assert.Equal("are you there", Encoding.UTF8.GetString(payload));
        }

        [Fact]
        public void CloseDropsTheClient()
        {
            Handshake(RFC_KEY);
            stream.Write(Frame(0x88, new byte[0]));
            // A read returning 0 means the server has closed the TCP connection.
            Assert.Equal(0, stream.Read(new byte[16]));
        }

        [Theory]
        [InlineData(125)]
        [InlineData(126)]
        [InlineData(65536)]
        public void PayloadLengthsAreReadAndSentWhole(int payloadLength)
        {
            Handshake(RFC_KEY);
            // Registering first lets the feedback later in this test reach this socket.
            stream.Write(Frame(0x82, Encoding.UTF8.GetBytes("{\"Type\":\"Registration\",\"Id\":\"" + panelId + "\"}")));
            // SerialJson("") is 87 bytes, so for 125 the value is 38 x's; each case lands exactly
            // on one of the three length encodings.
            string value = new string('x', payloadLength - SerialJson("").Length);
            Assert.Equal(payloadLength, SerialJson(value).Length);

            stream.Write(SerialFrame(value));
            WaitFor(() => received.Count == 1);
            Assert.Equal(value, received.Single());

            // The reply wraps the value in an array message with more fields, so its length
            // differs, but it still exercises the server's extended length encodings.
            component.SetFeedback(1, value);
            (int first, byte[] payload) = ReadFrame();
            Assert.Equal(0x82, first);
            Assert.Equal(value, (string)JArray.Parse(Encoding.UTF8.GetString(payload))[0]["Value"]);
        }

        [Fact]
        public void FramesAreReadAcrossAndWithinReads()
        {
            Handshake(RFC_KEY);
            byte[] badJson = Frame(0x82, Encoding.UTF8.GetBytes("{not json"));
            byte[] split = SerialFrame("split");
            // Invalid JSON comes first and must not end the connection. SerialJson("split") is 92
            // bytes, so its frame header is 6 bytes with the mask, and the 10-byte cut falls 4
            // bytes into the payload.
            stream.Write(badJson.Concat(SerialFrame("first")).Concat(SerialFrame("second")).Concat(split.Take(10)).ToArray());
            // The pause lets the server handle the partial frame before the rest of it arrives.
            Thread.Sleep(100);
            stream.Write(split.Skip(10).ToArray());

            WaitFor(() => received.Count == 3);
            Assert.Equal(new[] { "first", "second", "split" }, received);
        }
    }
}
