// Stand-in for the control system's SDK (Crestron.SimplSharp): a plain replacement that lets the
// project's code run off the processor. Only the members the project calls are here.
using System;
using System.Threading;

namespace Crestron.SimplSharp
{
    /// <summary>
    /// Re-entrant lock.
    /// </summary>
    public class CCriticalSection
    {
        private readonly object sync = new object();

        public void Enter() { Monitor.Enter(sync); }
        public void Leave() { Monitor.Exit(sync); }
    }

    public class CEvent
    {
        private readonly AutoResetEvent handle = new AutoResetEvent(false);

        public void Close() { handle.Dispose(); }
        public bool Reset() { return handle.Reset(); }
        public bool Set() { return handle.Set(); }
        public bool Wait(int timeOutInMs) { return handle.WaitOne(timeOutInMs); }
    }

    public class CMutex
    {
        private readonly Mutex handle = new Mutex();

        public void Close() { handle.Dispose(); }
        public void ReleaseMutex() { handle.ReleaseMutex(); }
        public bool WaitForMutex() { return handle.WaitOne(); }
    }

    public static class CrestronConsole
    {
        public static void PrintLine(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }
    }

    public enum EthernetAdapterType
    {
        EthernetUnknownAdapter
    }
}

// Namespaces that callers name only in a using line; a type keeps each in the assembly.
namespace Crestron.SimplSharp.CrestronIO
{
    internal static class NamespaceMarker { }
}

namespace Crestron.SimplSharpPro
{
    internal static class NamespaceMarker { }
}
