/*
 * Adapts a bool-valued component to ushort-based digital signals. The constructor hooks the base
 * class's generic change event. Each base change is re-raised here as DigitalEventArgs, and
 * SetFeedback turns a ushort state into a bool before passing it down.
 */
using System;
using ZENLETIX.WebSocketServerLIB.EventArguments;
using ZENLETIX.SimplSharp.Library.IO.Utilities;

namespace ZENLETIX.WebSocketServerLIB.Components
{
    public class DigitalComponent : Component<bool>
    {
        public event DigitalEventHandler OnSignalChange;
		
		public DigitalComponent():base()
		{
			Type = ComponentTypes.Digital;
			base.OnSignalChange += new GenericEventHandler<bool>(DigitalComponent_OnSignalChange);
		}

		public void SetFeedback(ushort Index, ushort State)
		{
			base.SetFeedback(Index, CrestronSimplPlusHelper.FromCrestronBool(State));
		}
		
		/// <summary>
		/// This event hides the base one of the same name, so a subscriber holding a
		/// DigitalComponent gets the ushort form. A subscriber going through Component&lt;bool&gt;
		/// gets the raw bool event.
		/// </summary>
		private void DigitalComponent_OnSignalChange (object sender, GenericEventArgs<bool> args)

		{
			if(OnSignalChange !=null)
				OnSignalChange(this, new DigitalEventArgs(args.Index, CrestronSimplPlusHelper.ToCrestronBool(args.Payload)));
		}
	}
}
