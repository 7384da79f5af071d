/*
 * Keeps serial (string) input values for one proxy in nested maps: proxy key, then "Input", then
 * "Serial", then signal number to text. The two-argument constructor builds that chain under a key
 * like "ProxyP2|7" for panel "P2" and object 7. UpdateSignal stores through that key, and
 * GetSignals hands back the innermost map of the first entry, or null if the chain is incomplete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;

namespace ZENLETIX.WebSocketServerLIB.Models
{
	public class ProxyInputSerial : Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<ushort, string>>>>
	{
		protected string Name = string.Empty;

		public ProxyInputSerial()
		{
		}

		public ProxyInputSerial(string Panel, ushort ObjectId)
		{
			Name = String.Format("Proxy{0}|{1}", Panel, ObjectId);
			this.Add(Name, new Dictionary<string, Dictionary<string, Dictionary<ushort, string>>>());
			this[Name].Add("Input", new Dictionary<string, Dictionary<ushort, string>>());
			this[Name]["Input"].Add("Serial", new Dictionary<ushort, string>());
		}

		/// <summary>
		/// Precondition: the two-argument constructor must have created the Name entry, otherwise
		/// this[Name] throws KeyNotFoundException.
		/// </summary>
		public void UpdateSignal(ushort Signal, string Value)
		{
			var proxy = this[Name];
			var direction = proxy["Input"] as System.Collections.IDictionary;
			var signals = direction["Serial"] as System.Collections.IDictionary;

			// Overwrites the string for a known signal number and adds one for a new number; a
			// null Value is stored as given.
			if (signals.Contains(Signal)) signals[Signal] = Value;
			else signals.Add(Signal, Value);
		}

		public Dictionary<ushort, string> GetSignals()
		{
			// Takes the first entry only; with no entries there is nothing to return.
			var entry = this.FirstOrDefault();

			if (entry.Value != null && entry.Value.ContainsKey("Input"))
			{
				var direction = entry.Value["Input"];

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
