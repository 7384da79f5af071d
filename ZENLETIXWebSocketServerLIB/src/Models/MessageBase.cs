/*
 * Defines the JSON message shapes. MessageBase holds the type, id and index, Message<T> adds a
 * typed Value that starts at its default, and SerialMessage carries a string.
 */
using ZENLETIX.WebSocketServerLIB.JsonConverters;
using Crestron.SimplSharp; // For Basic SIMPL# Classes
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZENLETIX.WebSocketServerLIB.Models
{
    [JsonConverter(typeof(WebSocketResponseConverter))]
    public class MessageBase
    {
        /// <summary>
        /// Serialized as the enum member's name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public MessageType Type { get; set; }
        public string Id { get; set; }
        public uint Index { get; set; }
        public MessageBase()
        {
            Type = MessageType.Unknown;
        }
    }
    public class Message<T> : MessageBase
    {
        public T Value { get; set; }
        public Message()
        {
            Value = default(T);
        }
    }

    public class SerialMessage : Message<string>
    {
        public SerialMessage()
        {
            Type = MessageType.Serial;
        }
    }
}
