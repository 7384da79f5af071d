/*
 * Adapts a string-valued component to StringEventArgs. The constructor subscribes to the base
 * generic change event, and each change is re-raised through this class's own event.
 */
using System;
using ZENLETIX.WebSocketServerLIB.EventArguments;

namespace ZENLETIX.WebSocketServerLIB.Components
{
    public class SerialComponent : Component<string>
    {
        public event StringEventHandler OnSignalChange;
		
		public SerialComponent():base()
		{
			Type = ComponentTypes.Serial;
			base.OnSignalChange += new GenericEventHandler<string>(SerialComponent_OnSignalChange);
		}


		/// <summary>
		/// Index and text pass through unchanged, because strings need no conversion, unlike the
		/// digital form.
		/// </summary>
		private void SerialComponent_OnSignalChange (object sender, GenericEventArgs<string> args)

		{
			if(OnSignalChange !=null)
				OnSignalChange(this, new StringEventArgs(args.Index, args.Payload));
		}
	}
}
