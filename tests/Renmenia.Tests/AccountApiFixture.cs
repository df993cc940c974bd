using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using AccountApi;

namespace Renmenia.Tests
{
    // Starts the account API stand-in of stubs/AccountApi on a free loopback port
    public sealed class AccountApiFixture : IDisposable
    {
        private readonly AccountApiServer server;

        public AccountApiFixture()
        {
            // Each fixture gets its own port, so the server never collides with one left running
            // elsewhere.
            int port = FreePort();
            server = new AccountApiServer(port, Path.Combine(AppContext.BaseDirectory, "data.json"));
            server.Start();
            BaseUrl = "http://127.0.0.1:" + port;
        }

        public string BaseUrl { get; }

        // A loopback address where nothing listens
        public static string UnusedUrl => "http://127.0.0.1:" + FreePort();

        /// <summary>
        /// Port 0 lets the system pick a free port. The listener is stopped so the server can bind
        /// that port.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// xUnit disposes the fixture after the last test of the class.
        /// </summary>
        public void Dispose()
        {
            server.Stop();
        }
    }
}
