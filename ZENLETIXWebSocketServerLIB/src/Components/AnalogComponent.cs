/*
 * Specializes the generic component for unsigned 16-bit analog values. The constructor tags it
 * Analog and relays each base signal change as an AnalogEventArgs on its own OnSignalChange event,
 * which hides the base event.
 */
using System;
using Crestron.SimplSharp; // For Basic SIMPL# Classes
using ZENLETIX.WebSocketServerLIB.EventArguments;
using System.Runtime.CompilerServices;

namespace ZENLETIX.WebSocketServerLIB.Components
{
    public class AnalogComponent : Component<ushort>
    {
        public event AnalogEventHandler OnSignalChange;
        public AnalogComponent()
        {
            Type = ComponentTypes.Analog;
            base.OnSignalChange += AnalogComponent_OnSignalChange;
        }

        private void AnalogComponent_OnSignalChange(object sender, GenericEventArgs<ushort> args)
        {
            if (OnSignalChange != null) OnSignalChange(sender, new AnalogEventArgs(args.Index, args.Payload));
        }
    }
}
