/*
 * Event arguments for a signed analog change; the parameterless form means index 0 and value 0.
 */
using System;
using Crestron.SimplSharp; // For Basic SIMPL# Classes

namespace ZENLETIX.WebSocketServerLIB.EventArguments
{
    public class SignedAnalogEventArgs : GenericEventArgs<short>
    {
        public SignedAnalogEventArgs() : base(0, 0) { }
        public SignedAnalogEventArgs(ushort Index, short Payload) : base(Index, Payload) { }
    }
}
