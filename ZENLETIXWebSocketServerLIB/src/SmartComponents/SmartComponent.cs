using ZENLETIX.WebSocketServerLIB.EventArguments;
using ZENLETIX.WebSocketServerLIB.Components;
using System;
using System.Runtime.CompilerServices;
using ZENLETIX.SimplSharp.Library.IO.Utilities;

namespace ZENLETIX.WebSocketServerLIB.SmartComponents
{
    /// <summary>
    /// Smart Component which encapsulates all basic panel functionality.<para />
    /// This component can handle Multiple Types of SIGNALS. <para />
    /// A panel will never have all types of signal connected.<para />
    /// If a panel has one, two or all of the below references populated,<para />
    /// then the proper "THIS." component will be populated.<para />
    /// An example would be. A dial pad will have a DIGITAL and SERIAL array.<para />
    /// Add refs to the main file as an example:<para />
    /// SmartComponent SmartComponent_1;<para />
    /// Smart Component SmartComponent_1;<para />
    /// Smart Component SmartComponent_1;<para />
    /// <para />
    /// Configuration for Serial Join Mapping: <para />
    /// [PanelId] [Proxy ObjectId] [Remote]<para />
    /// <para />
    /// Configuration for Digital Join Mapping: <para />
    /// [PanelId] [Proxy ObjectId] [Remote]<para />
    /// </summary>
    public class SmartComponent : ISmartComponent
    {
        #region Events

        private DigitalEventHandler _onDigitalSignalChange;
        public event DigitalEventHandler OnDigitalSignalChange
        {
            // Subscription is synchronized so add and remove from different threads cannot lose a
            // handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _onDigitalSignalChange += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _onDigitalSignalChange -= value;
            }
        }

        private AnalogEventHandler _onAnalogSignalChange;
        public event AnalogEventHandler OnAnalogSignalChange
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _onAnalogSignalChange += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _onAnalogSignalChange -= value;
            }
        }

        private SignedAnalogEventHandler _onSignedAnalogSignalChange;
        public event SignedAnalogEventHandler OnSignedAnalogSignalChange
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _onSignedAnalogSignalChange += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _onSignedAnalogSignalChange -= value;
            }
        }

        private StringEventHandler _onSerialSignalChange;
        public event StringEventHandler OnSerialSignalChange
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _onSerialSignalChange += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _onSerialSignalChange -= value;
            }
        }
        #endregion

        #region Members

        private string _panelId;
        private ushort _objectId;
        private DigitalComponent _digitals;
        private SerialComponent _serials;
        private AnalogComponent _analogs;
        private SignedAnalogComponent _signedAnalogs;
        public string PanelId
        {
            get { return _panelId; }
            protected set { _panelId = value; }
        }
        public ushort ObjectId
        {
            get { return _objectId; }
            protected set { _objectId = value; }
        }
        protected DigitalComponent Digitals
        {
            get { return _digitals; }
            set { _digitals = value; }
        }
        protected SerialComponent Serials
        {
            get { return _serials; }
            set { _serials = value; }
        }
        protected AnalogComponent Analogs
        {
            get { return _analogs; }
            set { _analogs = value; }
        }
        protected SignedAnalogComponent SignedAnalogs
        {
            get { return _signedAnalogs; }
            set { _signedAnalogs = value; }
        }

        #endregion


        /// <summary>
        /// Constructor
        /// </summary>
        public SmartComponent()
        {
            // All four signal components always exist, so the null checks in the Set*Feedback
            // methods only matter if a subclass replaces them with null.
            this.Digitals = new DigitalComponent();
            this.Serials = new SerialComponent();
            this.Analogs = new AnalogComponent();
            this.SignedAnalogs = new SignedAnalogComponent();
        }

        /// <summary>
        /// Each call adds another set of handlers. Calling Configure twice makes every incoming
        /// change get raised twice.
        /// </summary>
        public virtual void Configure(string PanelId, ushort ObjectId, ushort Remote)
        {
            this.PanelId = PanelId;
            this.ObjectId = ObjectId;

            this.Digitals.Configure(PanelId, ObjectId, Remote);
            this.Digitals.OnSignalChange += new DigitalEventHandler(this.Digitals_OnSignalChange);

            this.Serials.Configure(PanelId, ObjectId, Remote);
            this.Serials.OnSignalChange += new StringEventHandler(this.Serials_OnSignalChange);

            this.Analogs.Configure(PanelId, ObjectId, Remote);
            this.Analogs.OnSignalChange += new AnalogEventHandler(this.Analogs_OnSignalChange);

            this.SignedAnalogs.Configure(PanelId, ObjectId, Remote);
            this.SignedAnalogs.OnSignalChange += new SignedAnalogEventHandler(this.SignedAnalogs_OnSignalChange);
        }

        /// <summary>
        /// SetDigitalFeedback
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="State"></param>
        public void SetDigitalFeedback(ushort Index, ushort State)
        {
            if (this.Digitals != null)
                this.Digitals.SetFeedback(Index, State.FromCrestronBool());
        }

        /// <summary>
        /// SetAnalogFeedback
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="Value"></param>
        public void SetAnalogFeedback(ushort Index, ushort Value)
        {
            if (this.Analogs != null)
                this.Analogs.SetFeedback(Index, Value);
        }

        /// <summary>
        /// SetSignedAnalogFeedback
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="Value"></param>
        public void SetSignedAnalogFeedback(ushort Index, short Value)
        {
            if (this.SignedAnalogs != null)
                this.SignedAnalogs.SetFeedback(Index, Value);
        }

        /// <summary>
        /// SetSerialFeedback
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="Value"></param>
        public void SetSerialFeedback(ushort Index, string Value)
        {
            if (this.Serials != null)
                this.Serials.SetFeedback(Index, Value);
        }

        /// <summary>
        /// Digital Events handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected virtual void Digitals_OnSignalChange(object sender, DigitalEventArgs args)
        {
            this.ProcessDigitalSignalChange(sender, args);
        }

        /// <summary>
        /// Analog Events handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected virtual void Analogs_OnSignalChange(object sender, AnalogEventArgs args)
        {
            this.ProcessAnalogSignalChange(sender, args);
        }

        /// <summary>
        /// SignedAnalog Events handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected virtual void SignedAnalogs_OnSignalChange(object sender, SignedAnalogEventArgs args)
        {
            this.ProcessSignedAnalogSignalChange(sender, args);
        }

        /// <summary>
        /// Serial Events handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected virtual void Serials_OnSignalChange(object sender, StringEventArgs args)
        {
            this.ProcessSerialSignalChange(sender, args);
        }

        /// <summary>
        /// Process Digital Events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected virtual void ProcessDigitalSignalChange(object sender, DigitalEventArgs args)
        {
            // The event is raised with this component as sender, not the inner signal component,
            // so subscribers can tell which smart component changed.
            if (this._onDigitalSignalChange != null)
                this._onDigitalSignalChange(this, args);
        }

        /// <summary>
        /// Process Analog Events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected virtual void ProcessAnalogSignalChange(object sender, AnalogEventArgs args)
        {
            if (this._onAnalogSignalChange != null)
                this._onAnalogSignalChange(this, args);
        }

        /// <summary>
        /// Process SignedAnalog Events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected virtual void ProcessSignedAnalogSignalChange(object sender, SignedAnalogEventArgs args)
        {
            if (this._onSignedAnalogSignalChange != null)
                this._onSignedAnalogSignalChange(this, args);
        }

        /// <summary>
        /// Process Serial Events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected virtual void ProcessSerialSignalChange(object sender, StringEventArgs args)
        {
            if (this._onSerialSignalChange != null)
                this._onSerialSignalChange(this, args);
        }
    }
}
