/*
 * Event arguments for a digital signal change; the parameterless form means index 0 and value
 * false.
 */
using System;
using Crestron.SimplSharp; // For Basic SIMPL# Classes

namespace ZENLETIX.WebSocketServerLIB.EventArguments
{
    public class BooleanEventArgs : GenericEventArgs<bool>
    {
        public BooleanEventArgs() : base(0, false) { }
        public BooleanEventArgs(ushort Index, bool Payload) : base(Index, Payload) { }
    }
}
