/*
 * xUnit makes one instance per test class that asks for it, and that class's tests share it. Each
 * instance has its own temp packages folder, which Dispose deletes after closing the server.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using TORBEVIA.Client.Stubs;

namespace TORBEVIA.Client.Tests
{
    // Runs the update server stand-in on a free loopback port, on a packages folder of its own
    public sealed class UpdateServerFixture : IDisposable
    {
        private readonly UpdateServer _server;

        public UpdateServerFixture()
        {
            PackagesDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(PackagesDir);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _server = new UpdateServer(port, PackagesDir);
            Url = "http://127.0.0.1:" + port;
        }

        public string Url { get; }

        public string PackagesDir { get; }

        /// <summary>
        /// Creates &lt;appid&gt;/&lt;version&gt; with an app.txt holding the version, which the
        /// tests read back after a download. It returns the folder so a test can delete it.
        /// </summary>
        public string AddPackage(string appId, string version)
        {
            var dir = Path.Combine(PackagesDir, appId, version);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "app.txt"), version);
            return dir;
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(PackagesDir, true);
        }
    }
}
