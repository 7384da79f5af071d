/*
 * A single callback taking a client index, a byte buffer and a length.
 */
namespace ZENLETIX.WebSocketServerLIB.Senders
{
    public interface IWebSocketSenderListener
    {
        void SendMessage(uint clientIndex, byte[] data, int length);
    }
}
