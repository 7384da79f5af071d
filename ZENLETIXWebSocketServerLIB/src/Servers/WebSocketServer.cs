/*
 * Accepts plain TCP connections through TCPServer and feeds each client's received bytes to the
 * base class's Parse. Start queues the first WaitForConnectionAsync; every accepted client then
 * queues its own ReceiveDataAsync and the next accept, and each receive re-queues itself. Status
 * changes notify the listener, and a NO_CONNECT status destroys the client and, unless Stop is in
 * progress, restarts listening if it has stopped. Completed sends go back to the base class
 * through ProcessSender.
 */
using System;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronSockets;

namespace ZENLETIX.WebSocketServerLIB.Servers
{
	public class WebSocketServer : Server
	{
		private TCPServer webSocket = null;
		private bool doShutdown = false;

		public WebSocketServer(IWSServerListener listener, ushort Port, ushort Connections) : base(listener)
		{
			webSocket = new TCPServer("0.0.0.0", Port, 2048, Crestron.SimplSharp.EthernetAdapterType.EthernetUnknownAdapter, Connections);
			webSocket.SocketStatusChange += new TCPServerSocketStatusChangeEventHandler(webSocket_SocketStatusChange);
		}

		private void webSocket_SocketStatusChange(TCPServer myTCPServer, uint clientIndex, SocketStatus serverSocketStatus)
		{
			CrestronConsole.PrintLine("webSocket_SocketStatusChange: {0} | {1} | {2}", clientIndex, serverSocketStatus, webSocket.State);
       		listener.OnClientConnectionChange();

			if (serverSocketStatus == SocketStatus.SOCKET_STATUS_NO_CONNECT)
			{
				// Skipped while doShutdown is set, so the disconnects caused by Stop do not start
				// listening again.
				if (!ServerRunningState && !doShutdown) webSocket.WaitForConnectionAsync(webSocket_TCPServerClientConnectCallback); 
				DistroyClient(clientIndex);
			}
		}

		private void webSocket_TCPServerReceiveCallback(TCPServer myTCPServer, uint clientIndex, int numberOfBytesReceived)
		{
			// Reading stops for this client when nothing arrived or it has disconnected, since the
			// next ReceiveDataAsync is only queued inside this block.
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
					// Runs after success or a swallowed exception alike, keeping the receive chain
					// alive for this client.
					webSocket.ReceiveDataAsync(clientIndex, webSocket_TCPServerReceiveCallback);
				}
			}
		}

		private void webSocket_TCPServerClientConnectCallback(TCPServer myTCPServer, uint clientIndex)
		{
			// Only a nonzero index creates a client and continues the accept chain.
			if (clientIndex != 0)
            {
                CreateClient(clientIndex);
                webSocket.ReceiveDataAsync(clientIndex, webSocket_TCPServerReceiveCallback);
				webSocket.WaitForConnectionAsync(webSocket_TCPServerClientConnectCallback); 
            }
		}

		private void webSocket_TCPServerSendCallback(TCPServer myTCPServer, uint clientIndex, int numberOfBytesSent)
		{
			ProcessSender(clientIndex);
		}

		public override void Start()
		{
			doShutdown = false;

			// Avoids queuing a second accept when already listening; the listener still hears the
			// running state.
			if (!ServerRunningState)
			{
 				webSocket.WaitForConnectionAsync(webSocket_TCPServerClientConnectCallback);
			}

			listener.OnServerRunningStateChange();
		}
		
		public override void Stop()
		{
			// Set before DisconnectAll so the resulting NO_CONNECT events do not re-arm accepting.
			doShutdown = true;
			webSocket.DisconnectAll();
			listener.OnServerRunningStateChange();
		}

		public override bool ServerRunningState
		{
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
			// Nothing is sent for null data or a length of zero or less.
			if (data != null && length > 0) webSocket.SendDataAsync(clientIndex, data, length, webSocket_TCPServerSendCallback);
		}
	}
}
