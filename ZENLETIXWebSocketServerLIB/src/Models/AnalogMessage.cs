/*
 * Message carrying an unsigned 16-bit value, with its Type preset to Analog by the constructor.
 */
using ZENLETIX.WebSocketServerLIB.JsonConverters;
using Crestron.SimplSharp; // For Basic SIMPL# Classes
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace ZENLETIX.WebSocketServerLIB.Models
{
    public class AnalogMessage : Message<ushort>
    {
        public AnalogMessage()
        {
            Type = MessageType.Analog;
        }
    }
}
