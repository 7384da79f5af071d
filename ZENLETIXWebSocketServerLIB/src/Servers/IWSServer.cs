/*
 * Splits the server into two roles. IWSServerListener receives per-panel signal changes, client
 * registration and state notices, and also offers feedback setters for all four value types.
 * IWebSocketServer runs the server, pushes typed updates to panels and reports state. Because
 * IWebSocketServer extends the parser listener, the server itself takes the handshake, message,
 * drop and send callbacks.
 */
using System.Collections.Generic;
using ZENLETIX.WebSocketServerLIB.Models;
using ZENLETIX.WebSocketServerLIB.Parsers;



namespace ZENLETIX.WebSocketServerLIB.Servers
{
    public interface IWSServerListener 
    {
        /// <summary>
        /// Panels and indexes are uint here, while the component layer in this document uses ushort
        /// indexes.
        /// </summary>
        void OnDigitalSignalChange(string PanelId, uint Index, bool State);
        void OnAnalogSignalChange(string PanelId, uint Index, ushort State);
        void OnSignedAnalogSignalChange(string PanelId, uint Index, short State);
        void OnSerialSignalChange(string PanelId, uint Index, string State);
        
        void OnClientRegistration(string PanelId, uint clientIndex);
        void OnServerRunningStateChange();
        void OnClientConnectionChange();

        /// <summary>
        /// These overloads are chosen by the C# type of State: bool, ushort, short or string,
        /// matching the four change callbacks above.
        /// </summary>
        void SetFeedback(string PanelId, uint Index, bool State);
        void SetFeedback(string PanelId, uint Index, ushort State);
        void SetFeedback(string PanelId, uint Index, short State);
        void SetFeedback(string PanelId, uint Index, string State);
    }

    public interface IWebSocketServer : IWebSocketParserListener
    {
        void Start();
        void Stop();

        bool ServerRunningState { get; }
        ushort ClientConnectionCount { get; }
        void UpdateDigital(string PanelId, uint Index, bool Value);
        void UpdateAnalog(string PanelId, uint Index, ushort Value);
        void UpdateSignedAnalog(string PanelId, uint Index, short Value);
        void UpdateSerial(string PanelId, uint Index, string Value);
        /// <summary>
        /// This takes a client index and a list of messages, unlike the per-panel Update methods
        /// above.
        /// </summary>
        void UpdateAll(uint clientIndex, List<MessageBase> msgs);
        
    }
}
