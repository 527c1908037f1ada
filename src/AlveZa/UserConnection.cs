/*
 * Holds one accepted TcpClient with its stream and remote address, all fixed when the connection
 * is built, plus per-client state that other classes keep on it.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using AlveZa.Components.Communications;

namespace AlveZa
{
    /// <summary>
    /// One client connected to a BaseServer.
    /// </summary>
    public class UserConnection
    {
        /// <summary>
        /// TelnetServer's line buffer.
        /// </summary>
        public string sExtraData = "";

        /// <summary>
        /// The client's pending requests, kept by RequestCollection.
        /// </summary>
        public List<Request> requests = new List<Request>();
        /// <summary>
        /// This stays at its default until a request is added through RequestCollection, as the
        /// tests check.
        /// </summary>
        public DateTime lastRequestTime;

        private readonly TcpClient client;
        internal readonly NetworkStream Stream;
        internal readonly string Address;

        internal UserConnection(TcpClient tcpClient)
        {
            client = tcpClient;
            Stream = tcpClient.GetStream();
            // The address is read once here because CloseClient logs it after the socket is
            // closed, when RemoteEndPoint can no longer be read.
            Address = tcpClient.Client.RemoteEndPoint.ToString();
        }

        public void SendData(string Data)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(Data);
            // Locking the stream keeps sends from different threads from interleaving their bytes.
            // Write throws once the connection has been closed.
            lock (Stream)
            {
                Stream.Write(bytes, 0, bytes.Length);
            }
        }

        internal void Close()
        {
            client.Close();
        }
    }
}
