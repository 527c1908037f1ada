/*
 * Runs an echo service: a BaseServer listening on port 7 does the network work, and the handlers
 * here send every chunk a client sends straight back to that client. The BaseServer's connect,
 * disconnect, data and status notifications are re-raised as this class's own events. Data flows
 * from the BaseServer's DataReceived into cServer_DataReceived, which echoes the chunk first and
 * then notifies subscribers. Setting cServer moves four handlers from the old server to the new
 * one, so callbacks come only from the server currently held. The constructor creates and
 * configures the server, and StartServer and StopServer then pass straight through to it.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;

namespace AlveZa
{
    public class EchoServer
    {
        /// <summary>
        /// Holds the wrapped server and keeps this object subscribed to that one instance only.
        /// Assigning null detaches from the current server without attaching to another.
        /// </summary>
        public virtual BaseServer cServer
        {
            get
            {
                return this._cServer;
            }
            // Synchronized locks on this instance, so two concurrent assignments cannot interleave
            // their unsubscribe and subscribe steps and leave handlers attached to both servers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Fresh delegates are built on every assignment. The -= below still detaches the
                // earlier ones, because delegate removal matches by target object and method, not
                // by reference.
                BaseServer.ClientConnectedEventHandler clientConnected = new BaseServer.ClientConnectedEventHandler(this.cServer_ClientConnected);
                BaseServer.ClientDisConnectedEventHandler clientDisConnected = new BaseServer.ClientDisConnectedEventHandler(this.cServer_ClientDisConnected);
                BaseServer.DataReceivedEventHandler dataReceived = new BaseServer.DataReceivedEventHandler(this.cServer_DataReceived);
                BaseServer.StatusUpdateEventHandler statusUpdate = new BaseServer.StatusUpdateEventHandler(this.cServer_StatusUpdate);
                // Unsubscribing before subscribing means that assigning the same server again
                // still leaves one subscription per event, not two.
                if (this._cServer != null)
                {
                    this._cServer.ClientConnected -= clientConnected;
                    this._cServer.ClientDisConnected -= clientDisConnected;
                    this._cServer.DataReceived -= dataReceived;
                    this._cServer.StatusUpdate -= statusUpdate;
                }
                this._cServer = value;
                if (this._cServer != null)
                {
                    this._cServer.ClientConnected += clientConnected;
                    this._cServer.ClientDisConnected += clientDisConnected;
                    this._cServer.DataReceived += dataReceived;
                    this._cServer.StatusUpdate += statusUpdate;
                }
            }
        }

        /// <summary>
        /// Backing store for cServer. Write through the property instead, because assigning this
        /// field directly skips the event wiring.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private BaseServer _cServer;

        /// <summary>
        /// Raised after a client connects, passing the BaseServer's connection object unchanged.
        /// </summary>
        public delegate void ClientConnectedEventHandler(UserConnection sender);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ClientConnectedEventHandler ClientConnectedEvent;
        /// <summary>
        /// The accessors update the delegate field without a lock: each pass combines or removes
        /// against a snapshot, and CompareExchange stores the result only if the field still holds
        /// that snapshot.
        /// </summary>
        public event ClientConnectedEventHandler ClientConnected
        {
            add
            {
                ClientConnectedEventHandler handler2;
                ClientConnectedEventHandler clientConnectedEvent = this.ClientConnectedEvent;
                do
                {
                    handler2 = clientConnectedEvent;
                    ClientConnectedEventHandler handler3 = (ClientConnectedEventHandler)Delegate.Combine(handler2, value);
                    // If another thread changed the field in the meantime, CompareExchange returns
                    // that newer value, which differs from handler2, so the loop retries on it.
                    // For example, two threads adding A and B to an empty field both start from
                    // null; one stores A, and the other gets A back and retries to store A+B.
                    clientConnectedEvent = Interlocked.CompareExchange<ClientConnectedEventHandler>(ref this.ClientConnectedEvent, handler3, handler2);
                }
                while (clientConnectedEvent != handler2);
            }
            remove
            {
                ClientConnectedEventHandler handler2;
                ClientConnectedEventHandler clientConnectedEvent = this.ClientConnectedEvent;
                do
                {
                    handler2 = clientConnectedEvent;
                    // Removing a handler that is not subscribed leaves the list unchanged.
                    // Removing the last one leaves null, which the forwarders' ?.Invoke tolerates.
                    ClientConnectedEventHandler handler3 = (ClientConnectedEventHandler)Delegate.Remove(handler2, value);
                    clientConnectedEvent = Interlocked.CompareExchange<ClientConnectedEventHandler>(ref this.ClientConnectedEvent, handler3, handler2);
                }
                while (clientConnectedEvent != handler2);
            }
        }

        /// <summary>
        /// Raised when the BaseServer reports that a client has gone, with the same connection
        /// object.
        /// </summary>
        public delegate void ClientDisConnectedEventHandler(UserConnection sender);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ClientDisConnectedEventHandler ClientDisConnectedEvent;
        /// <summary>
        /// Uses the same compare-and-swap accessors as ClientConnected.
        /// </summary>
        public event ClientDisConnectedEventHandler ClientDisConnected
        {
            add
            {
                ClientDisConnectedEventHandler handler2;
                ClientDisConnectedEventHandler clientDisConnectedEvent = this.ClientDisConnectedEvent;
                do
                {
                    handler2 = clientDisConnectedEvent;
                    ClientDisConnectedEventHandler handler3 = (ClientDisConnectedEventHandler)Delegate.Combine(handler2, value);
                    clientDisConnectedEvent = Interlocked.CompareExchange<ClientDisConnectedEventHandler>(ref this.ClientDisConnectedEvent, handler3, handler2);
                }
                while (clientDisConnectedEvent != handler2);
            }
            remove
            {
                ClientDisConnectedEventHandler handler2;
                ClientDisConnectedEventHandler clientDisConnectedEvent = this.ClientDisConnectedEvent;
                do
                {
                    handler2 = clientDisConnectedEvent;
                    ClientDisConnectedEventHandler handler3 = (ClientDisConnectedEventHandler)Delegate.Remove(handler2, value);
                    clientDisConnectedEvent = Interlocked.CompareExchange<ClientDisConnectedEventHandler>(ref this.ClientDisConnectedEvent, handler3, handler2);
                }
                while (clientDisConnectedEvent != handler2);
            }
        }

        /// <summary>
        /// Raised with each chunk after it has already been echoed, so subscribers see data that
        /// has been sent back to the client.
        /// </summary>
        public delegate void DataReceivedEventHandler(UserConnection sender, string Data);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DataReceivedEventHandler DataReceivedEvent;
        public event DataReceivedEventHandler DataReceived
        {
            add
            {
                DataReceivedEventHandler handler2;
                DataReceivedEventHandler dataReceivedEvent = this.DataReceivedEvent;
                do
                {
                    handler2 = dataReceivedEvent;
                    DataReceivedEventHandler handler3 = (DataReceivedEventHandler)Delegate.Combine(handler2, value);
                    dataReceivedEvent = Interlocked.CompareExchange<DataReceivedEventHandler>(ref this.DataReceivedEvent, handler3, handler2);
                }
                while (dataReceivedEvent != handler2);
            }
            remove
            {
                DataReceivedEventHandler handler2;
                DataReceivedEventHandler dataReceivedEvent = this.DataReceivedEvent;
                do
                {
                    handler2 = dataReceivedEvent;
                    DataReceivedEventHandler handler3 = (DataReceivedEventHandler)Delegate.Remove(handler2, value);
                    dataReceivedEvent = Interlocked.CompareExchange<DataReceivedEventHandler>(ref this.DataReceivedEvent, handler3, handler2);
                }
                while (dataReceivedEvent != handler2);
            }
        }

        /// <summary>
        /// Passes the BaseServer's status text through without change.
        /// </summary>
        public delegate void StatusUpdateEventHandler(string sStatus);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private StatusUpdateEventHandler StatusUpdateEvent;
        public event StatusUpdateEventHandler StatusUpdate
        {
            add
            {
                StatusUpdateEventHandler handler2;
                StatusUpdateEventHandler statusUpdateEvent = this.StatusUpdateEvent;
                do
                {
                    handler2 = statusUpdateEvent;
                    StatusUpdateEventHandler handler3 = (StatusUpdateEventHandler)Delegate.Combine(handler2, value);
                    statusUpdateEvent = Interlocked.CompareExchange<StatusUpdateEventHandler>(ref this.StatusUpdateEvent, handler3, handler2);
                }
                while (statusUpdateEvent != handler2);
            }
            remove
            {
                StatusUpdateEventHandler handler2;
                StatusUpdateEventHandler statusUpdateEvent = this.StatusUpdateEvent;
                do
                {
                    handler2 = statusUpdateEvent;
                    StatusUpdateEventHandler handler3 = (StatusUpdateEventHandler)Delegate.Remove(handler2, value);
                    statusUpdateEvent = Interlocked.CompareExchange<StatusUpdateEventHandler>(ref this.StatusUpdateEvent, handler3, handler2);
                }
                while (statusUpdateEvent != handler2);
            }
        }

        /// <summary>
        /// Each forwarder reads the event field once, with ?.Invoke, so a subscriber removed on
        /// another thread between the null check and the call cannot cause a null invocation.
        /// </summary>
        private void cServer_ClientConnected(UserConnection sender)
        {
            this.ClientConnectedEvent?.Invoke(sender);
        }

        private void cServer_ClientDisConnected(UserConnection sender)
        {
            this.ClientDisConnectedEvent?.Invoke(sender);
        }

        private void cServer_DataReceived(UserConnection sender, string Data)
        {
            // Echoes before notifying. If SendData throws, DataReceived subscribers are not called
            // for that chunk.
            sender.SendData(Data);
            this.DataReceivedEvent?.Invoke(sender, Data);
        }

        private void cServer_StatusUpdate(string sStatus)
        {
            this.StatusUpdateEvent?.Invoke(sStatus);
        }

        /// <summary>
        /// Passes straight through to the current server. cServer must be non-null here, or a
        /// NullReferenceException is thrown; the same holds for StopServer.
        /// </summary>
        public void StartServer()
        {
            this.cServer.StartServer();
        }

        public void StopServer()
        {
            this.cServer.StopServer();
        }

        public EchoServer()
        {
            // Assigning through the property attaches the four handlers from the start. Port 7 is
            // the well-known echo port and is set before the caller can start the server.
            this.cServer = new BaseServer();
            this.cServer.Port = 7;
        }
    }
}
