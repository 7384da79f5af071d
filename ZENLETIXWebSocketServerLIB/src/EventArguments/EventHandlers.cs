/*
 * Declares the event delegate types that components and smart components raise, one per payload
 * kind plus a generic form.
 */
namespace ZENLETIX.WebSocketServerLIB.EventArguments
{
    /// <summary>
    /// The components in this document subscribe to their base class through this type, then
    /// re-raise through a typed handler.
    /// </summary>
    public delegate void GenericEventHandler<T>(object sender, GenericEventArgs<T> args);
    public delegate void DigitalEventHandler(object sender, DigitalEventArgs args);
    public delegate void AnalogEventHandler(object sender, AnalogEventArgs args);
    public delegate void BooleanEventHandler(object sender, BooleanEventArgs args);
    public delegate void SignedAnalogEventHandler(object sender, SignedAnalogEventArgs args);
    public delegate void StringEventHandler(object sender, StringEventArgs args);
}
