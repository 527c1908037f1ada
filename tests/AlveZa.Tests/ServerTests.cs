using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using AlveZa;

namespace AlveZa.Tests
{
    public class ServerTests
    {
        [Fact]
        public void EchoServerSendsEveryChunkBack()
        {
            var echo = new EchoServer();
            echo.cServer.Port = FreePort();
            echo.StartServer();
            try
            {
                using (var client = new TcpClient("127.0.0.1", echo.cServer.Port))
                {
                    var stream = client.GetStream();
                    stream.Write(Encoding.UTF8.GetBytes("hello"), 0, 5);
                    var buffer = new byte[16];
                    Assert.Equal("hello", Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, 16)));
                }
            }
            finally
            {
                echo.StopServer();
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
