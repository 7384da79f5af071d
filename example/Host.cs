using System;
using Crestron.Logos.SplusObjects;
using UserModule_JALDAZA;

namespace Example
{
    /// <summary>
    /// What the control-system program does with a module: create it, run its start, set its
    /// parameters and drive its inputs. Signal numbers are the modules' own.
    /// </summary>
    public static class Host
    {
        public const uint START = 0;
        public const uint STOP = 1;
        public const uint USE_SSL = 10;
        public const uint IP_PORT = 11;
        public const uint CONNECTION_COUNT = 12;
        public const uint PANEL_ID = 10;
        public const uint REMOTE = 11;

        /// <summary>
        /// Runs the start as the control system does: signals, parameters, SIMPL# objects, then
        /// FunctionMain.
        /// </summary>
        public static T Start<T>(T module, Action<T> setParameters) where T : SplusObject
        {
            module.LogosSplusInitialize();
            setParameters(module);
            module.LogosSimplSharpInitialize();
            module.FunctionMain(null);
            return module;
        }

        public static UserModuleClass_JALDAZA StartServer(ushort useSsl, ushort port, ushort connectionCount)
        {
            return Start(new UserModuleClass_JALDAZA("SERVER", "1", CrestronStringEncoding.Ascii), m =>
            {
                m.SetParameter(USE_SSL, useSsl);
                m.SetParameter(IP_PORT, port);
                m.SetParameter(CONNECTION_COUNT, connectionCount);
            });
        }

        /// <summary>
        /// A panel module under the given panel id, with REMOTE 0.
        /// </summary>
        public static T StartPanel<T>(T module, string panelId) where T : SplusObject
        {
            return Start(module, m =>
            {
                m.SetParameter(PANEL_ID, panelId);
                m.SetParameter(REMOTE, (ushort)0);
            });
        }

        /// <summary>
        /// A push: the input goes high, then low again.
        /// </summary>
        public static void Push(SplusObject module, uint input)
        {
            module.SetDigitalInput(input, 1);
            module.SetDigitalInput(input, 0);
        }
    }
}
