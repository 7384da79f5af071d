/*
 * Keeps analog input values for one proxy in nested maps: proxy key, then "Input", then "Analog",
 * then signal number to value. The two-argument constructor builds the whole path under a key
 * formatted as Proxy{Panel}|{ObjectId}, so panel "P1" and object 5 give "ProxyP1|5". UpdateSignal
 * writes through that key, while GetSignals reads the innermost map of whichever entry comes
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;

namespace ZENLETIX.WebSocketServerLIB.Models
{
	public class ProxyInputAnalog : Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<ushort, ushort>>>>
	{
		protected string Name = string.Empty;

		public ProxyInputAnalog()
		{
		}

		public ProxyInputAnalog(string Panel, ushort ObjectId)
		{
			Name = String.Format("Proxy{0}|{1}", Panel, ObjectId);
			this.Add(Name, new Dictionary<string, Dictionary<string, Dictionary<ushort, ushort>>>());
			this[Name].Add("Input", new Dictionary<string, Dictionary<ushort, ushort>>());
			this[Name]["Input"].Add("Analog", new Dictionary<ushort, ushort>());
		}

		/// <summary>
		/// Requires the two-argument constructor; after the parameterless one Name is empty, no
		/// entry exists and this[Name] throws KeyNotFoundException.
		/// </summary>
		public void UpdateSignal(ushort Signal, ushort Value)
		{
			var proxy = this[Name];
			var direction = proxy["Input"] as System.Collections.IDictionary;
			var signals = direction["Analog"] as System.Collections.IDictionary;

			// A new signal number is added and a repeated one has its value replaced, so each
			// signal holds only its latest value.
			if (signals.Contains(Signal)) signals[Signal] = Value;
			else signals.Add(Signal, Value);
		}

		public Dictionary<ushort, ushort> GetSignals()
		{
			// Takes the first entry only; with no entries there is nothing to return.
			var entry = this.FirstOrDefault();

			if (entry.Value != null && entry.Value.ContainsKey("Input"))
			{
				var direction = entry.Value["Input"];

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
