/*
 * Builds the proxy input and output key strings for a smart component from its PanelId and
 * ObjectId, for example "ProxyOutputPanel1|3", with no separator after the prefix.
 */
using Crestron.SimplSharp; // For Basic SIMPL# Classes
using ZENLETIX.WebSocketServerLIB.SmartComponents;

namespace ZENLETIX.WebSocketServerLIB.Utlities
{
    public class ProxyUtil
    {
        public static string GetOutKey(ISmartComponent component)
        {
            return string.Format("ProxyOutput{0}|{1}", component.PanelId, component.ObjectId);
        }

        public static string GetInKey(ISmartComponent component)
        {
            return string.Format("ProxyInput{0}|{1}", component.PanelId, component.ObjectId);
        }
    }
}
