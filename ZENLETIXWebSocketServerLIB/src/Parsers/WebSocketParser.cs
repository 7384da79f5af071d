/*
 * Turns the raw bytes of one client connection into WebSocket events. Before the handshake, it
 * gathers bytes until the header block ends, replies using the Sec-WebSocket-Key header and marks
 * the connection online. After that, it cuts whole frames off the front of the buffer and acts on
 * each one by its first byte. Replies, drops and decoded messages all go back through the
 * listener, tagged with the client index given at construction.
 */
using ZENLETIX.SimplSharp.Library.IO.Common;
using ZENLETIX.SimplSharp.Library.IO.Utilities;
using ZENLETIX.WebSocketServerLIB.Utlities;
using Crestron.SimplSharp; // For Basic SIMPL# Classes
using Crestron.SimplSharp.CrestronIO;         // For FileStream
using System;

namespace ZENLETIX.WebSocketServerLIB.Parsers
{
    public class WebSocketParser : IDisposable
    {
        ByteBuffer myBuffer = null;
        /// <summary>
        /// False until a handshake reply is sent; after that, every call takes the frame path.
        /// </summary>
        bool isOnline = false;
        uint clientIndex;
        IWebSocketParserListener listner = null;

        public WebSocketParser(IWebSocketParserListener listner, uint clientIndex)
        {
            this.listner = listner;
            this.clientIndex = clientIndex;
        }

        public void Parse(byte[] data, int length)
        {
            // Created lazily, so calling Parse after Dispose starts a fresh buffer.
            if (myBuffer == null) myBuffer = new ByteBuffer();
            myBuffer.Append(data, length);

            if (!isOnline)
            {
                // The headers are complete only once the blank line arrives; until then, bytes
                // simply accumulate across calls.
                if (myBuffer.IndexOf("\r\n\r\n") > 0)
                {
                    string buffer = myBuffer.ToString();
                    string WebSocketKey = StringUtil.getBoundString(buffer, "Sec-WebSocket-Key: ", "\r\n");
                    if (WebSocketKey != null && WebSocketKey.Length > 0)
                    {
                        byte[] response = WebsocketUtil.buildHandshakeMessage(WebSocketKey);
                        listner.SendMessage(clientIndex, response, response.Length);
                        // Clearing here also drops any bytes that arrived after the headers in the
                        // same read.
                        myBuffer.Clear();
                        isOnline = true;
                        listner.HandshakeCompleted(clientIndex);
                    }
                    else
                    {
                        // Headers without the key end the connection.
                        listner.DropConnection(clientIndex);
                    }
                }
            }
            else
            {
                while (true)
                {
                    // The length is read from the front of the buffer. A zero result, or a buffer
                    // shorter than that length, leaves the partial frame for the next call.
                    var frameLength = WebsocketUtil.DecodeLength(myBuffer.ToArray());
                    if (myBuffer.Length() >= frameLength && frameLength != 0)
                    {
                        // Copied before the delete, so frame may also hold the frames that follow;
                        // decoding starts at its first byte.
                        var frame = myBuffer.ToArray();
                        myBuffer.Delete(0, (int)frameLength);
                        int firstByte = frame[0];
                        byte[] payload = WebsocketUtil.DecodeMsg(frame);
                        // Matched against the whole first byte, so a frame whose first byte equals
                        // none of the listed values is skipped silently.
                        switch (firstByte)
                        {
                            case (int)WebsocketUtil.FrameType.Close:
                                {
                                    listner.DropConnection(clientIndex);
                                    break;
                                }
                            case (int)WebsocketUtil.FrameType.Ping:
                                {
                                    // The pong echoes the ping's payload.
                                    var msg = WebsocketUtil.EncodeMsg((int)WebsocketUtil.FrameType.Pong, payload);
                                    listner.SendMessage(clientIndex, msg, msg.Length);
                                    break;
                                }
                            case (int)WebsocketUtil.FrameType.Pong:
                                {
                                    break;
                                }
                            case (int)WebsocketUtil.FrameType.Continue:
                                {
                                    break;
                                }
                            // Binary payloads are passed on as text; other frame types are
                            // ignored.
                            case (int)WebsocketUtil.FrameType.Binary:
                                {
                                    var txtMessage = StringUtil.toString(payload);
                                    listner.ParsedMessage(clientIndex, txtMessage);
                                    break;
                                }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only drops the buffer; isOnline keeps its value.
        /// </summary>
        public void Dispose()
        {
            if(myBuffer != null)
            {
                myBuffer.Clear();
                myBuffer = null;
            }
        }
    }
}
