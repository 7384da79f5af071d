/*
 * Defines the signal kinds a component can carry and the read-only identity every component
 * exposes.
 */
using System;

namespace ZENLETIX.WebSocketServerLIB.Components
{
    public enum ComponentTypes
    {
        Unknown,
        Digital,
        Analog,
        SignedAnalog,
        Serial
    }

    public interface IComponent
    {
        string PanelId { get; }
        UInt16 ObjectId { get; }
        ComponentTypes Type { get; }
        Boolean Remote { get; }
    }
}
