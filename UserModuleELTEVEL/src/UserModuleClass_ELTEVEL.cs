/*
 * Passes text both ways between up to 4000 serial signal pairs and a SerialComponent. When any
 * TEXT_OUT input changes, its handler finds which element changed and sends that element's text to
 * the component as feedback. Text the component raises comes back through ONSIGNALCHANGE and is
 * written to the TEXT_IN output at the event's index. LogosSplusInitialize builds the signal
 * arrays and parameters and LogosSimplSharpInitialize creates the component. FunctionMain then
 * waits for initialisation, subscribes the handler and configures the component with PANEL_ID and
 * REMOTE.
 */
using System;
using Amib.Threading.Internal;
using ZENLETIX.WebSocketServerLIB.Components;
using ZENLETIX.WebSocketServerLIB.EventArguments;
using Crestron.Logos.SplusLibrary;
using Crestron.Logos.SplusObjects;
using Crestron.SimplSharp;

namespace UserModule_ELTEVEL
{
    public class UserModuleClass_ELTEVEL : SplusObject
    {
        /// <summary>
        /// Static, so one lock is shared by every instance of this module; here it guards only the
        /// event subscription in FunctionMain.
        /// </summary>
        static CCriticalSection g_criticalSection = new CCriticalSection();

        /// <summary>
        /// Base join numbers for the arrays; the loops add the element offset, so element 1 uses
        /// base+0 and element 4000 uses base+3999.
        /// </summary>
        const uint TEXT_OUT__AnalogSerialInput__ = 0;
        const uint TEXT_IN__AnalogSerialOutput__ = 0;
        const uint PANEL_ID__Parameter__ = 10;
        const uint REMOTE__Parameter__ = 11;

        InOutArray<StringInput> TEXT_OUT;
        InOutArray<StringOutput> TEXT_IN;
        StringParameter PANEL_ID;
        UShortParameter REMOTE;

        SplusNVRAM _SplusNVRAM;


        /// <summary>
        /// Created in LogosSimplSharpInitialize and used by FunctionMain, so that method must have
        /// run before FunctionMain subscribes or configures.
        /// </summary>
        SerialComponent COMPONENT;

        /// <summary>
        /// Forwards received component messages to the TEXT_IN output array when the channel is defined.
        /// </summary>
        public void ONSIGNALCHANGE(object __sender__, StringEventArgs ARGS)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 100;
                // Outputs with no connected signal are skipped, so component messages for unused
                // channels are dropped rather than written.
                if (Functions.TestForTrue(IsSignalDefined(TEXT_IN[ARGS.Index])))
                {
                    __context__.SourceCodeLine = 101;
                    TEXT_IN[ARGS.Index].UpdateValue(ARGS.Payload);
                }
            }
            finally
            {
                ObjectFinallyHandler();
            }
        }

        /// <summary>
        /// Sets component feedback when any TEXT_OUT channel changes.
        /// </summary>
        object TEXT_OUT_OnChange_0(object __EventInfo__)
        {
            var __SignalEventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                try
                {
                    SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArgs__);
                    ushort index = 0;
                    __context__.SourceCodeLine = 112;
                    // Gives the element that fired; for example, a change on the third input
                    // yields 3, and the next step sends index 3 with TEXT_OUT[3]'s text.
                    index = Functions.GetLastModifiedArrayIndex(__SignalEventArgs__);

                    __context__.SourceCodeLine = 114;
                    COMPONENT.SetFeedback(index, TEXT_OUT[index].ToString());
                }
                catch (Exception e) { ObjectCatchHandler(e); }
            }
            finally { ObjectFinallyHandler(__SignalEventArgs__); }
            // The handler returns this instance as its result object.
            return this;
        }

        /// <summary>
        /// Waits for initialisation to complete then registers for component signal changes and configures the component.
        /// </summary>
        public override object FunctionMain(object __obj__)
        {
            try
            {
                try
                {
                    SplusExecutionContext __context__ = SplusFunctionMainStartCode();
                    __context__.SourceCodeLine = 124;
                    // Blocks until the signals and parameters are ready, so the subscription and
                    // configuration below never run against an uninitialised module.
                    WaitForInitializationComplete();

                    __context__.SourceCodeLine = 126;
                    try
                    {
                        // Enter and Leave sit in try and finally, so the shared lock is released
                        // even if the subscription throws.
                        g_criticalSection.Enter();
                        COMPONENT.OnSignalChange += new StringEventHandler(ONSIGNALCHANGE);
                    }
                    finally
                    {
                        g_criticalSection.Leave();
                    }

                    __context__.SourceCodeLine = 128;
                    // Passes the PANEL_ID text, a fixed 0 and the REMOTE number; both parameters
                    // are filled by this point because of the wait above.
                    COMPONENT.Configure(PANEL_ID.ToString(), 0, REMOTE.Value);
                }
                catch (Exception e) { ObjectCatchHandler(e); }
            }
            finally { ObjectFinallyHandler(); }
            return __obj__;
        }


        public override void LogosSplusInitialize()
        {
            _SplusNVRAM = new SplusNVRAM(this);

            // The arrays are used from index 1 to 4000: each loop fills element i+1 and registers
            // it in the module's signal list under join base+i, with 255 as the inputs' length
            // argument.
            TEXT_OUT = new InOutArray<StringInput>(4000, this);
            for (uint i = 0; i < 4000; i++)
            {
                TEXT_OUT[i + 1] = new StringInput(TEXT_OUT__AnalogSerialInput__ + i, TEXT_OUT__AnalogSerialInput__, 255, this);
                m_StringInputList.Add(TEXT_OUT__AnalogSerialInput__ + i, TEXT_OUT[i + 1]);
            }

            TEXT_IN = new InOutArray<StringOutput>(4000, this);
            for (uint i = 0; i < 4000; i++)
            {
                TEXT_IN[i + 1] = new StringOutput(TEXT_IN__AnalogSerialOutput__ + i, this);
                m_StringOutputList.Add(TEXT_IN__AnalogSerialOutput__ + i, TEXT_IN[i + 1]);
            }

            // REMOTE is registered under parameter number 11 and PANEL_ID under 10, the keys the
            // parameter list stores them by.
            REMOTE = new UShortParameter(REMOTE__Parameter__, this);
            m_ParameterList.Add(REMOTE__Parameter__, REMOTE);
            PANEL_ID = new StringParameter(PANEL_ID__Parameter__, this);
            m_ParameterList.Add(PANEL_ID__Parameter__, PANEL_ID);

            // All 4000 inputs share the one handler TEXT_OUT_OnChange_0, which tells them apart by
            // the last modified index.
            for (uint i = 0; i < 4000; i++)
                TEXT_OUT[i + 1].OnSerialChange.Add(new InputChangeHandlerWrapper(new SmartThreadSPLUSGLobalEventHandler(TEXT_OUT_OnChange_0), true));

            _SplusNVRAM.PopulateCustomAttributeList(true);
            // The structure has no fields, so the NVRAM assigned here holds no values specific to
            // this module.
            NVRAM = _SplusNVRAM;
        }


        public override void LogosSimplSharpInitialize()
        {
            // Builds the component that FunctionMain later subscribes to and configures.
            COMPONENT = new SerialComponent();
        }


        public UserModuleClass_ELTEVEL(string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType) : base(InstanceName, ReferenceID, nEncodingType) 
        { }

        /// <summary>
        /// Returns 1 for null and 0 otherwise, giving an integer flag rather than a bool.
        /// </summary>
        public int IsNull(object obj)
        {
            if (obj == null) { return 1; }
            return 0;
        }




        [SplusStructAttribute(-1, true, false)]
        public class SplusNVRAM : SplusStructureBase
        {
            public SplusNVRAM(SplusObject __caller__) : base(__caller__)
            { }

        }

#pragma warning disable CS1591

        public class __CEvent__ : CEvent                                                              // Represents a thread-safe event
        {
            public __CEvent__() : base() {}
            public void Close() { base.Close(); }                                                       // Releases resources used by the event
            /// <summary>
            /// Each wrapper turns the base class's bool result into 1 for true and 0 for false.
            /// </summary>
            public int Reset() { return (base.Reset() == true) ? 1 : 0; }                               // Sets the state of the event to nonsignaled, which causes threads to block
            public int Set() { return (base.Set() == true) ? 1 : 0; }                                   // Sets the state of the event to signaled
            public int Wait(int timeOutInMs) { return (base.Wait(timeOutInMs) == true) ? 1 : 0; }       // Blocks the current thread until the current WaitHandle receives a signal

        }

        public class __CMutex__ : CMutex                                                              // Represents a thread-safe mutex
        {
            public __CMutex__() : base() {}
            public void Close() { base.Close(); }                                                       // Releases resources used by the mutex
            public void ReleaseMutex() { base.ReleaseMutex(); }                                         // Releases the mutex
            public int WaitForMutex() { return (base.WaitForMutex() == true) ? 1 : 0; }                 // Blocks the current thread until the mutex is acquired

        }
#pragma warning restore CS1591

    }
}
