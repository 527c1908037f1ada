/*
 * Turns a BaseServer's raw notifications into telnet-style events. The BaseServer does the network
 * work, and the handlers here run for each notification it raises: connect sends the greeting, and
 * data is optionally echoed, re-raised as a raw chunk and then folded into a line buffer.
 * Per-client line state lives in each UserConnection's sExtraData, not in this class, so one
 * instance serves many clients without mixing their input. Raw chunks go out through DataReceived
 * before line assembly, and finished lines go out through CommandReceived. Assigning cServer moves
 * the handlers between servers, and StartServer and StopServer pass straight through.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.VisualBasic;

namespace AlveZa
{
    /// <summary>
    /// Wraps a BaseServer on port 23. It greets each client, can echo typing, and gathers
    /// received chunks into a per-connection line that is raised as CommandReceived when a line
    /// ending arrives.
    /// </summary>
    public class TelnetServer
    {
        /// <summary>
        /// Sent to each client right after it connects. It is read at connect time, so a change
        /// applies only to later connections. The default text ends with a blank line.
        /// </summary>
        public string WelcomeMessage;

        /// <summary>
        /// When true, each received chunk is sent back to its client, except a lone \r or \n. The
        /// constructor sets it to false.
        /// </summary>
        public bool EchoMessage;
        /// <summary>
        /// The setter detaches the four handlers from the old server and attaches them to the new
        /// one while holding a lock on this instance, so only the held server drives these events.
        /// Freshly built delegates still remove the old subscriptions, because delegate equality
        /// compares target and method.
        /// </summary>
        public virtual BaseServer cServer
        {
            get
            {
                return this._cServer;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                BaseServer.ClientConnectedEventHandler clientConnected = new BaseServer.ClientConnectedEventHandler(this.cServer_ClientConnected);
                BaseServer.ClientDisConnectedEventHandler clientDisConnected = new BaseServer.ClientDisConnectedEventHandler(this.cServer_ClientDisConnected);
                BaseServer.DataReceivedEventHandler dataReceived = new BaseServer.DataReceivedEventHandler(this.cServer_DataReceived);
                BaseServer.StatusUpdateEventHandler statusUpdate = new BaseServer.StatusUpdateEventHandler(this.cServer_StatusUpdate);
                // Unsubscribing first keeps a reassignment of the same server from doubling every
                // subscription.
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
        /// Write through cServer, not this field, or the handlers are not moved.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private BaseServer _cServer;

        public delegate void ClientConnectedEventHandler(UserConnection sender);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ClientConnectedEventHandler ClientConnectedEvent;
        /// <summary>
        /// The accessors use a compare-and-swap loop: they combine or remove against a snapshot and
        /// store the result only if the field still equals that snapshot. Otherwise they retry with
        /// the value CompareExchange returned, so concurrent subscribers are never lost.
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
                    ClientConnectedEventHandler handler3 = (ClientConnectedEventHandler)Delegate.Remove(handler2, value);
                    clientConnectedEvent = Interlocked.CompareExchange<ClientConnectedEventHandler>(ref this.ClientConnectedEvent, handler3, handler2);
                }
                while (clientConnectedEvent != handler2);
            }
        }

        public delegate void ClientDisConnectedEventHandler(UserConnection sender);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ClientDisConnectedEventHandler ClientDisConnectedEvent;
        /// <summary>
        /// Raised when the BaseServer reports that a client has left. The connection's sExtraData
        /// is not cleared by this class.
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
        /// Raised with one assembled line, with its line endings removed and its surrounding spaces
        /// trimmed. It is never raised with an empty string.
        /// </summary>
        public delegate void CommandReceivedEventHandler(UserConnection sender, string Data);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CommandReceivedEventHandler CommandReceivedEvent;
        public event CommandReceivedEventHandler CommandReceived
        {
            add
            {
                CommandReceivedEventHandler handler2;
                CommandReceivedEventHandler commandReceivedEvent = this.CommandReceivedEvent;
                do
                {
                    handler2 = commandReceivedEvent;
                    CommandReceivedEventHandler handler3 = (CommandReceivedEventHandler)Delegate.Combine(handler2, value);
                    commandReceivedEvent = Interlocked.CompareExchange<CommandReceivedEventHandler>(ref this.CommandReceivedEvent, handler3, handler2);
                }
                while (commandReceivedEvent != handler2);
            }
            remove
            {
                CommandReceivedEventHandler handler2;
                CommandReceivedEventHandler commandReceivedEvent = this.CommandReceivedEvent;
                do
                {
                    handler2 = commandReceivedEvent;
                    CommandReceivedEventHandler handler3 = (CommandReceivedEventHandler)Delegate.Remove(handler2, value);
                    commandReceivedEvent = Interlocked.CompareExchange<CommandReceivedEventHandler>(ref this.CommandReceivedEvent, handler3, handler2);
                }
                while (commandReceivedEvent != handler2);
            }
        }

        /// <summary>
        /// Raised for every raw chunk, including bare line endings, before the chunk is added to
        /// the line buffer.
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
        /// Forwards the BaseServer's status text unchanged.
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

        private void cServer_ClientConnected(UserConnection sender)
        {
            // Subscribers run before the welcome is sent, so anything a ClientConnected handler
            // sends through sender is issued ahead of the greeting.
            this.ClientConnectedEvent?.Invoke(sender);
            sender.SendData(this.WelcomeMessage);
        }

        private void cServer_ClientDisConnected(UserConnection sender)
        {
            this.ClientDisConnectedEvent?.Invoke(sender);
        }

        private void cServer_DataReceived(UserConnection sender, string Data)
        {
            // A lone \r or \n is not echoed, but a combined \r\n chunk, or text ending in one, is
            // echoed whole.
            if (this.EchoMessage && Data != "\n" && Data != "\r")
            {
                sender.SendData(Data);
            }
            this.DataReceivedEvent?.Invoke(sender, Data);
            // Bare endings carry no text, so they are kept out of the buffer. Any other chunk,
            // even one ending in \r\n, is appended whole and cleaned up below.
            if (Data != "\n" && Data != "\r" && Data != "\r\n")
            {
                sender.sExtraData += Data;
            }
            // A line completes when a chunk ends with a line ending: a lone ending, as a
            // character-mode client sends it, or a whole line like "ls\r\n" in line mode.
            if (Data.EndsWith("\r") || Data.EndsWith("\n"))
            {
                // Trace: in character mode the chunks "l", "s", "\r\n" build "ls", and the last
                // chunk triggers this step. In line mode the single chunk "ls\r\n" is buffered as
                // "ls\r\n" and reduced here to "ls". Stripping every \n and \r and then trimming
                // leaves the bare command.
                sender.sExtraData = Strings.Replace(sender.sExtraData, "\n", "");
                sender.sExtraData = Strings.Replace(sender.sExtraData, "\r", "");
                sender.sExtraData = Strings.Replace(sender.sExtraData, "\r\n", "");
                sender.sExtraData = Strings.Trim(sender.sExtraData);
                // An empty line, or one made only of spaces, leaves the buffer empty and raises
                // nothing. A lone Enter therefore produces no CommandReceived.
                if (sender.sExtraData != "")
                {
                    this.CommandReceivedEvent?.Invoke(sender, sender.sExtraData);
                    // The buffer is cleared only after the invocation, so during the callback a
                    // subscriber still sees sExtraData holding the command. The next line then
                    // starts from an empty buffer.
                    sender.sExtraData = "";
                }
            }
        }

        private void cServer_StatusUpdate(string sStatus)
        {
            this.StatusUpdateEvent?.Invoke(sStatus);
        }

        public void StartServer()
        {
            // Passes straight through to the current server. cServer must be non-null here, or a
            // NullReferenceException is thrown; the same holds for StopServer.
            this.cServer.StartServer();
        }

        public void StopServer()
        {
            this.cServer.StopServer();
        }

        public TelnetServer()
        {
            // Echo starts off, so clients that echo locally do not see their typing twice unless
            // EchoMessage is turned on.
            this.EchoMessage = false;
            // Assigning through the property attaches the four handlers from the start. Port 23 is
            // the well-known telnet port and is set before the caller can start the server.
            this.cServer = new BaseServer();
            this.cServer.Port = 23;
            this.WelcomeMessage = "Welcome to my Telnet Server\r\n\r\n";
        }
    }
}
