/*
 * Links up to 4000 digital feedback inputs and press outputs of a SIMPL+ module to a
 * DigitalComponent from the WebSocket server library. LogosSplusInitialize builds the signal
 * arrays and parameters and attaches push and release handlers, while LogosSimplSharpInitialize
 * creates the component. FunctionMain waits for initialization, subscribes ONSIGNALCHANGE and only
 * then calls Configure with PANEL_ID and REMOTE. Changes arriving from the component are written
 * to PRESS at the event's index, and each feedback push or release is sent to the component as 1
 * or 0 at the changed array index.
 */
using System;
using Crestron.Logos.SplusObjects;
using Crestron.Logos.SplusLibrary;

using Crestron.SimplSharp;
using ZENLETIX.WebSocketServerLIB.Components;
using ZENLETIX.WebSocketServerLIB.EventArguments;

namespace UserModule_ZENLETIX_WS_PANEL_DIGITAL
{
    public class UserModuleClass_ZENLETIX_WS_PANEL_DIGITAL : SplusObject
    {
        /// <summary>
        /// Static, so one lock is shared by every instance of this class; it guards only the event
        /// subscription in FunctionMain.
        /// </summary>
        static CCriticalSection g_criticalSection = new CCriticalSection();
        
        
        
        
        /// <summary>
        /// Assigned in LogosSimplSharpInitialize; the handlers and FunctionMain use it without a
        /// null check.
        /// </summary>
        DigitalComponent COMPONENT;
        
        /// <summary>
        /// Inputs and outputs each start at join 0 in their own lists, while the two parameters use
        /// joins 10 and 11.
        /// </summary>
        const uint FEEDBACK__DigitalInput__ = 0;
        const uint PRESS__DigitalOutput__ = 0;
        const uint PANEL_ID__Parameter__ = 10;
        const uint REMOTE__Parameter__ = 11;
        InOutArray<DigitalInput> FEEDBACK;
        InOutArray<DigitalOutput> PRESS;
        StringParameter PANEL_ID;
        UShortParameter REMOTE;
        
        /// <summary>
        /// ARGS.Index is used directly as the 1-based array index, matching how
        /// LogosSplusInitialize fills PRESS; an index whose output is not defined, such as 12 when
        /// only 10 outputs are wired, is ignored and Payload is dropped.
        /// </summary>
        public void ONSIGNALCHANGE(object __sender__, ZENLETIX.WebSocketServerLIB.EventArguments.DigitalEventArgs ARGS)
        {
            
            try
            {
            var __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 98;
            if ( Functions.TestForTrue  ( ( IsSignalDefined( PRESS[ ARGS.Index ] ))  ) ) 
                {
                __context__.SourceCodeLine = 99;
                PRESS[ ARGS.Index ] . Value = ARGS.Payload ; 
                }
            
            
            }
            finally
            {
                ObjectFinallyHandler();
                }
            
        }
        
        /// <summary>
        /// GetLastModifiedArrayIndex yields the 1-based element that changed, so a push on
        /// FEEDBACK[5] becomes SetFeedback(5, 1); both directions therefore share one index scheme.
        /// </summary>
        private object FEEDBACK_OnPush_0(Object __EventInfo__)
        
            {
            SignalEventArgs __eInf__ = (SignalEventArgs)__EventInfo__;
            try
            {
                var __context__ = SplusThreadStartCode(__eInf__);
                
                    ushort Index = 0;
                    
                    
                    __context__.SourceCodeLine = 110;
                    Index = Functions.GetLastModifiedArrayIndex( __eInf__ ) ; 
                    __context__.SourceCodeLine = 112;
                    COMPONENT . SetFeedback ( Index, 1 ) ; 
                    
                
            }
            catch(System.Exception __e__)
            {
                ObjectCatchHandler(__e__);
            }
            finally
            {
                ObjectFinallyHandler( __eInf__ );
                }
                return this;
            
        }
        
    
    /// <summary>
    /// Mirror of the push handler, sending 0 for the released element, so FEEDBACK[5] going low
    /// becomes SetFeedback(5, 0).
    /// </summary>
    private object FEEDBACK_OnRelease_1(Object __EventInfo__)
    
        {
        SignalEventArgs __eInf__ = (SignalEventArgs)__EventInfo__;
        try
        {
            var __context__ = SplusThreadStartCode(__eInf__);
            
                ushort Index = 0;
                
                
                __context__.SourceCodeLine = 118;
                Index = Functions.GetLastModifiedArrayIndex( __eInf__ ) ; 
                __context__.SourceCodeLine = 120;
                COMPONENT . SetFeedback ( Index, 0 ) ; 
                
            
        }
        catch(System.Exception __e__)
        {
            ObjectCatchHandler(__e__);
        }
        finally
        {
            ObjectFinallyHandler( __eInf__ );
            }
            return this;
        
    }
    
public override object FunctionMain (  object __obj__ ) 
    { 
    
    
        try
        {
        var __context__ = SplusFunctionMainStartCode();
        
        
             __context__.SourceCodeLine = 130;
            // PANEL_ID and REMOTE are read below, so they must be ready before Configure runs.
            WaitForInitializationComplete ( ) ; 
            __context__.SourceCodeLine = 132;
            
                {
                try
                {
                    // The handler is attached before Configure, so it is already in place for any
                    // change the configured component raises.
                    g_criticalSection.Enter(); 
                    COMPONENT.OnSignalChange += ONSIGNALCHANGE;
                }
                finally
                {
                    g_criticalSection.Leave();
                }
            }
            ;
            __context__.SourceCodeLine = 134;
            // The panel identifier goes as text, the second argument is fixed at 0 and REMOTE
            // supplies the third.
            COMPONENT . Configure ( PANEL_ID  .ToString(), 0, REMOTE  .Value ) ; 
            
            
            
        }
        catch(System.Exception __e__)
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
    /// SIMPL+ can only execute the supplied constructor
    /// </summary>
    public UserModuleClass_ZENLETIX_WS_PANEL_DIGITAL ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}
    

/// <summary>
/// Returns 1 for null and 0 otherwise, giving an integer result instead of a bool.
/// </summary>
public int IsNull ( object obj )
    { 
    return (obj == null) ? 1 : 0; 
    
    } 

public override void LogosSplusInitialize()
{
    _SplusNVRAM = new SplusNVRAM( this );
    // Element i+1 gets join FEEDBACK__DigitalInput__ + i, so element 1 maps to join 0 and element
    // 4000 to join 3999.
    FEEDBACK  = new InOutArray<DigitalInput>( 4000, this );
    for( uint i = 0; i < 4000; i++ )
    {
        FEEDBACK [i+1] = new Crestron.Logos.SplusObjects.DigitalInput( FEEDBACK__DigitalInput__ + i, FEEDBACK__DigitalInput__, this );
        m_DigitalInputList.Add( FEEDBACK__DigitalInput__ + i, FEEDBACK [i+1] );
    }
    
    PRESS  = new InOutArray<DigitalOutput>( 4000, this );
    for( uint i = 0; i < 4000; i++ )
    {
        PRESS [i+1] = new Crestron.Logos.SplusObjects.DigitalOutput( PRESS__DigitalOutput__ + i, this );
        m_DigitalOutputList.Add( PRESS__DigitalOutput__ + i, PRESS [i+1] );
    }
    
    REMOTE = new UShortParameter( REMOTE__Parameter__, this );
    m_ParameterList.Add( REMOTE__Parameter__, REMOTE );
    
    PANEL_ID = new StringParameter( PANEL_ID__Parameter__, this );
    m_ParameterList.Add( PANEL_ID__Parameter__, PANEL_ID );
    
    
    // Every element gets the same handler; the handler tells elements apart only through the
    // modified array index.
    for( uint i = 0; i < 4000; i++ )
        FEEDBACK[i+1].OnDigitalPush.Add( new InputChangeHandlerWrapper( FEEDBACK_OnPush_0, true ) );
        
    for( uint i = 0; i < 4000; i++ )
        FEEDBACK[i+1].OnDigitalRelease.Add( new InputChangeHandlerWrapper( FEEDBACK_OnRelease_1, true ) );
        
    // The NVRAM structure declares no fields, so this registers an empty attribute list.
    _SplusNVRAM.PopulateCustomAttributeList( true );
    
    NVRAM = _SplusNVRAM;
}

public override void LogosSimplSharpInitialize()
{
    // Runs separately from LogosSplusInitialize; FunctionMain subscribes to and configures this
    // instance.
    COMPONENT = new ZENLETIX.WebSocketServerLIB.Components.DigitalComponent();
    
    
}

/// <summary>
/// Wraps CEvent so each call returns 1 or 0 instead of a bool.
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
/// Wraps CMutex the same way, turning the wait result into 1 or 0.
/// </summary>
public class __CMutex__ : CMutex
{
    public __CMutex__() : base() {}
    public void Close() { base.Close(); }
    public void ReleaseMutex() { base.ReleaseMutex(); }
    public int WaitForMutex() { return base.WaitForMutex() ? 1 : 0; }
}

        [SplusStructAttribute(-1, true, false)]
        public class SplusNVRAM : SplusStructureBase
        {
        
            public SplusNVRAM( SplusObject __caller__ ) : base( __caller__ ) {}
            
            
        }
        
        SplusNVRAM _SplusNVRAM;
        
}
}
