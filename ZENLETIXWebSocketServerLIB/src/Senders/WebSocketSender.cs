/*
 * Queues outgoing messages for one client and sends them through the listener as JSON batches in
 * binary WebSocket frames. A send flag allows only one batch in flight at a time. Adding messages
 * sends at once only when the flag is clear, and ProcessPendingMessages either sends the next
 * batch or, finding the queue empty, clears the flag. All queue access goes through one lock.
 */
using ZENLETIX.SimplSharp.Library.IO.Utilities;
using ZENLETIX.WebSocketServerLIB.Extentions;
using Crestron.SimplSharp; // For Basic SIMPL# Classes
using Crestron.SimplSharp.CrestronIO;         // For FileStream
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using ZENLETIX.WebSocketServerLIB.Models;
using ZENLETIX.WebSocketServerLIB.Utlities;

namespace ZENLETIX.WebSocketServerLIB.Senders
{
    public class WebSocketSender : IDisposable
    {
        /// <summary>
        /// Upper bound on the number of messages serialized into one frame.
        /// </summary>
        private const int MAX_MESSAGES_PER_SEND = 500;
        private uint clientIndex;
        public string PanelId { get; private set; }
        CCriticalSection theLock = null;
        PackageQueue<MessageBase> pendingMessages = null;
        /// <summary>
        /// Set once a batch is handed to the listener and cleared only when ProcessPendingMessages
        /// finds nothing to send. While it is set, new messages wait for the next
        /// ProcessPendingMessages call.
        /// </summary>
        bool sendState = false;
        IWebSocketSenderListener listener = null;

        public WebSocketSender(IWebSocketSenderListener listener, string PanelId, uint clientIndex)
        {
            this.clientIndex = clientIndex;
            this.PanelId = PanelId;
            this.listener = listener;
            theLock = new CCriticalSection();
            pendingMessages = new PackageQueue<MessageBase>();
        }

        public void AddToPendingMessages(MessageBase msg)
        {
            try
            {
                theLock.Enter();
                pendingMessages.Add(msg);
                if (!sendState) ProcessPendingMessages();
            }
            catch {; }
            finally
            {
                theLock.Leave();
            }
        }

        public void AddToPendingMessages(List<MessageBase> msgs)
        {
            try
            {
                theLock.Enter();
                pendingMessages.AddRange(msgs);
                if (!sendState) ProcessPendingMessages();
            }
            catch {; }
            finally
            {
                theLock.Leave();
            }
        }

        public void ProcessPendingMessages()
        {
            try
            {
                theLock.Enter();
                if (pendingMessages != null && pendingMessages.Count > 0)
                {
                    List<MessageBase> batch = pendingMessages.DequeueMax(MAX_MESSAGES_PER_SEND);
                    // The whole batch becomes a single JSON array.
                    string jsonString = JsonConvert.SerializeObject(batch);
                    byte[] msg = StringUtil.toByteArray(jsonString);

                    if (msg != null && msg.Length > 0)
                    {
                        sendState = true;
                        msg = WebsocketUtil.EncodeMsg((int)WebsocketUtil.FrameType.Binary, msg);
                        listener.SendMessage(clientIndex, msg, msg.Length);
                    }
                    else
                    {
                        sendState = false;
                    }
                }
                else
                {
                    sendState = false;
                }
            }
            catch {; }
            finally
            {
                theLock.Leave();
            }
        }

        /// <summary>
        /// Drops the queued messages. Afterwards, ProcessPendingMessages finds a null queue and
        /// clears the flag, and AddToPendingMessages throws inside and the exception is swallowed.
        /// </summary>
        public void Dispose()
        {
            if (pendingMessages != null)
            {
                pendingMessages.Clear();
                pendingMessages = null;
            }
        }
    }
}
