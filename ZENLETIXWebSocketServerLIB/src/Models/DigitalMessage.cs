/*
 * Message carrying a boolean value, with its Type preset to Digital by the constructor.
 */
using ZENLETIX.WebSocketServerLIB.JsonConverters;
using Crestron.SimplSharp; // For Basic SIMPL# Classes
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZENLETIX.WebSocketServerLIB.Models
{
    public class DigitalMessage : Message<bool>
    {
        public DigitalMessage()
        {
            Type = MessageType.Digital;
        }
    }
}
