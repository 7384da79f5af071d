/*
 * Specializes the generic component for signed 16-bit analog values. The constructor tags it
 * SignedAnalog and relays each base signal change as a SignedAnalogEventArgs on its own
 * OnSignalChange event, which hides the base one.
 */
using System;
using Crestron.SimplSharp; // For Basic SIMPL# Classes
using ZENLETIX.WebSocketServerLIB.EventArguments;
using System.Runtime.CompilerServices;

namespace ZENLETIX.WebSocketServerLIB.Components
{
    public class SignedAnalogComponent : Component<short>
    {
        public event SignedAnalogEventHandler OnSignalChange;
        public SignedAnalogComponent()
        {
            Type = ComponentTypes.SignedAnalog;
            base.OnSignalChange += SignedAnalogComponent_OnSignalChange;
        }

        private void SignedAnalogComponent_OnSignalChange(object sender, GenericEventArgs<short> args)
        {
            if (OnSignalChange != null) OnSignalChange(this, new SignedAnalogEventArgs(args.Index, args.Payload));
        }
    }
}
