/*
 * Starts the server and three panel modules, then reads commands from standard input and turns
 * each into a push on the server or a change on one input of a panel module. Reading ends on quit
 * or at end of input, and then the server gets a STOP push.
 */
using System;
using Crestron.Logos.SplusObjects;
using UserModule_ELTEVEL;
using UserModule_ZENLETIX_WS_PANEL_ANALOG;
using UserModule_ZENLETIX_WS_PANEL_DIGITAL;

namespace Example
{
    /// <summary>
    /// Starts the server module and a digital, an analog and a serial panel module under one panel
    /// id, then takes typed commands; every output change prints as it happens.
    /// </summary>
    public static class Program
    {
        const string USAGE = "commands: start | stop | digital <i> <0|1> | analog <i> <0-65535> | serial <i> <text> | quit";

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Example <panel id> <port> [USE_SSL 0|1] [CONNECTION_COUNT]");
                return 1;
            }
            string panelId = args[0];
            // ushort.Parse throws on text that is not a number or is above 65535, such as 70000,
            // so a bad port ends the program before any module starts.
            ushort port = ushort.Parse(args[1]);
            ushort useSsl = args.Length > 2 ? ushort.Parse(args[2]) : (ushort)0;
            // Without the optional arguments the server runs without SSL and is given 10 for
            // CONNECTION_COUNT.
            ushort connectionCount = args.Length > 3 ? ushort.Parse(args[3]) : (ushort)10;

            // The server is started before the panels, so its FunctionMain has run before any
            // panel module's FunctionMain.
            SplusObject server = Host.StartServer(useSsl, port, connectionCount);
            SplusObject digital = Host.StartPanel(new UserModuleClass_ZENLETIX_WS_PANEL_DIGITAL("DIGITAL", "2", CrestronStringEncoding.Ascii), panelId);
            SplusObject analog = Host.StartPanel(new UserModuleClass_ZENLETIX_WS_PANEL_ANALOG("ANALOG", "3", CrestronStringEncoding.Ascii), panelId);
            SplusObject serial = Host.StartPanel(new UserModuleClass_ELTEVEL("SERIAL", "4", CrestronStringEncoding.Ascii), panelId);
            Console.WriteLine(USAGE);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // A limit of three words keeps everything after the index as one word, so serial
                // text may hold spaces: "serial 2 hello world" gives serial, 2 and "hello world".
                string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                string command = words.Length > 0 ? words[0] : string.Empty;
                ushort index = 0, value = 0;
                // FEEDBACK[i] and TEXT_OUT[i] are signal i - 1 of their module.
                bool indexed = words.Length == 3 && ushort.TryParse(words[1], out index) && index >= 1 && index <= 4000;

                // Only the first word is checked here, so "quit now" also ends the loop.
                if (command == "quit") break;
                else if (command == "start" && words.Length == 1) Host.Push(server, Host.START);
                else if (command == "stop" && words.Length == 1) Host.Push(server, Host.STOP);
                else if (command == "digital" && indexed && (words[2] == "0" || words[2] == "1")) digital.SetDigitalInput((uint)index - 1, ushort.Parse(words[2]));
                else if (command == "analog" && indexed && ushort.TryParse(words[2], out value)) analog.SetAnalogInput((uint)index - 1, value);
                else if (command == "serial" && indexed) serial.SetStringInput((uint)index - 1, words[2]);
                else Console.WriteLine(USAGE);
            }
            // This runs after quit and at end of input alike. The push raises STOP and lowers it
            // again.
            Host.Push(server, Host.STOP);
            return 0;
        }
    }
}
