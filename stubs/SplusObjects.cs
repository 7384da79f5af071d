// Stand-in for the control system's runtime (Crestron.Logos.SplusObjects, Crestron.Logos.SplusLibrary
// and the S+ handler delegate): the module base class and its signals, plus the host's side, which
// sets parameters and inputs, runs the inputs' handlers and prints every output change.
using System;
using System.Collections.Generic;
using System.Reflection;
using Amib.Threading.Internal;
using Crestron.Logos.SplusObjects;
using Crestron.SimplSharp;

namespace Amib.Threading.Internal
{
    public delegate object SmartThreadSPLUSGLobalEventHandler(object EventInfo);
}

namespace Crestron.Logos.SplusLibrary
{
    public static class Functions
    {
        public static bool TestForTrue(int Value)
        {
            return Value != 0;
        }

        public static ushort GetLastModifiedArrayIndex(SignalEventArgs Args)
        {
            return Args.ArrayIndex;
        }
    }
}

namespace Crestron.Logos.SplusObjects
{
    public enum CrestronStringEncoding
    {
        Ascii
    }

    public class SplusExecutionContext
    {
        public int SourceCodeLine { get; set; }
    }

    /// <summary>
    /// Handed to an input's handlers; ArrayIndex is the input's 1-based slot.
    /// </summary>
    public class SignalEventArgs : EventArgs
    {
        public SignalEventArgs(ushort ArrayIndex)
        {
            this.ArrayIndex = ArrayIndex;
        }

        public ushort ArrayIndex { get; private set; }
    }

    public class InputChangeHandlerWrapper
    {
        private SmartThreadSPLUSGLobalEventHandler handler;

        public InputChangeHandlerWrapper(SmartThreadSPLUSGLobalEventHandler Handler, bool Flag)
        {
            handler = Handler;
        }

        internal static void Run(List<InputChangeHandlerWrapper> Handlers, Signal Input)
        {
            // Handlers run one after another on the caller's thread, and all must return before
            // the setter does. On the processor, each S+ event runs on its own thread.
            foreach (InputChangeHandlerWrapper wrapper in Handlers) wrapper.handler(new SignalEventArgs(Input.Slot));
        }
    }

    /// <summary>
    /// A module's signal or parameter, the module that owns it and, in an array, its array and
    /// 1-based slot.
    /// </summary>
    public abstract class Signal
    {
        internal SplusObject Owner;
        internal object Array;
        internal ushort Slot;

        protected Signal(SplusObject Owner)
        {
            this.Owner = Owner;
        }
    }

    public class DigitalInput : Signal
    {
        public List<InputChangeHandlerWrapper> OnDigitalPush = new List<InputChangeHandlerWrapper>();
        public List<InputChangeHandlerWrapper> OnDigitalRelease = new List<InputChangeHandlerWrapper>();

        public DigitalInput(uint Number, SplusObject Owner) : base(Owner) { }
        public DigitalInput(uint Number, uint Base, SplusObject Owner) : base(Owner) { }

        public ushort Value { get; private set; }

        internal void Set(ushort NewValue)
        {
            ushort old = Value;
            Value = NewValue;
            if (old == 0 && NewValue != 0) InputChangeHandlerWrapper.Run(OnDigitalPush, this);
            if (old != 0 && NewValue == 0) InputChangeHandlerWrapper.Run(OnDigitalRelease, this);
        }
    }

    public class AnalogInput : Signal
    {
        public List<InputChangeHandlerWrapper> OnAnalogChange = new List<InputChangeHandlerWrapper>();

        public AnalogInput(uint Number, uint Base, SplusObject Owner) : base(Owner) { }

        public ushort UshortValue { get; private set; }

        internal void Set(ushort NewValue)
        {
            if (UshortValue == NewValue) return;
            UshortValue = NewValue;
            InputChangeHandlerWrapper.Run(OnAnalogChange, this);
        }
    }

    public class StringInput : Signal
    {
        private string text = string.Empty;
        public List<InputChangeHandlerWrapper> OnSerialChange = new List<InputChangeHandlerWrapper>();

        /// <summary>
        /// MaxLength is ignored, so text of any length is kept whole. The control system cuts a
        /// serial input to its declared length.
        /// </summary>
        public StringInput(uint Number, uint Base, int MaxLength, SplusObject Owner) : base(Owner) { }

        public override string ToString()
        {
            return text;
        }

        internal void Set(string NewValue)
        {
            if (text == NewValue) return;
            text = NewValue;
            InputChangeHandlerWrapper.Run(OnSerialChange, this);
        }
    }

    public class DigitalOutput : Signal
    {
        private ushort value;

        public DigitalOutput(uint Number, SplusObject Owner) : base(Owner) { }

        public ushort Value
        {
            get { return value; }
            set { if (this.value != value) Owner.PrintChange(this, this.value = value); }
        }
    }

    public class AnalogOutput : Signal
    {
        private ushort value;

        public AnalogOutput(uint Number, SplusObject Owner) : base(Owner) { }

        public ushort Value
        {
            get { return value; }
            set { if (this.value != value) Owner.PrintChange(this, this.value = value); }
        }
    }

    public class StringOutput : Signal
    {
        internal string Text = string.Empty;

        public StringOutput(uint Number, SplusObject Owner) : base(Owner) { }

        public void UpdateValue(string Value)
        {
            if (Text != Value) Owner.PrintChange(this, Text = Value);
        }
    }

    public class UShortParameter : Signal
    {
        public UShortParameter(uint Number, SplusObject Owner) : base(Owner) { }

        public ushort Value { get; internal set; }
    }

    public class StringParameter : Signal
    {
        internal string Text = string.Empty;

        public StringParameter(uint Number, SplusObject Owner) : base(Owner) { }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// Slots run from 1 to the size; any other slot holds no signal.
    /// </summary>
    public class InOutArray<T> where T : Signal
    {
        private T[] slots;

        public InOutArray(int Size, SplusObject Owner)
        {
            slots = new T[Size + 1];
        }

        public T this[uint Index]
        {
            get { return Index < slots.Length ? slots[Index] : null; }
            set { slots[Index] = value; value.Array = this; value.Slot = (ushort)Index; }
        }

        public T this[ushort Index]
        {
            get { return this[(uint)Index]; }
        }

        public T this[int Index]
        {
            get { return this[(uint)Index]; }
        }
    }

    public class SocketInfo
    {
        public SocketInfo(int Count, SplusObject Owner) { }

        public bool ResolveHostName { get; private set; }
    }

    public static class InitialParametersClass
    {
        public static bool ResolveHostName { get; set; }
    }

    public class SplusStructureBase
    {
        public SplusStructureBase(SplusObject Caller) { }

        public void PopulateCustomAttributeList(bool Flag) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SplusStructAttribute : Attribute
    {
        public SplusStructAttribute(int Number, bool First, bool Second) { }
    }

    /// <summary>
    /// Base of a compiled S+ module. The host creates it, runs LogosSplusInitialize, sets the
    /// parameters, runs LogosSimplSharpInitialize and then FunctionMain, and drives its inputs.
    /// Handlers run on the thread that sets the input.
    /// </summary>
    public abstract class SplusObject
    {
        protected Dictionary<uint, DigitalInput> m_DigitalInputList = new Dictionary<uint, DigitalInput>();
        protected Dictionary<uint, DigitalOutput> m_DigitalOutputList = new Dictionary<uint, DigitalOutput>();
        protected Dictionary<uint, AnalogInput> m_AnalogInputList = new Dictionary<uint, AnalogInput>();
        protected Dictionary<uint, AnalogOutput> m_AnalogOutputList = new Dictionary<uint, AnalogOutput>();
        protected Dictionary<uint, StringInput> m_StringInputList = new Dictionary<uint, StringInput>();
        protected Dictionary<uint, StringOutput> m_StringOutputList = new Dictionary<uint, StringOutput>();
        protected Dictionary<uint, Signal> m_ParameterList = new Dictionary<uint, Signal>();
        protected SplusStructureBase NVRAM;

        public SplusObject(string InstanceName, string ReferenceID, CrestronStringEncoding nEncodingType)
        {
            this.InstanceName = InstanceName;
        }

        public string InstanceName { get; private set; }

        public abstract object FunctionMain(object __obj__);
        public abstract void LogosSplusInitialize();
        public abstract void LogosSimplSharpInitialize();

        /// <summary>
        /// Returns at once here. On the processor it blocks until the control program has finished
        /// starting up.
        /// </summary>
        protected void WaitForInitializationComplete() { }
        protected SplusExecutionContext SplusFunctionMainStartCode() { return new SplusExecutionContext(); }
        protected SplusExecutionContext SplusThreadStartCode(SignalEventArgs Args) { return new SplusExecutionContext(); }
        protected SplusExecutionContext SplusSimplSharpDelegateThreadStartCode() { return new SplusExecutionContext(); }
        protected void ObjectFinallyHandler() { }
        protected void ObjectFinallyHandler(SignalEventArgs Args) { }

        protected void ObjectCatchHandler(Exception e)
        {
            CrestronConsole.PrintLine("{0}: {1}", InstanceName, e);
        }

        /// <summary>
        /// Every created signal is defined; a slot outside its array holds none.
        /// </summary>
        protected ushort IsSignalDefined(Signal Value)
        {
            // This differs from the control system, where a signal not wired to anything in the
            // program counts as undefined.
            return (ushort)(Value != null ? 1 : 0);
        }

        #region Host side

        public void SetParameter(uint Number, ushort Value) { ((UShortParameter)m_ParameterList[Number]).Value = Value; }
        public void SetParameter(uint Number, string Value) { ((StringParameter)m_ParameterList[Number]).Text = Value; }
        public void SetDigitalInput(uint Number, ushort Value) { m_DigitalInputList[Number].Set(Value); }
        public void SetAnalogInput(uint Number, ushort Value) { m_AnalogInputList[Number].Set(Value); }
        public void SetStringInput(uint Number, string Value) { m_StringInputList[Number].Set(Value); }
        public ushort GetDigitalOutput(uint Number) { return m_DigitalOutputList[Number].Value; }
        public ushort GetAnalogOutput(uint Number) { return m_AnalogOutputList[Number].Value; }
        public string GetStringOutput(uint Number) { return m_StringOutputList[Number].Text; }

        /// <summary>
        /// Prints one line: the instance, the signal's field name (with its slot for an array) and
        /// the new value.
        /// </summary>
        internal void PrintChange(Signal Output, object Value)
        {
            string name = "?";
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                object held = field.GetValue(this);
                if (held == Output) name = field.Name;
                else if (held != null && held == Output.Array) name = string.Format("{0}[{1}]", field.Name, Output.Slot);
            }
            CrestronConsole.PrintLine("{0} {1} = {2}", InstanceName, name, Value);
        }

        #endregion
    }
}
