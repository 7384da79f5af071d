/*
 * Links a plain or TLS WebSocket server to registered components and raises running-state and
 * client-count events. Configure picks the server type from UseSsl and registers this object with
 * Registrar; until it runs, Start, Stop, SetFeedback and client registration do nothing. Incoming
 * signal changes arrive as listener callbacks: the join is split into object id and index, the
 * component is looked up by panel, object id and type, and it processes the new state. Feedback
 * flows the other way through SetFeedback to the server, and a registering client receives the
 * panel's current feedback values as one batch.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronSockets;
using ZENLETIX.WebSocketServerLIB.Servers;
using ZENLETIX.WebSocketServerLIB.Utlities;
using ZENLETIX.WebSocketServerLIB.Registration;
using ZENLETIX.WebSocketServerLIB.EventArguments;
using ZENLETIX.WebSocketServerLIB.Models;
using ZENLETIX.WebSocketServerLIB.Components;
using ZENLETIX.SimplSharp.Library.IO.Utilities;

namespace ZENLETIX.WebSocketServerLIB
{
	public class WSServer : IWSServerListener
	{
		/// <summary>
		/// Null until Configure; every member that uses it checks for null except the two
		/// state-change callbacks, which are raised from the server's own Start, Stop and socket
		/// handlers.
		/// </summary>
		private IWebSocketServer server = null;

		#region Changed

		public event DigitalEventHandler OnServerIsRunningChange;
		public event AnalogEventHandler OnClientCountChange;

		#endregion

		#region Constructor

		public WSServer()
		{	
		}

		#endregion

		#region Methods

		public void Configure(ushort UseSsl, ushort Port, ushort ConnectionCount)
		{
			// Any nonzero UseSsl selects TLS: 1 gives SecureWebSocketServer, 0 gives
			// WebSocketServer.
			if (UseSsl > 0)
			{
				server = new SecureWebSocketServer(this, Port, ConnectionCount);
			}
			else
			{
				server = new WebSocketServer(this, Port, ConnectionCount);
			}

			Registrar.Register(this);
		}

		public void Start()
		{
			if (server != null) server.Start();
		}

		public void Stop()
		{
			if (server != null) server.Stop();
		}
		#endregion

		#region Callbacks

		/// <summary>
		/// The four signal handlers share one shape: JoinUtil splits the join into object id and
		/// index, and a missing component or one of another type fails the is check and is ignored.
		/// </summary>
		void IWSServerListener.OnDigitalSignalChange(string PanelId, uint Join, bool State)
		{
			var objID = JoinUtil.GetObjectId(Join);
			var Index = JoinUtil.GetIndex(Join);	

			var component = Registrar.GetComponent(PanelId, objID, ComponentTypes.Digital);

			if (component is DigitalComponent) ((DigitalComponent)(component)).ProcessStateChange(Index, State);
		}

		void IWSServerListener.OnAnalogSignalChange(string PanelId, uint Join, ushort State)
		{
			var objID = JoinUtil.GetObjectId(Join);
			var Index = JoinUtil.GetIndex(Join);
			
			var component = Registrar.GetComponent(PanelId, objID, ComponentTypes.Analog);

			if (component is AnalogComponent) ((AnalogComponent)(component)).ProcessStateChange(Index, State);
		}

		/// <summary>
		/// Uses the SignedAnalog type, so a plain AnalogComponent registered under the same object
		/// id is not reached.
		/// </summary>
		void IWSServerListener.OnSignedAnalogSignalChange(string PanelId, uint Join, short State)
		{
            var objID = JoinUtil.GetObjectId(Join);
            var Index = JoinUtil.GetIndex(Join);

			var component = Registrar.GetComponent(PanelId, objID, ComponentTypes.SignedAnalog);

			if (component is SignedAnalogComponent) ((SignedAnalogComponent)(component)).ProcessStateChange(Index, State);
		}

		void IWSServerListener.OnSerialSignalChange(string PanelId, uint Join, string State)
		{
			var objID = JoinUtil.GetObjectId(Join);
			var Index = JoinUtil.GetIndex(Join);

			var component = Registrar.GetComponent(PanelId, objID, ComponentTypes.Serial);

			if (component is SerialComponent) ((SerialComponent)(component)).ProcessStateChange(Index, State);
		}

		void IWSServerListener.OnClientRegistration(string PanelId, uint clientIndex)
		{
			// With no server configured the list stays empty and the registering client gets no
			// reply.
			var results = new List<MessageBase>();

			if (server != null)
			{
				var components = Registrar.GetComponents(PanelId);

				foreach (var component in components)
				{
					// Each feedback entry becomes one message carrying the panel id, the signal
					// key as index and its current value.
					if (component is DigitalComponent)
					{
						foreach (var sig in ((DigitalComponent)(component)).FeedbackSignalState)
						{
							var message = new DigitalMessage() { Id = PanelId, Index = sig.Key, Value = sig.Value };
							results.Add(message);
						}
					}

					if (component is AnalogComponent)
					{
						foreach (var sig in ((AnalogComponent)(component)).FeedbackSignalState)
						{
							var message = new AnalogMessage() { Id = PanelId, Index = sig.Key, Value = sig.Value };
							results.Add(message);
						}
					}

					if (component is SignedAnalogComponent)
					{
						foreach (var sig in ((SignedAnalogComponent)(component)).FeedbackSignalState)
						{
							var message = new SignedAnalogMessage() { Id = PanelId, Index = sig.Key, Value = sig.Value };
							results.Add(message);
						}
					}

					if (component is SerialComponent)
					{
						foreach (var sig in ((SerialComponent)(component)).FeedbackSignalState)
						{
							var message = new SerialMessage() { Id = PanelId, Index = sig.Key, Value = sig.Value };
							results.Add(message);
						}
					}
				}

				// Runs even when no messages were collected; the sender sends nothing for an empty
				// list.
				server.UpdateAll(clientIndex, results);
			}
		}

		/// <summary>
		/// The overloads are chosen by State's type: bool goes to digital, ushort to analog, short
		/// to signed analog and string to serial.
		/// </summary>
		void IWSServerListener.SetFeedback(string PanelId, uint Index, bool State)
		{
			if (server != null) server.UpdateDigital(PanelId, Index, State);
		}

		void IWSServerListener.SetFeedback(string PanelId, uint Index, ushort State)
		{
			if (server != null) server.UpdateAnalog(PanelId, Index, State);
		}

		void IWSServerListener.SetFeedback(string PanelId, uint Index, short State)
		{
			if (server != null) server.UpdateSignedAnalog(PanelId, Index, State);
		}

		void IWSServerListener.SetFeedback(string PanelId, uint Index, string State)
		{
			if (server != null) server.UpdateSerial(PanelId, Index, State);
		}

		void IWSServerListener.OnServerRunningStateChange()
		{
			// The running state is converted with ToCrestronBool and sent with index 0.
			if (OnServerIsRunningChange != null) OnServerIsRunningChange(this, new DigitalEventArgs(0, CrestronSimplPlusHelper.ToCrestronBool(server.ServerRunningState)));
		}

		void IWSServerListener.OnClientConnectionChange()
		{
			// The current client count is sent as an analog value with index 0.
			if (OnClientCountChange != null) OnClientCountChange(this, new AnalogEventArgs(0, server.ClientConnectionCount));
		}
	
		#endregion
	}
}
