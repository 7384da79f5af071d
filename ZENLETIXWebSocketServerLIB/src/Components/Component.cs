/*
 * Holds the feedback state of one panel object and forwards each change to the registered
 * processor. State is keyed by join numbers built from ObjectId and a signal index. Configure must
 * run first: it sets PanelId and ObjectId, re-keys any state stored under the old ObjectId, and
 * registers the component by PanelId, ObjectId and Type. SetFeedback stores a value and pushes it
 * out, converted according to Type. ProcessStateChange raises OnSignalChange for incoming changes,
 * and one lock guards the state dictionary on both paths.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp; // For Basic SIMPL# Classes
using ZENLETIX.WebSocketServerLIB.EventArguments;
using ZENLETIX.WebSocketServerLIB.Registration;
using ZENLETIX.WebSocketServerLIB.Servers;
using ZENLETIX.WebSocketServerLIB.Utlities;
using System.Runtime.CompilerServices;

namespace ZENLETIX.WebSocketServerLIB.Components
{
    public abstract class Component<T> : IComponent
    {
        public string PanelId { get; protected set; }
        public ushort ObjectId { get; protected set; }
        public ComponentTypes Type { get; protected set; }
        /// <summary>
        /// Keys are joins from JoinUtil.BuildJoin, so each key depends on the ObjectId that was
        /// current when its value was stored.
        /// </summary>
        public Dictionary<uint, T> FeedbackSignalState { get; private set; }
        public bool Remote { get; protected set; }

        public event GenericEventHandler<T> OnSignalChange;

        /// <summary>
        /// Guards FeedbackSignalState, and SetFeedback also holds it during the processor call.
        /// </summary>
        CCriticalSection theLock = null;

        public Component()
        {
            Type = ComponentTypes.Unknown;
            ObjectId = 0;
            Remote = false;
            theLock = new CCriticalSection();
            FeedbackSignalState = new Dictionary<uint, T>();
        }

        /// <summary>
        /// The parameter shadows the property. Each key keeps its low 12-bit index and takes the
        /// given ObjectId, so join 12293 (object 3, index 5) becomes 20485 for object 5. Keys that
        /// share an index collapse into one, and the later value wins.
        /// </summary>
        protected virtual Dictionary<uint, T> MigrateSignals(ushort ObjectId)
        {
            Dictionary<uint, T> migrated = new Dictionary<uint, T>();
            foreach (KeyValuePair<uint, T> kvp in FeedbackSignalState)
            {
                ushort oldIndex = JoinUtil.GetIndex(kvp.Key);
                uint newJoin = JoinUtil.BuildJoin(ObjectId, oldIndex);
                if (migrated.ContainsKey(newJoin)) migrated[newJoin] = kvp.Value;
                else migrated.Add(newJoin, kvp.Value);
            }
            return migrated;
        }

        public virtual void Configure(string PanelId, ushort ObjectId, ushort Remote)
        {
            this.PanelId = PanelId;
            this.ObjectId = ObjectId;
            this.Remote = (Remote > 0);
            try
            {
                // Under SetFeedback's lock, so a value set meanwhile is not left in the old state.
                theLock.Enter();
                FeedbackSignalState = MigrateSignals(ObjectId);
            }
            finally
            {
                theLock.Leave();
            }
            // Runs after the fields are set because the registry key is built from PanelId,
            // ObjectId and Type.
            Registrar.Register(this);
        }

        /// <summary>
        /// The value is stored before conversion, so it stays stored even if the conversion or the
        /// send throws, and any exception is swallowed. With an Unknown type, or a processor that
        /// is not a WSServer, the value is stored but not sent.
        /// </summary>
        public virtual void SetFeedback(ushort Index, T State)
        {
            try
            {
                theLock.Enter();
                uint Join = JoinUtil.BuildJoin(ObjectId, Index);
                if (FeedbackSignalState.ContainsKey(Join)) FeedbackSignalState[Join] = State;
                else FeedbackSignalState.Add(Join, State);

                var processor = Registrar.GetProcessor();
                if (processor is WSServer)
                {
                    switch (Type)
                    {
                        case ComponentTypes.Digital:
                            {
                                processor.SetFeedback(PanelId, Join, Convert.ToBoolean(State));
                                break;
                            }
                        case ComponentTypes.Analog:
                            {
                                processor.SetFeedback(PanelId, Join, Convert.ToUInt16(State));
                                break;
                            }
                        case ComponentTypes.SignedAnalog:
                            {
                                processor.SetFeedback(PanelId, Join, Convert.ToInt16(State));
                                break;
                            }
                        case ComponentTypes.Serial:
                            {
                                processor.SetFeedback(PanelId, Join, Convert.ToString(State));
                                break;
                            }
                    }
                }
            }
            catch {; }
            finally
            {
                theLock.Leave();
            }
        }

        public void ProcessStateChange(ushort Index, T State)
        {
            // Raises the event with the bare index, not the join.
            if (OnSignalChange != null) OnSignalChange(this, new GenericEventArgs<T>(Index, State));
        }
    }
}
