/*
 * Bridges a control program to a WebSocket server object. LogosSimplSharpInitialize creates
 * SERVER, and LogosSplusInitialize registers the START and STOP inputs, the IS_RUNNING and
 * CONNECTIONS outputs and the three parameters, then hooks the push handlers. FunctionMain
 * subscribes to the server's two change events and configures the server from the parameters. It
 * then sets ISREADY and starts the server if START is already high. START and STOP pushes only
 * reach the server once ISREADY is 1, and the server's events feed the running state and client
 * count back to the outputs.
 */
using System;
using Crestron.SimplSharp;
using Crestron.Logos.SplusLibrary;
using Crestron.Logos.SplusObjects;

namespace UserModule_JALDAZA
{
    public class UserModuleClass_JALDAZA : Crestron.Logos.SplusObjects.SplusObject
    {
        /// <summary>
        /// Static, so one lock is shared by every instance of this class; it is held only while an
        /// event handler is being added to SERVER.
        /// </summary>
        static CCriticalSection g_criticalSection = new CCriticalSection();
        
        
        
        /// <summary>
        /// Keys under which each signal is registered in the matching list in LogosSplusInitialize;
        /// inputs, outputs and parameters are numbered in separate lists.
        /// </summary>
        private const uint START__DigitalInput__ = 0;
        private const uint STOP__DigitalInput__ = 1;
        private const uint IS_RUNNING__DigitalOutput__ = 0;
        private const uint CONNECTIONS__AnalogSerialOutput__ = 0;
        private const uint USE_SSL__Parameter__ = 10;
        private const uint IP_PORT__Parameter__ = 11;
        private const uint CONNECTION_COUNT__Parameter__ = 12;
        
        private Crestron.Logos.SplusObjects.DigitalInput START;
        private Crestron.Logos.SplusObjects.DigitalInput STOP;
        private Crestron.Logos.SplusObjects.DigitalOutput IS_RUNNING;
        private Crestron.Logos.SplusObjects.AnalogOutput CONNECTIONS;
        private Crestron.Logos.SplusObjects.UShortParameter USE_SSL;
        private Crestron.Logos.SplusObjects.UShortParameter IP_PORT;
        private Crestron.Logos.SplusObjects.UShortParameter CONNECTION_COUNT;
        ZENLETIX.WebSocketServerLIB.WSServer SERVER;
        /// <summary>
        /// Stays 0 until FunctionMain has subscribed and configured SERVER, so pushes that arrive
        /// earlier are dropped instead of calling Start or Stop on an unconfigured server.
        /// </summary>
        ushort ISREADY = 0;
        SplusNVRAM _SplusNVRAM = null;
        /// <summary>
        /// Called from the server's own thread, so the execution context is set up before the
        /// output is written; the payload becomes the IS_RUNNING level.
        /// </summary>
        public void ONSERVERISRUNNINGCHANGE( object __sender__ , ZENLETIX.WebSocketServerLIB.EventArguments.DigitalEventArgs ARGS )
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                
                __context__.SourceCodeLine = 106;
                IS_RUNNING.Value = ARGS.Payload ; 
                
                
            }
            finally { ObjectFinallyHandler(); }
        }
        
    /// <summary>
    /// Mirrors the server's reported client count onto the CONNECTIONS analog output.
    /// </summary>
    public void ONCLIENTCOUNTCHANGE( object __sender__ , ZENLETIX.WebSocketServerLIB.EventArguments.AnalogEventArgs ARGS )
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                
                __context__.SourceCodeLine = 111;
                CONNECTIONS.Value = ARGS.Payload ; 
                
                
            }
            finally { ObjectFinallyHandler(); }
        }
        
    /// <summary>
    /// Ignored while ISREADY is 0; a START already high at that point is instead picked up by the
    /// level check at the end of FunctionMain.
    /// </summary>
    object START_OnPush_0 ( Object __EventInfo__ )
    
        { 
        Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
        try
        {
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            __context__.SourceCodeLine = 120;
            if ( Functions.TestForTrue  ( ( ISREADY)  ) ) 
                { 
                __context__.SourceCodeLine = 121;
                SERVER . Start ( ) ; 
                } 
            
            
        }
        catch ( System.Exception __exception__) 
            { 
            // Exceptions from Start are passed to the base handler rather than escaping the push
            // event.
            ObjectCatchHandler(__exception__);
            }
            finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
/// <summary>
/// Same guard as START: a STOP pushed before FunctionMain finishes has no effect.
/// </summary>
object STOP_OnPush_1 ( Object __EventInfo__ )

    { 
    Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        __context__.SourceCodeLine = 126;
        if ( Functions.TestForTrue  ( ( ISREADY)  ) ) 
            { 
            __context__.SourceCodeLine = 127;
            SERVER . Stop ( ) ; 
            } 
        
        
    }
    catch ( System.Exception __exception__) 
        { 
        ObjectCatchHandler(__exception__);
        }
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Order matters: the handlers are attached before Configure and Start, so no running-state or
/// count change from the server is missed, and ISREADY is set only after Configure.
/// </summary>
public override object FunctionMain (  object __obj__ ) 
    { 
    try
    {
        SplusExecutionContext __context__ = SplusFunctionMainStartCode();
        __context__.SourceCodeLine = 137;
        // Cleared first so the push handlers stay inert for the whole setup.
        ISREADY = 0 ; 
        __context__.SourceCodeLine = 139;
        // Waits for initialization so the parameter values read by Configure below are in place.
        WaitForInitializationComplete ( ) ; 
        __context__.SourceCodeLine = 141;
        try{ g_criticalSection.Enter();
SERVER . OnServerIsRunningChange  += new ZENLETIX.WebSocketServerLIB.EventArguments.DigitalEventHandler ( ONSERVERISRUNNINGCHANGE )  ; }
        finally{ g_criticalSection.Leave(); }
        __context__.SourceCodeLine = 142;
        try{ g_criticalSection.Enter();
SERVER . OnClientCountChange  += new ZENLETIX.WebSocketServerLIB.EventArguments.AnalogEventHandler ( ONCLIENTCOUNTCHANGE )  ; }
        finally{ g_criticalSection.Leave(); }
        __context__.SourceCodeLine = 144;
        // Uses the USE_SSL, IP_PORT and CONNECTION_COUNT parameter values as they are at startup;
        // later changes are not re-applied here.
        SERVER . Configure ( USE_SSL  .Value , IP_PORT  .Value , CONNECTION_COUNT  .Value ) ; 
        __context__.SourceCodeLine = 146;
        ISREADY = 1 ; 
        __context__.SourceCodeLine = 148;
        // Handles a START that went high before ISREADY was set, since that push was dropped by
        // START_OnPush_0.
        if ( Functions.TestForTrue  ( ( START  .Value)  ) ) 
            { 
            __context__.SourceCodeLine = 149;
            SERVER . Start ( ) ; 
            } 
        
        
    }
    catch(Exception __e__)
    {
        ObjectCatchHandler(__e__);
    }
    finally
    {
        ObjectFinallyHandler();
        }
    return __obj__;
    }
    
    /// <summary>
    /// Each signal is created and then added to its list under the key constant, so the list key
    /// and the constructor index always match.
    /// </summary>
    public override void LogosSplusInitialize()
    {
        _SplusNVRAM = new SplusNVRAM( this );
        Crestron.Logos.SplusObjects.SocketInfo __socketinfo__ = new Crestron.Logos.SplusObjects.SocketInfo( 1, this );
        InitialParametersClass.ResolveHostName = __socketinfo__.ResolveHostName;
        
        START = new Crestron.Logos.SplusObjects.DigitalInput( START__DigitalInput__, this );
        m_DigitalInputList.Add( START__DigitalInput__, START );
        
        STOP = new Crestron.Logos.SplusObjects.DigitalInput( STOP__DigitalInput__, this );
        m_DigitalInputList.Add( STOP__DigitalInput__, STOP );
        
        IS_RUNNING = new Crestron.Logos.SplusObjects.DigitalOutput( IS_RUNNING__DigitalOutput__, this );
        m_DigitalOutputList.Add( IS_RUNNING__DigitalOutput__, IS_RUNNING );
        
        CONNECTIONS = new Crestron.Logos.SplusObjects.AnalogOutput( CONNECTIONS__AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( CONNECTIONS__AnalogSerialOutput__, CONNECTIONS );
        
        USE_SSL = new Crestron.Logos.SplusObjects.UShortParameter( USE_SSL__Parameter__, this );
        m_ParameterList.Add( USE_SSL__Parameter__, USE_SSL );
        
        IP_PORT = new Crestron.Logos.SplusObjects.UShortParameter( IP_PORT__Parameter__, this );
        m_ParameterList.Add( IP_PORT__Parameter__, IP_PORT );
        
        CONNECTION_COUNT = new Crestron.Logos.SplusObjects.UShortParameter( CONNECTION_COUNT__Parameter__, this );
        m_ParameterList.Add( CONNECTION_COUNT__Parameter__, CONNECTION_COUNT );
        
        // Only rising edges (pushes) are handled; START and STOP releases trigger nothing.
        START.OnDigitalPush.Add( new InputChangeHandlerWrapper( START_OnPush_0, false ) );
        STOP.OnDigitalPush.Add( new InputChangeHandlerWrapper( STOP_OnPush_1, false ) );
        
        
        // SplusNVRAM declares no fields, so this module keeps no values in nonvolatile memory.
        _SplusNVRAM.PopulateCustomAttributeList( true );
        
        NVRAM = _SplusNVRAM;
    }
    
    /// <summary>
    /// SERVER is created here; FunctionMain and both push handlers use it without a null check.
    /// </summary>
    public override void LogosSimplSharpInitialize()
    {
        SERVER  = new ZENLETIX.WebSocketServerLIB.WSServer();
        
        
    }
    
    public UserModuleClass_JALDAZA ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}
    
    /// <summary>
    /// Returns 1 for a null reference and 0 for any other object.
    /// </summary>
    public int IsNull ( object obj )
    
        {
        if (obj != null)
        { return 0;}
        else
        {return 1;}
        
    }
    
    [SplusStructAttribute(-1, true, false)]
    public class SplusNVRAM : SplusStructureBase
    {
    
        public SplusNVRAM( SplusObject __caller__ ) : base( __caller__ ) {}
        
        
    }
    
    
    /// <summary>
    /// Wraps CEvent so that Reset, Set and Wait return 1 for true and 0 for false instead of a
    /// bool.
    /// </summary>
    public class __CEvent__ : CEvent
    {
        public __CEvent__() : base() {}
        public void Close() { base.Close(); }
        
        
        public int Reset() { return base.Reset() ? 1 : 0; }
        public int Set() { return base.Set() ? 1 : 0; }
        public int Wait( int timeOutInMs ) { return base.Wait( timeOutInMs ) ? 1 : 0; }
            
    }
    
    /// <summary>
    /// Same integer-result wrapping for CMutex: WaitForMutex returns 1 when the mutex is acquired
    /// and 0 otherwise.
    /// </summary>
    public class __CMutex__ : CMutex
    {
        public __CMutex__() : base() {}
        public void Close() { base.Close();  }
        
        public void ReleaseMutex() { base.ReleaseMutex(); }
        
        
        public int WaitForMutex() { return base.WaitForMutex() ? 1 : 0; }
    }
    
}
}
