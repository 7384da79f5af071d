/*
 * Keeps serial output strings for one proxy in nested maps: proxy key, then "Output", then
 * "Serial", then signal number to text. The two-argument constructor creates that chain under a
 * key formatted as Proxy{Panel}|{ObjectId}, for example "ProxyB|2" for panel "B" and object 2.
 * UpdateSignal writes through that key, and GetSignals reads the innermost map of the first entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;

namespace ZENLETIX.WebSocketServerLIB.Models
{
	public class ProxyOutputSerial : Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<ushort, string>>>>
	{
		protected string Name = string.Empty;

		public ProxyOutputSerial()
		{
		}

		public ProxyOutputSerial(string Panel, ushort ObjectId)
		{
			Name = String.Format("Proxy{0}|{1}", Panel, ObjectId);
			this.Add(Name, new Dictionary<string, Dictionary<string, Dictionary<ushort, string>>>());
			this[Name].Add("Output", new Dictionary<string, Dictionary<ushort, string>>());
			this[Name]["Output"].Add("Serial", new Dictionary<ushort, string>());
		}

		/// <summary>
		/// Needs the two-argument constructor to have added the Name entry; otherwise this[Name]
		/// throws KeyNotFoundException.
		/// </summary>
		public void UpdateSignal(ushort Signal, string Value)
		{
			var proxy = this[Name];
			var direction = proxy["Output"] as System.Collections.IDictionary;
			var signals = direction["Serial"] as System.Collections.IDictionary;

			// A known signal number gets its string replaced and a new one is added, so each
			// signal keeps only its latest text.
			if (signals.Contains(Signal)) signals[Signal] = Value;
			else signals.Add(Signal, Value);
		}

		public Dictionary<ushort, string> GetSignals()
		{
			// Reads the first entry instead of Name, so an instance built with the parameterless
			// constructor has no entry and returns null.
			var entry = this.FirstOrDefault();

			if (entry.Value != null && entry.Value.ContainsKey("Output"))
			{
				var direction = entry.Value["Output"];

				if (direction != null)
				{
					if (direction.ContainsKey("Serial"))
					{
						return direction["Serial"];
					}
				}
			}

			return null;
		}
	}
}
