/*
 * Event arguments pairing a ushort index with a string payload; the parameterless form passes
 * index 0 and a null payload to the base.
 */
using System;
using Crestron.SimplSharp;

namespace ZENLETIX.WebSocketServerLIB.EventArguments
{
	public class StringEventArgs : GenericEventArgs<string>
	{
		public StringEventArgs() : base(0, null) {}
		public StringEventArgs(ushort Index, string Payload) : base(Index, Payload) {}
	}
}
