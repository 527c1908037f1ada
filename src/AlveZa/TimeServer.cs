/*
 * Runs a daytime-style server: it wraps a BaseServer, sends each connecting client the current UTC
 * time as text, then closes that client. The four events of the inner server are relayed unchanged
 * through this class's own events, so callers subscribe here rather than to BaseServer. Construct
 * the object, then call StartServer and StopServer to control listening.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;

namespace AlveZa
{
    public class TimeServer
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private BaseServer _cServer;

        /// <summary>
        /// The setter unsubscribes from the previous server before subscribing to the new one, so a
        /// replaced server stops raising events here. Removal works with freshly created delegates
        /// because delegate equality compares target and method. Synchronized locks the instance so
        /// concurrent assignments cannot interleave the detach and attach steps.
        /// </summary>
        public virtual BaseServer cServer {
            get => _cServer;
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                BaseServer.ClientConnectedEventHandler _ClientConnectedEvent = new BaseServer.ClientConnectedEventHandler(cServer_ClientConnected);
                BaseServer.ClientDisConnectedEventHandler _ClientDisConnectedEvent = new BaseServer.ClientDisConnectedEventHandler(cServer_ClientDisConnected);
                BaseServer.DataReceivedEventHandler _DataReceivedEvent = new BaseServer.DataReceivedEventHandler(cServer_DataReceived);
                BaseServer.StatusUpdateEventHandler _StatusUpdateEvent = new BaseServer.StatusUpdateEventHandler(cServer_StatusUpdate);
                if (_cServer != null)
                {
                    _cServer.ClientConnected -= _ClientConnectedEvent;
                    _cServer.ClientDisConnected -= _ClientDisConnectedEvent;
                    _cServer.DataReceived -= _DataReceivedEvent;
                    _cServer.StatusUpdate -= _StatusUpdateEvent;
                }

                _cServer = value;
                if (_cServer != null)
                {
                    _cServer.ClientConnected += _ClientConnectedEvent;
                    _cServer.ClientDisConnected += _ClientDisConnectedEvent;
                    _cServer.DataReceived += _DataReceivedEvent;
                    _cServer.StatusUpdate += _StatusUpdateEvent;
                }
            }
        }

        public event StatusUpdateEventHandler StatusUpdate;

        public event DataReceivedEventHandler DataReceived;

        public event ClientConnectedEventHandler ClientConnected;

        public event ClientDisConnectedEventHandler ClientDisConnected;

        /// <summary>
        /// Subscribers to ClientConnected run first, before the time is sent and the connection
        /// closed, so they still see an open connection.
        /// </summary>
        private void cServer_ClientConnected(UserConnection sender)
        {
            ClientConnected?.Invoke(sender);
            // The time is converted to UTC and formatted with the current culture's default
            // ToString, so the text layout varies by machine settings.
            sender.SendData(DateAndTime.Now.ToUniversalTime().ToString());
            cServer.CloseClient(sender);
        }

        private void cServer_ClientDisConnected(UserConnection sender)
        {
            ClientDisConnected?.Invoke(sender);
        }

        private void cServer_DataReceived(UserConnection sender, string Data)
        {
            DataReceived?.Invoke(sender, Data);
        }

        private void cServer_StatusUpdate(string sStatus)
        {
            StatusUpdate?.Invoke(sStatus);
        }

        public TimeServer()
        {
            // Assigning through the property rather than the field is what wires the four relayed
            // handlers; port 13 is the standard daytime protocol port.
            cServer = new BaseServer();
            cServer.Port = 13;
        }

        public void StartServer()
        {
            cServer.StartServer();
        }

        public void StopServer()
        {
            cServer.StopServer();
        }

        public delegate void ClientConnectedEventHandler(UserConnection sender);

        public delegate void ClientDisConnectedEventHandler(UserConnection sender);

        public delegate void DataReceivedEventHandler(UserConnection sender, string Data);

        public delegate void StatusUpdateEventHandler(string sStatus);
    }
}
