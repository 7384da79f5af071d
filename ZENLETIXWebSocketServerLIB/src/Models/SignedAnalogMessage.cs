/*
 * Message carrying a signed 16-bit value, with its Type preset to SignedAnalog by the constructor.
 */
using ZENLETIX.WebSocketServerLIB.JsonConverters;
using Crestron.SimplSharp; // For Basic SIMPL# Classes
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace ZENLETIX.WebSocketServerLIB.Models
{
    public class SignedAnalogMessage : Message<short>
    {
        public SignedAnalogMessage()
        {
            Type = MessageType.SignedAnalog;
        }
    }
}
