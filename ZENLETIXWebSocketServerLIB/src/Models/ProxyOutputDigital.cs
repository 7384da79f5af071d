using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZENLETIX.WebSocketServerLIB.Models
{

    ///<summary>
    ///ProxyOutputDigital - Encapsulates a dictionary storing all proxy digital outputs.
    ///</summary>
    /// <example>
    ///      { <para/>
    ///          "ProxyId_1": {<para/>
    ///              "Output": { <para/>
    ///                   "Digital": { <para/>
    ///                       "1": 1,<para/>
    ///                       "2": 0 <para/>
    ///                   }<para/>
    ///               }<para/>
    ///          }<para/>
    ///      } <para/>
    /// </example>
    public class ProxyOutputDigital : Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<ushort, ushort>>>>
    {
        /// <summary>
        /// Name of Proxy device
        /// </summary>
        protected string Name = string.Empty;
        /// <summary>
        /// ProxyOutputDigital Constructor
        /// </summary>
        public ProxyOutputDigital() { }

        /// <summary>
        /// ProxyOutputDigital Constructor
        /// </summary>
        /// <param name="Panel"></param>
        /// <param name="ObjectId"></param>
        public ProxyOutputDigital(string Panel, ushort ObjectId)
        {
            // The single top-level key is "Proxy" followed by the panel, a bar and the object id.
            // For example, panel "A1" with object 5 gives "ProxyA1|5".
            Name = string.Format("Proxy{0}|{1}", Panel, ObjectId);

            Add(Name, new Dictionary<string, Dictionary<string, Dictionary<ushort, ushort>>>());
            this[Name].Add("Output", new Dictionary<string, Dictionary<ushort, ushort>>());

            this[Name]["Output"].Add("Digital", new Dictionary<ushort, ushort>());
        }

        /// <summary>
        /// Update Signal level
        /// </summary>
        /// <param name="Signal"></param>
        /// <param name="Value"></param>
        public void UpdateSignal(ushort Signal, ushort Value)
        {
            // This path assumes the parameterised constructor built the tree. With the
            // parameterless constructor Name is empty and the lookup throws.
            IDictionary proxy = this[Name];
            IDictionary direction = proxy["Output"] as IDictionary;
            IDictionary signals = direction["Digital"] as IDictionary;

            // The value is updated in place or inserted, so writing the same signal again never
            // throws a duplicate-key error.
            if (signals.Contains(Signal))
                signals[Signal] = Value;
            else
                signals.Add(Signal, Value);
        }

        /// <summary>
        /// GetSignals
        /// </summary>
        /// <returns></returns>
        public Dictionary<ushort, ushort> GetSignals()
        {
            // This reads the first top-level entry rather than Name, so it also works on an
            // instance filled by deserialization, where Name was never set.
            var pair = this.FirstOrDefault();
                
            if (pair.Value != null && pair.Value.ContainsKey("Output"))
            {
                var outputs = pair.Value["Output"];
                if (outputs != null && outputs.ContainsKey("Digital"))
                {
                    return outputs["Digital"];
                }
            }
            // Returns null when the dictionary is empty or lacks the Output/Digital branch.
            // Callers have to check for it.
            return null;
        }
    }
}
