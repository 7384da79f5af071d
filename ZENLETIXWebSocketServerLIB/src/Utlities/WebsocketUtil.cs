using System;
using System.Security.Cryptography;
using ZENLETIX.SimplSharp.Library.IO.Utilities;

namespace ZENLETIX.WebSocketServerLIB.Utlities
{
    /// <summary>
    /// RFC 6455 framing: the handshake answer, and reading and writing single frames.
    /// </summary>
    public class WebsocketUtil
    {
        /// <summary>
        /// Whole first bytes of a frame, FIN set and reserved bits clear.
        /// </summary>
        public enum FrameType
        {
            Continue = 0x80,
            Binary = 0x82,
            Close = 0x88,
            Ping = 0x89,
            Pong = 0x8A
        }

        private const string HANDSHAKE_GUID = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        /// <summary>
        /// The 101 answer; Sec-WebSocket-Accept is the base64 SHA-1 of the key and the fixed GUID.
        /// </summary>
        public static byte[] buildHandshakeMessage(string Key)
        {
            byte[] hash = SHA1.HashData(StringUtil.toByteArray(Key + HANDSHAKE_GUID));
            return StringUtil.toByteArray("HTTP/1.1 101 Switching Protocols\r\n" +
                "Upgrade: websocket\r\n" +
                "Connection: Upgrade\r\n" +
                "Sec-WebSocket-Accept: " + Convert.ToBase64String(hash) + "\r\n\r\n");
        }

        /// <summary>
        /// Reads the first frame's header: where its payload starts, how long it is and its mask.
        /// Returns false while the header is incomplete.
        /// </summary>
        private static bool readHeader(byte[] Frame, out long PayloadStart, out long PayloadLength, out bool Masked)
        {
            PayloadStart = 0;
            PayloadLength = 0;
            Masked = false;
            if (Frame.Length < 2) return false;

            Masked = (Frame[1] & 0x80) != 0;
            PayloadLength = Frame[1] & 0x7F;
            int lengthBytes = PayloadLength == 126 ? 2 : (PayloadLength == 127 ? 8 : 0);
            PayloadStart = 2 + lengthBytes + (Masked ? 4 : 0);
            if (Frame.Length < PayloadStart) return false;

            if (lengthBytes > 0)
            {
                PayloadLength = 0;
                for (int i = 0; i < lengthBytes; i++) PayloadLength = (PayloadLength << 8) | Frame[2 + i];
            }
            return true;
        }

        /// <summary>
        /// Whole length of the first frame (header, mask and payload), or 0 while its header is
        /// incomplete.
        /// </summary>
        public static long DecodeLength(byte[] Frame)
        {
            long start, length;
            bool masked;
            if (!readHeader(Frame, out start, out length, out masked)) return 0;
            return start + length;
        }

        /// <summary>
        /// The first frame's payload, unmasked.
        /// </summary>
        public static byte[] DecodeMsg(byte[] Frame)
        {
            long start, length;
            bool masked;
            readHeader(Frame, out start, out length, out masked);

            byte[] payload = new byte[length];
            for (long i = 0; i < length; i++)
            {
                payload[i] = Frame[start + i];
                if (masked) payload[i] ^= Frame[start - 4 + (i % 4)];
            }
            return payload;
        }

        /// <summary>
        /// An unmasked frame with the given first byte and payload.
        /// </summary>
        public static byte[] EncodeMsg(int FirstByte, byte[] Payload)
        {
            int lengthBytes = Payload.Length > 65535 ? 8 : (Payload.Length > 125 ? 2 : 0);
            byte[] frame = new byte[2 + lengthBytes + Payload.Length];
            frame[0] = (byte)FirstByte;
            frame[1] = (byte)(lengthBytes == 8 ? 127 : (lengthBytes == 2 ? 126 : Payload.Length));
            for (int i = 0; i < lengthBytes; i++) frame[1 + lengthBytes - i] = (byte)((long)Payload.Length >> (8 * i));
            Array.Copy(Payload, 0, frame, 2 + lengthBytes, Payload.Length);
            return frame;
        }
    }
}
