/*
 * Names the message kinds a JSON Type field can select; Unknown has no subclass of its own.
 */
using System;

namespace ZENLETIX.WebSocketServerLIB.Models
{
    public enum MessageType
    {
        Unknown,
        Analog,
        SignedAnalog,
        Serial,
        Digital,
        Object,
        Registration,
        Ready
    }
}
