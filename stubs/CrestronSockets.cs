// Stand-in for the control system's SDK (Crestron.SimplSharp.CrestronSockets): TCP servers on real
// sockets, plain and TLS, that behave as the project's callers expect. Only called members are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Crestron.SimplSharp.CrestronSockets
{
    [Flags]
    public enum ServerState
    {
        SERVER_LISTENING = 1,
        SERVER_NOT_LISTENING = 2
    }

    /// <summary>
    /// Only these two states exist in this stub. The SDK's SocketStatus also has values such as
    /// waiting and broken remotely, so a status handler here only ever sees connected or not
    /// connected.
    /// </summary>
    public enum SocketStatus
    {
        SOCKET_STATUS_CONNECTED,
        SOCKET_STATUS_NO_CONNECT
    }

    public delegate void TCPServerSocketStatusChangeEventHandler(TCPServer myTCPServer, uint clientIndex, SocketStatus serverSocketStatus);
    public delegate void SecureTCPServerSocketStatusChangeEventHandler(SecureTCPServer myTCPServer, uint clientIndex, SocketStatus serverSocketStatus);

    /// <summary>
    /// Clients get the lowest free index from 1; a connect callback with index 0 means no client
    /// was accepted. A dropped client's index stays reserved until its last receive callback has
    /// returned, so what that callback still does to the index never reaches a new client. The
    /// status change fires on each connect and on each disconnect, whoever ended it.
    /// </summary>
    public abstract class SocketServer<TServer> where TServer : SocketServer<TServer>
    {
        private class Client
        {
            public Socket Socket;
            public Stream Stream;
            public byte[] Buffer;
            public int Receiving;
        }

        private readonly object sync = new object();
        private readonly Dictionary<uint, Client> clients = new Dictionary<uint, Client>();
        private readonly HashSet<uint> reserved = new HashSet<uint>();
        private readonly IPAddress address;
        private readonly int port;
        private readonly int bufferSize;
        private readonly int maxConnections;
        private TcpListener listener;

        /// <summary>
        /// The adapter argument is ignored here and the listener binds to the parsed address alone.
        /// On the processor, the adapter chooses the network interface the server uses.
        /// </summary>
        protected SocketServer(string address, int port, int bufferSize, EthernetAdapterType adapter, int maxConnections)
        {
            this.address = IPAddress.Parse(address);
            this.port = port;
            this.bufferSize = bufferSize;
            this.maxConnections = maxConnections;
        }

        protected abstract void RaiseStatusChange(uint clientIndex, SocketStatus status);

        protected virtual Task<Stream> OpenStream(Socket socket)
        {
            return Task.FromResult<Stream>(new NetworkStream(socket, true));
        }

        public ServerState State
        {
            get { lock (sync) return listener != null ? ServerState.SERVER_LISTENING : ServerState.SERVER_NOT_LISTENING; }
        }

        public int NumberOfClientsConnected
        {
            get { lock (sync) return clients.Count; }
        }

        public bool ClientConnected(uint clientIndex)
        {
            return Find(clientIndex) != null;
        }

        public byte[] GetIncomingDataBufferForSpecificClient(uint clientIndex)
        {
            Client client = Find(clientIndex);
            return client == null ? null : client.Buffer;
        }

        /// <summary>
        /// Listens and hands the next client to the callback. A full server stops listening until
        /// a client leaves and this is called again.
        /// </summary>
        public void WaitForConnectionAsync(Action<TServer, uint> callback)
        {
            TcpListener current;
            lock (sync)
            {
                if (clients.Count >= maxConnections)
                {
                    StopListening();
                    return;
                }
                if (listener == null)
                {
                    listener = new TcpListener(address, port);
                    listener.Start();
                }
                current = listener;
            }
            Accept(current, callback);
        }

        private async void Accept(TcpListener current, Action<TServer, uint> callback)
        {
            await Task.Yield();
            while (true)
            {
                Client client = new Client { Buffer = new byte[bufferSize] };
                try
                {
                    client.Socket = await current.AcceptSocketAsync();
                }
                catch
                {
                    callback((TServer)this, 0);
                    return;
                }
                try
                {
                    client.Stream = await OpenStream(client.Socket);
                }
                catch
                {
                    // The handshake failed: this client is dropped and the wait goes on.
                    client.Socket.Close();
                    continue;
                }

                uint index = 0;
                lock (sync)
                {
                    if (listener == current)
                    {
                        for (uint i = 1; index == 0; i++) if (!clients.ContainsKey(i) && !reserved.Contains(i)) index = i;
                        clients.Add(index, client);
                        if (clients.Count >= maxConnections) StopListening();
                    }
                }
                if (index == 0)
                {
                    client.Stream.Dispose();
                    callback((TServer)this, 0);
                    return;
                }
                RaiseStatusChange(index, SocketStatus.SOCKET_STATUS_CONNECTED);
                callback((TServer)this, index);
                return;
            }
        }

        /// <summary>
        /// Reads once into the client's buffer; 0 bytes means the peer closed, and the client is
        /// disconnected before the callback runs.
        /// </summary>
        public void ReceiveDataAsync(uint clientIndex, Action<TServer, uint, int> callback)
        {
            Client client;
            lock (sync)
            {
                if (!clients.TryGetValue(clientIndex, out client)) return;
                client.Receiving++;
            }
            Receive(client, clientIndex, callback);
        }

        private async void Receive(Client client, uint clientIndex, Action<TServer, uint, int> callback)
        {
            await Task.Yield();
            int count = 0;
            try
            {
                count = await client.Stream.ReadAsync(client.Buffer, 0, client.Buffer.Length);
            }
            catch
            {
            }
            if (count <= 0) Drop(clientIndex, client);
            try
            {
                callback((TServer)this, clientIndex, count);
            }
            finally
            {
                lock (sync) if (--client.Receiving == 0) reserved.Remove(clientIndex);
            }
        }

        public void SendDataAsync(uint clientIndex, byte[] data, int length, Action<TServer, uint, int> callback)
        {
            Client client = Find(clientIndex);
            if (client == null) return;
            try
            {
                lock (client) client.Stream.Write(data, 0, length);
            }
            catch
            {
                Drop(clientIndex, client);
                return;
            }
            ThreadPool.QueueUserWorkItem(delegate { callback((TServer)this, clientIndex, length); });
        }

        public void Disconnect(uint clientIndex)
        {
            Client client = Find(clientIndex);
            if (client != null) Drop(clientIndex, client);
        }

        /// <summary>
        /// Stops listening and disconnects every client.
        /// </summary>
        public void DisconnectAll()
        {
            List<KeyValuePair<uint, Client>> all;
            lock (sync)
            {
                StopListening();
                all = new List<KeyValuePair<uint, Client>>(clients);
            }
            foreach (KeyValuePair<uint, Client> pair in all) Drop(pair.Key, pair.Value);
        }

        private Client Find(uint clientIndex)
        {
            Client client;
            lock (sync) return clients.TryGetValue(clientIndex, out client) ? client : null;
        }

        private void StopListening()
        {
            if (listener == null) return;
            listener.Stop();
            listener = null;
        }

        private void Drop(uint clientIndex, Client client)
        {
            lock (sync)
            {
                Client current;
                if (!clients.TryGetValue(clientIndex, out current) || current != client) return;
                clients.Remove(clientIndex);
                if (client.Receiving > 0) reserved.Add(clientIndex);
            }
            client.Stream.Dispose();
            RaiseStatusChange(clientIndex, SocketStatus.SOCKET_STATUS_NO_CONNECT);
        }
    }

    public class TCPServer : SocketServer<TCPServer>
    {
        public event TCPServerSocketStatusChangeEventHandler SocketStatusChange;

        public TCPServer(string address, int port, int bufferSize, EthernetAdapterType adapter, int maxConnections)
            : base(address, port, bufferSize, adapter, maxConnections)
        {
        }

        protected override void RaiseStatusChange(uint clientIndex, SocketStatus status)
        {
            TCPServerSocketStatusChangeEventHandler handler = SocketStatusChange;
            if (handler != null) handler(this, clientIndex, status);
        }
    }

    /// <summary>
    /// TLS over each accepted socket, with a self-signed certificate made once at first use.
    /// </summary>
    public class SecureTCPServer : SocketServer<SecureTCPServer>
    {
        private static readonly Lazy<X509Certificate2> certificate = new Lazy<X509Certificate2>(MakeCertificate);

        public event SecureTCPServerSocketStatusChangeEventHandler SocketStatusChange;

        public SecureTCPServer(string address, int port, int bufferSize, EthernetAdapterType adapter, int maxConnections)
            : base(address, port, bufferSize, adapter, maxConnections)
        {
        }

        protected override void RaiseStatusChange(uint clientIndex, SocketStatus status)
        {
            SecureTCPServerSocketStatusChangeEventHandler handler = SocketStatusChange;
            if (handler != null) handler(this, clientIndex, status);
        }

        protected override async Task<Stream> OpenStream(Socket socket)
        {
            SslStream stream = new SslStream(new NetworkStream(socket, true));
            await stream.AuthenticateAsServerAsync(certificate.Value);
            return stream;
        }

        private static X509Certificate2 MakeCertificate()
        {
            using (RSA key = RSA.Create(2048))
            {
                CertificateRequest request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
                    return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
            }
        }
    }
}
