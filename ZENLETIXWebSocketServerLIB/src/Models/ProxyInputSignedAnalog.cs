/*
 * Wraps signed analog input values in fixed nesting: proxy name, then "Input", then
 * "SignedAnalog", then signal number to value. For example, panel "Main" with object 3 gives the
 * outer key "ProxyMain|3". UpdateSignal writes into the innermost map, and GetSignals reads it
 * back from whichever proxy entry comes first.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace ZENLETIX.WebSocketServerLIB.Models
{
    public class ProxyInputSignedAnalog:Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<ushort, short>>>>
    {
        /// <summary>
        /// Stays empty when the parameterless constructor is used. UpdateSignal then finds no
        /// matching key and throws, so writes need the two-argument constructor.
        /// </summary>
        protected string Name = string.Empty;
        public ProxyInputSignedAnalog()
        {
        }
        public ProxyInputSignedAnalog(string Panel, ushort ObjectId)
        {
            Name= string.Format("Proxy{0}|{1}", Panel, ObjectId);
            Add(Name, new Dictionary<string, Dictionary<string, Dictionary<ushort, short>>>());
            this[Name].Add("Input", new Dictionary<string, Dictionary<ushort, short>>());
            this[Name]["Input"].Add("SignedAnalog", new Dictionary<ushort, short>());
        }
        /// <summary>
        /// The innermost map is reached through non-generic IDictionary views. An existing signal
        /// is overwritten and a new one is added, so repeating a number never throws.
        /// </summary>
        public void UpdateSignal(ushort Signal, short Value)
        {
            System.Collections.IDictionary proxy = this[Name];
            System.Collections.IDictionary direction = proxy["Input"] as System.Collections.IDictionary;
            System.Collections.IDictionary signals = direction["SignedAnalog"] as System.Collections.IDictionary;
            if(signals.Contains(Signal))
                signals[Signal] = Value;
            else
                signals.Add(Signal, Value);
        }

        public Dictionary<ushort, short> GetSignals()
        {
            // This reads the first entry rather than looking up Name, so it also works on an
            // instance whose Name was never set. An empty dictionary gives a default pair with a
            // null Value, and null is returned. The map itself is returned, so changes to it show
            // up here.
            var kv = this.FirstOrDefault();
            if (kv.Value != null && kv.Value.ContainsKey("Input"))
            {
                var inputs = kv.Value["Input"];
                if (inputs != null && inputs.ContainsKey("SignedAnalog"))
                {
                    return inputs["SignedAnalog"];
                }
            }
            return null;
        }
    }
}
