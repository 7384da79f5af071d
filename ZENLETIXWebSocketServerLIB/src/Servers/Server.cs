/*
 * Keeps one parser and, after registration, one sender per client index, and routes traffic
 * between them and an IWSServerListener. A subclass supplies the transport through Start, Stop and
 * SendMessage, calls CreateClient when a connection opens, Parse with received bytes and
 * ProcessSender to flush queued output. Each parser hands decoded text back through ParsedMessage,
 * and a registration message creates the client's sender tagged with its panel id. Both
 * dictionaries are shared across threads and locked on themselves, and entries are fetched under
 * the lock but used after it is released.
 */
using ZENLETIX.WebSocketServerLIB.Models;
using ZENLETIX.WebSocketServerLIB.Parsers;
using ZENLETIX.WebSocketServerLIB.Senders;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ZENLETIX.WebSocketServerLIB.Servers
{
    public abstract class Server : IWebSocketServer, IWebSocketParserListener, IWebSocketSenderListener
    {
        #region Members

        /// <summary>
        /// Filled by CreateClient, with at most one parser per client index because addParser
        /// ignores an index that is already present.
        /// </summary>
        private Dictionary<uint, WebSocketParser> activeParsers = null;
        /// <summary>
        /// Filled only when a client sends a registration message, so a connected client can have a
        /// parser and no sender.
        /// </summary>
        private Dictionary<uint, WebSocketSender> activeSenders = null;
        protected IWSServerListener listener = null;

        #endregion

        #region Constructor

        public Server(IWSServerListener listener)
        {
            this.activeParsers = new Dictionary<uint, WebSocketParser>();
            this.activeSenders = new Dictionary<uint, WebSocketSender>();
            this.listener = listener;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// An index that is already present keeps its existing parser. CreateClient clears the
        /// index first, so the index is normally free here.
        /// </summary>
        private void addParser(uint clientIndex, WebSocketParser parser)
        {
            lock (this.activeParsers)
                if (!this.activeParsers.ContainsKey(clientIndex))
                    this.activeParsers.Add(clientIndex, parser);
        }

        /// <summary>
        /// Disposes the parser before removing it while it is still reachable. An index with no
        /// parser is ignored.
        /// </summary>
        private void cleanUpParser(uint clientIndex)
        {
            lock (this.activeParsers)
                if (this.activeParsers.ContainsKey(clientIndex))
                {
                    this.activeParsers[clientIndex].Dispose();
                    this.activeParsers.Remove(clientIndex);
                }
        }

        private void addSender(uint clientIndex, WebSocketSender sender)
        {
            lock (this.activeSenders)
                if (!this.activeSenders.ContainsKey(clientIndex))
                    this.activeSenders.Add(clientIndex, sender);
        }

        /// <summary>
        /// Same pattern as cleanUpParser, applied to the sender dictionary.
        /// </summary>
        private void cleanUpSender(uint clientIndex)
        {
            lock (this.activeSenders)
                if (this.activeSenders.ContainsKey(clientIndex))
                {
                    this.activeSenders[clientIndex].Dispose();
                    this.activeSenders.Remove(clientIndex);
                }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Removes both the parser and the sender, and each step ignores an index it does not hold.
        /// </summary>
        protected void DistroyClient(uint clientIndex)
        {
            this.cleanUpParser(clientIndex);
            this.cleanUpSender(clientIndex);
        }

        /// <summary>
        /// Clears anything left under a reused index first, so the client starts with a fresh
        /// parser and has no sender until it registers again.
        /// </summary>
        protected void CreateClient(uint clientIndex)
        {
            this.DistroyClient(clientIndex);
            this.addParser(clientIndex, new WebSocketParser(this, clientIndex));
        }

        /// <summary>
        /// A length of zero or less is ignored. Bytes for an index with no parser are dropped, and
        /// Parse runs outside the lock so other clients can be added or removed meanwhile.
        /// </summary>
        protected void Parse(uint clientIndex, byte[] buffer, int length)
        {
            if (length <= 0)
                return;

            WebSocketParser parser;
            lock (this.activeParsers) this.activeParsers.TryGetValue(clientIndex, out parser);
            if (parser != null)
                parser.Parse(buffer, length);
        }

        /// <summary>
        /// Does nothing for a client that has not registered yet, because no sender exists.
        /// </summary>
        protected void ProcessSender(uint clientIndex)
        {
            WebSocketSender sender;
            lock (this.activeSenders) this.activeSenders.TryGetValue(clientIndex, out sender);
            if (sender != null)
                sender.ProcessPendingMessages();
        }

        /// <summary>
        /// Checks only the parser dictionary, so a client counts as present from CreateClient
        /// onward, even before it registers.
        /// </summary>
        protected bool HasCient(uint clientIndex)
        {
            lock (this.activeParsers) return this.activeParsers.ContainsKey(clientIndex);
        }

        #endregion

        #region Public methods

        public abstract void Start();
        public abstract void Stop();
        public abstract bool ServerRunningState { get; }
        public abstract ushort ClientConnectionCount { get; }
        public abstract void SendMessage(uint clientIndex, byte[] data, int length);

        #endregion

        #region IWebSocketServer methods

        void IWebSocketServer.UpdateDigital(string PanelId, uint Index, bool Value)
        {
            DigitalMessage message = new DigitalMessage() { Id = PanelId, Index = Index, Value = Value };
            // Every sender registered under the same panel id receives the update, so several
            // browsers showing one panel stay in step. The ToList snapshot, taken under the lock,
            // keeps the loop from enumerating the live dictionary.
            List<WebSocketSender> clients;
            lock (this.activeSenders) clients = this.activeSenders.Values.ToList().FindAll(s => s.PanelId != null && s.PanelId.Equals(PanelId));
            foreach (WebSocketSender client in clients)
                client.AddToPendingMessages(message);
        }

        /// <summary>
        /// Fans out to every sender with this panel id, the same way UpdateDigital does.
        /// </summary>
        void IWebSocketServer.UpdateAnalog(string PanelId, uint Index, ushort Value)
        {
            AnalogMessage message = new AnalogMessage() { Id = PanelId, Index = Index, Value = Value };
            List<WebSocketSender> clients;
            lock (this.activeSenders) clients = this.activeSenders.Values.ToList().FindAll(s => s.PanelId != null && s.PanelId.Equals(PanelId));
            foreach (WebSocketSender client in clients)
                client.AddToPendingMessages(message);
        }

        void IWebSocketServer.UpdateSignedAnalog(string PanelId, uint Index, short Value)
        {
            SignedAnalogMessage message = new SignedAnalogMessage() { Id = PanelId, Index = Index, Value = Value };
            List<WebSocketSender> clients;
            lock (this.activeSenders) clients = this.activeSenders.Values.ToList().FindAll(s => s.PanelId != null && s.PanelId.Equals(PanelId));
            foreach (WebSocketSender client in clients)
                client.AddToPendingMessages(message);
        }

        void IWebSocketServer.UpdateSerial(string PanelId, uint Index, string Value)
        {
            SerialMessage message = new SerialMessage() { Id = PanelId, Index = Index, Value = Value };
            List<WebSocketSender> clients;
            lock (this.activeSenders) clients = this.activeSenders.Values.ToList().FindAll(s => s.PanelId != null && s.PanelId.Equals(PanelId));
            foreach (WebSocketSender client in clients)
                client.AddToPendingMessages(message);
        }

        /// <summary>
        /// Targets one client by index instead of a panel id. If that client has no sender yet, the
        /// whole list is dropped.
        /// </summary>
        void IWebSocketServer.UpdateAll(uint clientIndex, List<MessageBase> messages) {
            WebSocketSender sender;
            lock (this.activeSenders) this.activeSenders.TryGetValue(clientIndex, out sender);
            if (sender != null)
                sender.AddToPendingMessages(messages);
        }

        #endregion

        #region IWebSocketParserListener methods

        /// <summary>
        /// Called by a parser to end its client, and removes the sender too.
        /// </summary>
        public virtual void DropConnection(uint clientIndex)
        {
            DistroyClient(clientIndex);
        }

        /// <summary>
        /// The concrete subtype produced by deserialization picks the branch. A null result or any
        /// other type matches no branch and is ignored.
        /// </summary>
        public virtual void ParsedMessage(uint clientIndex, string msg)
        {
            MessageBase message = JsonConvert.DeserializeObject<MessageBase>(msg);
            if (message is DigitalMessage)
            {
                this.listener.OnDigitalSignalChange(message.Id, message.Index, ((DigitalMessage)message).Value);
            }
            else if (message is AnalogMessage)
            {
                this.listener.OnAnalogSignalChange(message.Id, message.Index, ((AnalogMessage)message).Value);
            }
            else if (message is SignedAnalogMessage)
            {
                this.listener.OnSignedAnalogSignalChange(message.Id, message.Index, ((SignedAnalogMessage)message).Value);
            }
            else if (message is SerialMessage)
            {
                this.listener.OnSerialSignalChange(message.Id, message.Index, ((SerialMessage)message).Value);
            }
            else if (message is RegistrationMessage)
            {
                // The sender is added before the listener is told, so an UpdateAll call made
                // inside OnClientRegistration finds it and queues messages, which ProcessSender
                // then flushes at once. A second registration from the same index keeps the first
                // sender and its panel id, because addSender ignores duplicates.
                this.addSender(clientIndex, new WebSocketSender(this, message.Id, clientIndex));
                this.listener.OnClientRegistration(message.Id, clientIndex);
                this.ProcessSender(clientIndex);
            }
        }

        #endregion

        #region IWebSocketParserListener methods

        /// <summary>
        /// The handshake needs no action here, and subclasses may override this method.
        /// </summary>
        public virtual void HandshakeCompleted(uint clientIndex)
        {
            //NOP
        }

        #endregion
    }
}
