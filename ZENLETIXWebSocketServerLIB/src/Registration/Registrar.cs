/*
 * Keeps a process-wide registry of components keyed by panel, object id and type. It also holds
 * the single processor that components forward feedback to. Component registration and lookups
 * share one lock, while the processor slot is a plain static that the last Register call
 * overwrites.
 */
using ZENLETIX.WebSocketServerLIB.Components;
using ZENLETIX.WebSocketServerLIB.Servers;
using Crestron.SimplSharp; // For Basic SIMPL# Classes
using System.Collections.Generic;
using System.Linq;

namespace ZENLETIX.WebSocketServerLIB.Registration
{
    public class Registrar
    {
        static CCriticalSection theLock = null;
        static Dictionary<string, IComponent> components = null;
        static IWSServerListener server = null;
        static Registrar()
        {
            theLock = new CCriticalSection();
            components = new Dictionary<string, IComponent>();
        }

        private static string GetKey(IComponent component)
        {
            // Keys look like "Panel1|3|Analog", so components of different types can share an
            // object id on one panel.
            return string.Format("{0}|{1}|{2}", component.PanelId, component.ObjectId, component.Type);
        }

        private static string GetKey(string PanelId, ushort ObjectId, ComponentTypes Type)
        {
            return string.Format("{0}|{1}|{2}", PanelId, ObjectId, Type);
        }

        public static void Register(IComponent component)
        {
            try
            {
                theLock.Enter();
                if (component != null)
                {
                    string key = GetKey(component);
                    // The first registration wins; a later component with the same key is ignored,
                    // and so is null.
                    if (!components.ContainsKey(key)) components.Add(key, component);
                }
            }
            catch {; }
            finally
            {
                theLock.Leave();
            }
        }

        public static void Register(IWSServerListener processor)
        {
            server = processor;
        }

        public static IWSServerListener GetProcessor()
        {
            return server;
        }

        public static IComponent GetComponent(string PanelId, ushort ObjectId, ComponentTypes Type)
        {
            try
            {
                theLock.Enter();
                string key = GetKey(PanelId, ObjectId, Type);
                // Returns null both for an unknown key and on any exception.
                if (components.ContainsKey(key)) return components[key];
                return null;
            }
            catch
            {
                return null;
            }
            finally
            {
                theLock.Leave();
            }
        }

        public static List<IComponent> GetComponents(string PanelId)
        {
            try
            {
                theLock.Enter();
                // If any registered component has a null PanelId, this throws inside and null is
                // returned instead of a list. Callers must therefore handle null as well as an
                // empty list.
                return components.Values.Where(x => x.PanelId.Equals(PanelId)).ToList();
            }
            catch
            {
                return null;
            }
            finally
            {
                theLock.Leave();
            }
        }
    }
}
