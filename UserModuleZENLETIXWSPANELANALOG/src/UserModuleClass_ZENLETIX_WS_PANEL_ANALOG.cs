/*
 * Connects 4000 analog inputs and 4000 analog outputs of a SIMPL+ module to an analog component
 * from a WebSocket server library. LogosSimplSharpInitialize creates the component, and
 * LogosSplusInitialize builds both signal arrays and a change handler on every input. FunctionMain
 * waits for initialization, subscribes ONSIGNALCHANGE under a static lock, and then calls
 * Configure with the panel ID and the REMOTE value. From then on, component values are written to
 * ACTUATE at the reported index. Changes on FEEDBACK are sent back to the component through
 * SetFeedback.
 */
using System;
using Crestron.SimplSharp;
using Crestron.SimplSharpPro;
using Crestron.Logos.SplusLibrary;
using Crestron.Logos.SplusObjects;
using ZENLETIX.WebSocketServerLIB.EventArguments;


namespace UserModule_ZENLETIX_WS_PANEL_ANALOG
{
    public class UserModuleClass_ZENLETIX_WS_PANEL_ANALOG : SplusObject
    {
        /// <summary>
        /// The field is static, so one lock is shared by every instance of this module class, and
        /// their event subscriptions never run at the same time.
        /// </summary>
        static CCriticalSection g_criticalSection = new CCriticalSection();
        
        
        
        /// <summary>
        /// Called from the component's event, not from a signal change. ARGS.Index selects the
        /// output directly, so index 5 drives ACTUATE[5]. The IsSignalDefined check skips outputs
        /// that are not wired in the program, so a value for an unconnected slot is dropped.
        /// </summary>
        public void ONSIGNALCHANGE (object __sender__, ZENLETIX.WebSocketServerLIB.EventArguments.AnalogEventArgs ARGS) 
            { 
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 99;
                if ( Functions.TestForTrue  ( ( IsSignalDefined( ACTUATE[ ARGS.Index ] ))  ) ) 
                    { 
                    __context__.SourceCodeLine = 100;
                    ACTUATE [ ARGS.Index ]  .Value = ARGS.Payload ; 
                    } 
                
                
            }
            finally { ObjectFinallyHandler(); }
            
            }
            
        object FEEDBACK_OnChange_0 ( Object __EventInfo__ )
        
            { 
            Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
            try
            {
                
                SplusExecutionContext __context__ = SplusThreadStartCode( __SignalEventArg__ ) ;
                ushort Index = 0;
                __context__.SourceCodeLine = 111;
                // Every FEEDBACK element shares this one handler, so the index of the element that
                // changed is what tells them apart. For example, a change on FEEDBACK[7] results
                // in SetFeedback(7, that input's current ushort value).
                Index = Functions.GetLastModifiedArrayIndex( __SignalEventArg__ ) ; 
                __context__.SourceCodeLine = 113;
                COMPONENT . SetFeedback ( Index , FEEDBACK[ Index ] .UshortValue ) ; 
                
                
            }
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __SignalEventArg__ ); }
            return this;
            }
            
        public override object FunctionMain (  object __obj__ ) 
            { 
            try
            {
                SplusExecutionContext __context__ = SplusFunctionMainStartCode();
                __context__.SourceCodeLine = 123;
                // Blocks until the module's signals and parameters are ready, so the reads of
                // PANEL_ID and REMOTE below see their set values.
                WaitForInitializationComplete ( ) ; 
                __context__.SourceCodeLine = 125;
                // The handler is attached before Configure is called, so it is in place from the
                // first call into the component.
                try { g_criticalSection.Enter();   {COMPONENT . OnSignalChange += new ZENLETIX.WebSocketServerLIB.EventArguments.AnalogEventHandler ( ONSIGNALCHANGE )  ;} }
                finally { g_criticalSection.Leave(); } 
                
                __context__.SourceCodeLine = 127;
                // The string parameter is converted to a plain string, and REMOTE is passed as its
                // raw ushort value.
                COMPONENT . Configure ( PANEL_ID .ToString() , 0 , REMOTE  .Value ) ; 
                
                
            }
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler(); }
            return __obj__;
            }
            
        public override void LogosSplusInitialize()
        {
            _SplusNVRAM = new SplusNVRAM( this );
            
            // Elements are stored at i+1, so the array is addressed 1 to 4000, matching the
            // indices used by both change handlers.
            FEEDBACK = new InOutArray<AnalogInput>( 4000, this );
            for( uint i = 0; i < 4000; i++ )
            {
                FEEDBACK[i+1] = new Crestron.Logos.SplusObjects.AnalogInput( FEEDBACK__AnalogSerialInput__ + i, FEEDBACK__AnalogSerialInput__, this );
                m_AnalogInputList.Add( FEEDBACK__AnalogSerialInput__ + i, FEEDBACK[i+1] );
            }
            
            // Inputs and outputs are numbered separately, which is why both arrays start from
            // offset 0.
            ACTUATE = new InOutArray<AnalogOutput>( 4000, this );
            for( uint i = 0; i < 4000; i++ )
            {
                ACTUATE[i+1] = new Crestron.Logos.SplusObjects.AnalogOutput( ACTUATE__AnalogSerialOutput__ + i, this );
                m_AnalogOutputList.Add( ACTUATE__AnalogSerialOutput__ + i, ACTUATE[i+1] );
            }
            
            REMOTE = new UShortParameter( REMOTE__Parameter__, this );
            m_ParameterList.Add( REMOTE__Parameter__, REMOTE );
            
            PANEL_ID = new StringParameter( PANEL_ID__Parameter__, this );
            m_ParameterList.Add( PANEL_ID__Parameter__, PANEL_ID );
            
            // Every wrapper points at the same FEEDBACK_OnChange_0 method, which is why that
            // handler must look up the changed index itself.
            for( uint i = 0; i < 4000; i++ )
                FEEDBACK[i+1].OnAnalogChange.Add( new InputChangeHandlerWrapper( FEEDBACK_OnChange_0, true ) );
                
            _SplusNVRAM.PopulateCustomAttributeList( true );
            
            NVRAM = _SplusNVRAM;
            
        }
        
        public override void LogosSimplSharpInitialize()
        {
            // Must run before FunctionMain, because both the subscription and Configure
            // dereference COMPONENT.
            COMPONENT  = new ZENLETIX.WebSocketServerLIB.Components.AnalogComponent();
            
            
        }
        
        public UserModuleClass_ZENLETIX_WS_PANEL_ANALOG ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}
        
        [SplusStructAttribute(-1, true, false)]
        public class SplusNVRAM : SplusStructureBase
        {
        
            public SplusNVRAM( SplusObject __caller__ ) : base( __caller__ ) {}
            
        }
        
        const uint FEEDBACK__AnalogSerialInput__ = 0;
        const uint ACTUATE__AnalogSerialOutput__ = 0;
        /// <summary>
        /// The parameter numbers 10 and 11 tie PANEL_ID and REMOTE to their positions in the
        /// module's parameter list.
        /// </summary>
        const uint PANEL_ID__Parameter__ = 10;
        const uint REMOTE__Parameter__ = 11;
        InOutArray<AnalogInput> FEEDBACK;
        InOutArray<AnalogOutput> ACTUATE;
        StringParameter PANEL_ID;
        UShortParameter REMOTE;
        private ZENLETIX.WebSocketServerLIB.Components.AnalogComponent COMPONENT;
        private SplusNVRAM _SplusNVRAM;
        /// <summary>
        /// Returns 1 or 0 instead of a bool, because SIMPL+ callers work with integer truth values.
        /// </summary>
        public int IsNull (  object obj ) 
        { 
        
            if ( obj == null )
                { 
                return 1 ;
                } 
            else 
                {
                return 0 ;
                }
            
            }
            
        /// <summary>
        /// Hides the base CEvent members with versions that turn each bool result into 1 or 0 for
        /// SIMPL+ code; Close just passes through.
        /// </summary>
        public class __CEvent__ : CEvent
        {
            public __CEvent__() : base() {}
            
            public new void Close()
            { 
                base.Close();
                
            }
            
            public new int Reset()
            { 
                return base.Reset() ? 1 : 0;
                
            }
            
            public new int Set()
            { 
                return base.Set() ? 1 : 0;
                
            }
            
            public new int Wait(int timeOutInMs)
            { 
                return base.Wait(timeOutInMs) ? 1 : 0;
                
            }
            
        }
        
        /// <summary>
        /// Same pattern as the event wrapper: WaitForMutex reports success as 1 and failure as 0,
        /// while Close and ReleaseMutex pass straight to the base.
        /// </summary>
        public class __CMutex__ : CMutex
        {
            public __CMutex__() : base() {}
            
            public new void Close()
            { 
                base.Close();
                
            }
            
            public new void ReleaseMutex()
            { 
                base.ReleaseMutex();
                
            }
            
            public new int WaitForMutex()
            { 
                return base.WaitForMutex() ? 1 : 0;
                
            }
            
        }
        
    }
    
    
}
