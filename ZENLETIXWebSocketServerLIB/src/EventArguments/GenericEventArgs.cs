/*
 * Immutable event arguments that pair a signal index with a typed value. AnalogEventArgs fixes the
 * value to ushort, and its parameterless form means index 0 and value 0.
 */
using System;
using Crestron.SimplSharp; // For Basic SIMPL# Classes

namespace ZENLETIX.WebSocketServerLIB.EventArguments
{
    public class GenericEventArgs<T> : EventArgs
    {
        public ushort Index { get; private set; }
        public T Payload { get; private set; }

        public GenericEventArgs(ushort Index, T Payload)
        {
            this.Index = Index;
            this.Payload = Payload;
        }
    }

    public class AnalogEventArgs : GenericEventArgs<ushort>
    {
        public AnalogEventArgs() : base(0, 0) { }
        public AnalogEventArgs(ushort Index, ushort Payload) : base(Index, Payload) { }
    }
}
