/*
 * Each test starts a server on a port that FreePort found free, drives it through a real TcpClient
 * and collects events in BlockingCollections, so each assertion waits up to Wait for handlers that
 * run on server threads. Send sleeps after every write so the server reads each send as a chunk of
 * its own, which the chunk-by-chunk assertions rely on. Receive loops until the exact number of
 * bytes has arrived. Most tests stop their server in finally so a failed assertion still frees the
 * port.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AlveZa.Tests
{
    /// <summary>
    /// The three servers and the BaseServer under them, through real loopback sockets.
    /// </summary>
    public class ServerTests
    {
        /// <summary>
        /// This is how long Next and ConnectedUser wait for an event before the test fails.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        [Fact]
        public void EchoServerSendsEveryChunkBackAndRaisesItsEvents()
        {
            var echo = new EchoServer();
            echo.cServer.Port = FreePort();
            var events = new BlockingCollection<string>();
            echo.ClientConnected += sender => events.Add("connected");
            echo.DataReceived += (sender, data) => events.Add("data " + data);
            echo.ClientDisConnected += sender => events.Add("disconnected");
            echo.StartServer();
            try
            {
                using (var client = Connect(echo.cServer.Port))
                {
                    Assert.Equal("connected", Next(events));
                    Send(client, "hello");
                    // Five bytes is the UTF-8 length of "hello". The data event is checked after
                    // the reply, and the collection keeps it until then.
                    Assert.Equal("hello", Receive(client, 5));
                    Assert.Equal("data hello", Next(events));
                }
                // Leaving the using block closes the client. The server's Read then returns 0 and
                // CloseClient raises the disconnected event.
                Assert.Equal("disconnected", Next(events));
            }
            finally
            {
                echo.StopServer();
            }
        }

        [Fact]
        public void TelnetServerGreetsEchoesAndRaisesTrimmedCommands()
        {
            var telnet = new TelnetServer { EchoMessage = true };
            telnet.cServer.Port = FreePort();
            var commands = new BlockingCollection<string>();
            var chunks = new BlockingCollection<string>();
            telnet.CommandReceived += (sender, command) => commands.Add(command);
            telnet.DataReceived += (sender, data) => chunks.Add(data);
            telnet.StartServer();
            try
            {
                using (var client = Connect(telnet.cServer.Port))
                {
                    Assert.Equal(telnet.WelcomeMessage, Receive(client, telnet.WelcomeMessage.Length));
                    // Keystrokes one at a time, as a character-mode client sends them.
                    foreach (var key in new[] { " ", "l", "s", " ", "\r", "\n", "\r\n" })
                    {
                        Send(client, key);
                        // DataReceived carries each raw chunk, line endings included, before the
                        // telnet line handling runs.
                        Assert.Equal(key, Next(chunks));
                    }
                    // The three line endings sent produce exactly one command, with the spaces
                    // around "ls" trimmed.
                    Assert.Equal("ls", Next(commands));
                    // The typed text and the "\r\n" chunk came back, the lone "\r" and "\n" did not.
                    Assert.Equal(" ls \r\n", Receive(client, 6));
                    // A line-mode client sends each line with its ending in one chunk.
                    Send(client, "dir\r\n");
                    Send(client, "cd a\r\n");
                    Assert.Equal("dir", Next(commands));
                    Assert.Equal("cd a", Next(commands));
                    // Eleven bytes are expected: "dir\r\n" is 5 and "cd a\r\n" is 6. Both lines
                    // come back whole because each arrived as one chunk.
                    Assert.Equal("dir\r\ncd a\r\n", Receive(client, 11));
                    // TryTake waits 300 ms for a command that should never come.
                    Assert.False(commands.TryTake(out _, 300), "an empty line raised a command");
                    client.Client.ReceiveTimeout = 300;
                    // With a 300 ms receive timeout, a Read that gets nothing throws IOException,
                    // which shows nothing more was sent back.
                    Assert.Throws<IOException>(() => client.GetStream().Read(new byte[8], 0, 8));
                }
            }
            finally
            {
                telnet.StopServer();
            }
        }

        [Fact]
        public void TimeServerSendsTheUtcTimeThenCloses()
        {
            var time = new TimeServer();
            time.cServer.Port = FreePort();
            time.StartServer();
            try
            {
                using (var client = Connect(time.cServer.Port))
                using (var reader = new StreamReader(client.GetStream()))
                {
                    // ReadToEnd returns only when the server closes the connection, so this also
                    // checks that the server closes after sending.
                    var sent = DateTime.Parse(reader.ReadToEnd());
                    // The time is compared with UtcNow, and one minute either way absorbs the
                    // delay between sending and checking.
                    Assert.InRange(sent, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
                }
            }
            finally
            {
                time.StopServer();
            }
        }

        [Fact]
        public void BaseServerReportsClientsAndStopServerFreesThePort()
        {
            var server = new BaseServer { Port = FreePort() };
            var events = new BlockingCollection<string>();
            var statuses = new BlockingCollection<string>();
            server.ClientConnected += sender => events.Add("connected");
            server.ClientDisConnected += sender => events.Add("disconnected");
            server.StatusUpdate += status => statuses.Add(status);
            server.StartServer();
            // The first status StartServer raises is the listening message that names the port.
            Assert.Contains(server.Port.ToString(), Next(statuses));

            var first = Connect(server.Port);
            Assert.Equal("connected", Next(events));
            first.Close();
            Assert.Equal("disconnected", Next(events));

            var second = Connect(server.Port);
            Assert.Equal("connected", Next(events));
            server.StopServer();
            // StopServer closes the client that is still open itself, raising disconnected through
            // CloseClient.
            Assert.Equal("disconnected", Next(events));
            // A Read of 0 shows that the server closed its end of the connection.
            Assert.Equal(0, second.GetStream().Read(new byte[8], 0, 8));

            // Binding the same port again succeeds only if StopServer released it.
            var again = new TcpListener(IPAddress.Any, server.Port);
            again.Start();
            again.Stop();
        }

        /// <summary>
        /// The handler is attached before connecting so this client's ClientConnected cannot be
        /// missed. It stays attached after the method returns.
        /// </summary>
        internal static UserConnection ConnectedUser(BaseServer server, out TcpClient client)
        {
            var users = new BlockingCollection<UserConnection>();
            server.ClientConnected += users.Add;
            client = Connect(server.Port);
            Assert.True(users.TryTake(out var user, Wait));
            return user;
        }

        /// <summary>
        /// Binding port 0 lets the operating system pick a free port, which is read back and
        /// released so the server can bind it.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static TcpClient Connect(int port) => new TcpClient("127.0.0.1", port);

        private static void Send(TcpClient client, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            client.GetStream().Write(bytes, 0, bytes.Length);
            // Lets the server read each send as a chunk of its own.
            Thread.Sleep(50);
        }

        private static string Receive(TcpClient client, int length)
        {
            var buffer = new byte[length];
            var read = 0;
            while (read < length)
            {
                // Read can return fewer bytes than asked for, so the loop keeps filling the buffer
                // from the offset reached so far.
                read += client.GetStream().Read(buffer, read, length - read);
            }
            // Decoding only after all the bytes are in keeps a multi-byte character split between
            // two reads intact.
            return Encoding.UTF8.GetString(buffer);
        }

        private static string Next(BlockingCollection<string> events)
        {
            Assert.True(events.TryTake(out var next, Wait), "no event");
            return next;
        }
    }
}
