/*
 * Specialises Message to a string-keyed dictionary of arbitrary values, tagging itself as the
 * Object kind.
 */
using System;
using System.Collections.Generic;

namespace ZENLETIX.WebSocketServerLIB.Models
{
    public class ObjectMessage : Message<Dictionary<string, object>>
    {
        public ObjectMessage()
            : base()
        {
            Type = MessageType.Object;
        }
    }
}
