/*
 * Message with no value; the constructor presets its Type to Ready so it serializes with that
 * type.
 */
using ZENLETIX.WebSocketServerLIB.JsonConverters;
using Crestron.SimplSharp; // For Basic SIMPL# Classes
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZENLETIX.WebSocketServerLIB.Models
{
    public class ReadyMessage : MessageBase
    {
        public ReadyMessage()
        {
            Type = MessageType.Ready;
        }
    }
}
