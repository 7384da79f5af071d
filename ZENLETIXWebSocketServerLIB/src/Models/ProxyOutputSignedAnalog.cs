using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZENLETIX.WebSocketServerLIB.Models
{

    ///<summary>
    ///ProxyOutputSignedAnalog - Encapsulates a dictionary storing all proxy SignedAnalog outputs.
    ///</summary>
    /// <example>
    ///      { <para/>
    ///          "ProxyId_1": {<para/>
    ///              "Output": { <para/>
    ///                   "SignedAnalog": { <para/>
    ///                       "1": 999,<para/>
    ///                       "2": -999 <para/>
    ///                   }<para/>
    ///               }<para/>
    ///          }<para/>
    ///      } <para/>
    /// </example>
    public class ProxyOutputSignedAnalog : Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<ushort, short>>>>
    {
        /// <summary>
        /// Name of Proxy device
        /// </summary>
        protected string Name = string.Empty;
        /// <summary>
        /// ProxyOutputSignedAnalog Constructor
        /// </summary>
        public ProxyOutputSignedAnalog() { }

        /// <summary>
        /// ProxyOutputSignedAnalog Constructor
        /// </summary>
        /// <param name="Panel"></param>
        /// <param name="ObjectId"></param>
        public ProxyOutputSignedAnalog(string Panel, ushort ObjectId)
        {
            // The single top-level key is "Proxy" followed by the panel, a bar and the object id.
            // For example, panel "A1" with object 5 gives "ProxyA1|5".
            Name = string.Format("Proxy{0}|{1}", Panel, ObjectId);

            Add(Name, new Dictionary<string, Dictionary<string, Dictionary<ushort, short>>>());
            this[Name].Add("Output", new Dictionary<string, Dictionary<ushort, short>>());

            this[Name]["Output"].Add("SignedAnalog", new Dictionary<ushort, short>());
        }

        /// <summary>
        /// Update Signal level
        /// </summary>
        /// <param name="Signal"></param>
        /// <param name="Value"></param>
        public void UpdateSignal(ushort Signal, short Value)
        {
            // This path assumes the parameterised constructor built the tree. With the
            // parameterless constructor Name is empty and the lookup throws.
            IDictionary proxy = this[Name];
            IDictionary direction = proxy["Output"] as IDictionary;
            IDictionary signals = direction["SignedAnalog"] as IDictionary;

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
        public Dictionary<ushort, short> GetSignals()
        {
            // This reads the first top-level entry rather than Name, so it also works on an
            // instance filled by deserialization, where Name was never set.
            var pair = this.FirstOrDefault();

            if (pair.Value != null && pair.Value.ContainsKey("Output"))
            {
                var outputs = pair.Value["Output"];
                if (outputs != null && outputs.ContainsKey("SignedAnalog"))
                {
                    return outputs["SignedAnalog"];
                }
            }
            // Returns null when the dictionary is empty or lacks the Output/SignedAnalog branch.
            // Callers have to check for it.
            return null;
        }
    }
}
