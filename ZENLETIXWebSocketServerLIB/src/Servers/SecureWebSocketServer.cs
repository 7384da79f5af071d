/*
 * Accepts TLS TCP connections through SecureTCPServer and passes each client's received bytes to
 * the base class's Parse. Accepting works as a chain: Start queues one WaitForConnectionAsync, and
 * each accepted client queues the next accept plus its own ReceiveDataAsync, which re-queues
 * itself after every read. Socket status changes notify the listener, and a NO_CONNECT status
 * destroys that client and may re-arm accepting. Sends complete through a callback into the base
 * class's ProcessSender.
 */
using System;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronSockets;

namespace ZENLETIX.WebSocketServerLIB.Servers
{
	public class SecureWebSocketServer : Server
	{
		private SecureTCPServer webSocket = null;
		private bool doShutdown = false;

		public SecureWebSocketServer(IWSServerListener listener, ushort Port, ushort Connections) : base(listener)
		{
			webSocket = new SecureTCPServer("0.0.0.0", Port, 2048, Crestron.SimplSharp.EthernetAdapterType.EthernetUnknownAdapter, Connections);
			webSocket.SocketStatusChange += new SecureTCPServerSocketStatusChangeEventHandler(webSocket_SocketStatusChange);
		}

		private void webSocket_SocketStatusChange(SecureTCPServer myTCPServer, uint clientIndex, SocketStatus serverSocketStatus)
		{
			CrestronConsole.PrintLine("webSocket_SocketStatusChange: {0} | {1} | {2}", clientIndex, serverSocketStatus, webSocket.State);
       		listener.OnClientConnectionChange();

			if (serverSocketStatus == SocketStatus.SOCKET_STATUS_NO_CONNECT)
			{
				// Re-arms accepting only when the server is not listening and Stop has not set
				// doShutdown, so a dropped client frees a slot that can be taken again.
				if (!ServerRunningState && !doShutdown) webSocket.WaitForConnectionAsync(webSocket_TCPServerClientConnectCallback); 
				DistroyClient(clientIndex);
			}
		}

		private void webSocket_TCPServerReceiveCallback(SecureTCPServer myTCPServer, uint clientIndex, int numberOfBytesReceived)
		{
			// A zero or negative byte count, or a client that is no longer connected, ends this
			// client's receive chain because no new ReceiveDataAsync is queued.
			if (numberOfBytesReceived > 0 && myTCPServer.ClientConnected(clientIndex))
			{
				try
				{
                	var bytes = myTCPServer.GetIncomingDataBufferForSpecificClient(clientIndex);

                	Parse(clientIndex, bytes, numberOfBytesReceived);
				}
				catch
				{
				}
				finally
				{
					// Queued in finally so a parse failure, swallowed by the empty catch, does not
					// stop further reads from this client.
					webSocket.ReceiveDataAsync(clientIndex, webSocket_TCPServerReceiveCallback);
				}
			}
		}

		private void webSocket_TCPServerClientConnectCallback(SecureTCPServer myTCPServer, uint clientIndex)
		{
			// Index 0 is not treated as a client; in that case neither receiving nor another
			// accept is queued from here.
			if (clientIndex != 0)
            {
                CreateClient(clientIndex);
                webSocket.ReceiveDataAsync(clientIndex, webSocket_TCPServerReceiveCallback);
				webSocket.WaitForConnectionAsync(webSocket_TCPServerClientConnectCallback); 
            }
		}

		private void webSocket_TCPServerSendCallback(SecureTCPServer myTCPServer, uint clientIndex, int numberOfBytesSent)
		{
			ProcessSender(clientIndex);
		}

		public override void Start()
		{
			doShutdown = false;

			// Queues an accept only when not already listening, so repeated Start calls do not
			// stack waits; the listener is notified either way.
			if (!ServerRunningState)
			{
 				webSocket.WaitForConnectionAsync(webSocket_TCPServerClientConnectCallback);
			}
			
			listener.OnServerRunningStateChange();
		}
		
		public override void Stop()
		{
			doShutdown = true;
			// DisconnectAll also stops listening; doShutdown keeps the disconnects it causes from
			// queuing a new accept.
			webSocket.DisconnectAll();
			listener.OnServerRunningStateChange();
		}

		public override bool ServerRunningState
		{
			// Running means the SERVER_NOT_LISTENING flag is clear in State, even if other state
			// flags are set.
			get { return ((webSocket.State & ServerState.SERVER_NOT_LISTENING) != ServerState.SERVER_NOT_LISTENING); }
		}

		public override ushort ClientConnectionCount
		{
			get { return Convert.ToUInt16(webSocket.NumberOfClientsConnected); }
		}

		public override void DropConnection(uint clientIndex)
		{
			webSocket.Disconnect(clientIndex);
			base.DropConnection(clientIndex);
		}

		public override void SendMessage(uint clientIndex, byte[] data, int length)
		{
			// Null data or a non-positive length sends nothing, and no send callback follows.
			if (data != null && length > 0) webSocket.SendDataAsync(clientIndex, data, length, webSocket_TCPServerSendCallback);
		}
	}
}
