/*
 * Accepts TCP clients on Port from every interface and wraps each one in a UserConnection. Each
 * client is served on its own background thread, which turns every chunk it reads into a UTF-8
 * string and raises DataReceived until the client closes. StartServer starts the accept thread.
 * StopServer stops the listener, which ends that thread, and then closes every client. The clients
 * list, guarded by a lock on itself, is shared by all these threads. Whichever caller removes a
 * client from it is the one that closes it and raises ClientDisConnected. Events arrive on the
 * accept and client threads, not on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AlveZa
{
    /// <summary>
    /// The TCP server that EchoServer, TelnetServer and TimeServer wrap. It listens on Port, serves
    /// each client on a background thread and raises every received chunk as text.
    /// </summary>
    public class BaseServer
    {
        /// <summary>
        /// Port is read by StartServer and by the status messages. Changing it while the server is
        /// listening does not move the listener.
        /// </summary>
        public int Port;

        private TcpListener listener;
        private readonly List<UserConnection> clients = new List<UserConnection>();

        public delegate void ClientConnectedEventHandler(UserConnection sender);
        public delegate void ClientDisConnectedEventHandler(UserConnection sender);
        public delegate void DataReceivedEventHandler(UserConnection sender, string Data);
        public delegate void StatusUpdateEventHandler(string sStatus);

        public event ClientConnectedEventHandler ClientConnected;
        public event ClientDisConnectedEventHandler ClientDisConnected;
        public event DataReceivedEventHandler DataReceived;
        public event StatusUpdateEventHandler StatusUpdate;

        public void StartServer()
        {
            listener = new TcpListener(IPAddress.Any, Port);
            // Lets StopServer free the port even while closed connections linger in TIME_WAIT.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            // Background threads let the process exit even if StopServer is never called.
            new Thread(Listen) { IsBackground = true }.Start();
            StatusUpdate?.Invoke("Listening on port " + Port);
        }

        public void StopServer()
        {
            // Stopping the listener makes the blocked AcceptTcpClient in Listen throw, which ends
            // that loop. The null check covers a StopServer with no StartServer before it.
            listener?.Stop();
            UserConnection[] open;
            lock (clients)
            {
                // The list is copied under the lock because CloseClient removes items from it, and
                // enumerating the list while it changes would throw.
                open = clients.ToArray();
            }
            foreach (UserConnection client in open)
            {
                CloseClient(client);
            }
            StatusUpdate?.Invoke("Stopped listening on port " + Port);
        }

        /// <summary>
        /// Closes the connection and raises ClientDisConnected once, however often it is called.
        /// </summary>
        public void CloseClient(UserConnection client)
        {
            lock (clients)
            {
                // Remove returns false when the client was already closed. For example, StopServer
                // closes it, Serve's Read then fails, and Serve calls CloseClient again, which
                // stops here. So the events fire only once per client.
                if (!clients.Remove(client))
                {
                    return;
                }
            }
            // The socket is closed and the events are raised outside the lock, so handlers never
            // run while holding it.
            client.Close();
            ClientDisConnected?.Invoke(client);
            StatusUpdate?.Invoke("Client disconnected: " + client.Address);
        }

        private void Listen()
        {
            try
            {
                while (true)
                {
                    UserConnection client = new UserConnection(listener.AcceptTcpClient());
                    lock (clients)
                    {
                        clients.Add(client);
                    }
                    // The client is added to the list before its thread starts, so the CloseClient
                    // at the end of Serve always finds it.
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // StopServer closed the listener.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(UserConnection client)
        {
            try
            {
                StatusUpdate?.Invoke("Client connected: " + client.Address);
                ClientConnected?.Invoke(client);
                byte[] buffer = new byte[4096];
                int read;
                // Read returns 0 when the client shuts down its side, which ends the loop
                // normally. The chunks follow TCP reads, not sends, so one send can arrive split
                // or merged with another. A multi-byte character split between two reads decodes
                // as replacement characters.
                while ((read = client.Stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    DataReceived?.Invoke(client, Encoding.UTF8.GetString(buffer, 0, read));
                }
            }
            catch (IOException)
            {
                // The client reset the connection, or it was closed here.
            }
            catch (ObjectDisposedException)
            {
            }
            // This runs after a normal end or a caught error, and releases the client and raises
            // ClientDisConnected.
            CloseClient(client);
        }
    }
}
