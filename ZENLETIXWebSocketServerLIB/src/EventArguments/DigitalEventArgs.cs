/*
 * Carries a digital change as an index and a ushort state; the parameterless form sets both to
 * zero.
 */
using System;

namespace ZENLETIX.WebSocketServerLIB.EventArguments
{
    public class DigitalEventArgs : GenericEventArgs<ushort>
    {
        public DigitalEventArgs() : base(0, 0)
        {
        }

        public DigitalEventArgs(ushort Index, ushort Payload)
            : base(Index, Payload)
        {
        }
    }
}
