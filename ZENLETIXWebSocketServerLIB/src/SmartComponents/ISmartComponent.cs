/*
 * Exposes a component's panel and object identity, four typed change events, and feedback setters
 * whose parameters are all ushort or short. An instance is set up through Configure.
 */
using System;
using ZENLETIX.WebSocketServerLIB.EventArguments;

namespace ZENLETIX.WebSocketServerLIB.SmartComponents
{
    public interface ISmartComponent
    {
        string PanelId { get; }
        ushort ObjectId { get; }
        event DigitalEventHandler OnDigitalSignalChange;
        event AnalogEventHandler OnAnalogSignalChange;
        event SignedAnalogEventHandler OnSignedAnalogSignalChange;
        event StringEventHandler OnSerialSignalChange;
    
        /// <summary>
        /// Remote arrives as a UInt16 here, while IComponent exposes it as Boolean; converting it
        /// falls to the implementation.
        /// </summary>
        void Configure(String PanelId, UInt16 ObjectId, UInt16 Remote);
        void SetDigitalFeedback(UInt16 Index, UInt16 State);
        void SetAnalogFeedback(UInt16 Index, UInt16 Value);
        void SetSignedAnalogFeedback(UInt16 Index, Int16 Value);
        void SetSerialFeedback(UInt16 Index, string Value);
    }
}
