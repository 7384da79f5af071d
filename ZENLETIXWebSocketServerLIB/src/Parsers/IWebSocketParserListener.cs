/*
 * Callbacks keyed by client index for a finished handshake, a decoded message or a dropped
 * connection, plus the inherited raw send.
 */
using ZENLETIX.WebSocketServerLIB.Senders;



namespace ZENLETIX.WebSocketServerLIB.Parsers
{
    public interface IWebSocketParserListener : IWebSocketSenderListener
    {

        void DropConnection(uint clientIndex);
        void ParsedMessage(uint clientIndex, string msg);
        void HandshakeCompleted(uint clientIndex);
    }
}
