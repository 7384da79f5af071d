/*
 * Keeps analog output values for one proxy in nested maps: proxy key, then "Output", then
 * "Analog", then signal number to ushort value. The two-argument constructor builds the path under
 * a key like "ProxyP1|5" for panel "P1" and object 5. UpdateSignal stores values through that key,
 * and GetSignals returns the innermost map of the first entry, or null when any level is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;

namespace ZENLETIX.WebSocketServerLIB.Models
{
	public class ProxyOutputAnalog : Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<ushort, ushort>>>>
	{
		protected string Name = string.Empty;

		public ProxyOutputAnalog()
		{
		}

		public ProxyOutputAnalog(string Panel, ushort ObjectId)
		{
			Name = String.Format("Proxy{0}|{1}", Panel, ObjectId);
			this.Add(Name, new Dictionary<string, Dictionary<string, Dictionary<ushort, ushort>>>());
			this[Name].Add("Output", new Dictionary<string, Dictionary<ushort, ushort>>());
			this[Name]["Output"].Add("Analog", new Dictionary<ushort, ushort>());
		}

		/// <summary>
		/// Depends on the Name entry from the two-argument constructor; with the parameterless one
		/// this[Name] throws KeyNotFoundException.
		/// </summary>
		public void UpdateSignal(ushort Signal, ushort Value)
		{
			var proxy = this[Name];
			var direction = proxy["Output"] as System.Collections.IDictionary;
			var signals = direction["Analog"] as System.Collections.IDictionary;

			// Replaces the value of a known signal number and adds an unseen one, keeping one
			// value per signal.
			if (signals.Contains(Signal)) signals[Signal] = Value;
			else signals.Add(Signal, Value);
		}

		public Dictionary<ushort, ushort> GetSignals()
		{
			// Takes the first entry rather than Name; with no entries there is nothing to return.
			var entry = this.FirstOrDefault();

			if (entry.Value != null && entry.Value.ContainsKey("Output"))
			{
				var direction = entry.Value["Output"];

				if (direction != null)
				{
					if (direction.ContainsKey("Analog"))
					{
						return direction["Analog"];
					}
				}
			}

			return null;
		}
	}
}
