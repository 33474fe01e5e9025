// Stand-in for the TORBEVIA update server (see UpdateServer.cs): mono UpdateServer.exe --port=N --packages=DIR
using System;
using System.Threading;

namespace TORBEVIA.Client.Stubs
{
    public class Program
    {
        public static int Main(string[] args)
        {
            var port = 8080;
            var packagesDir = ".";
            foreach (var arg in args)
            {
                if (arg.StartsWith("--port=")) port = int.Parse(arg.Substring("--port=".Length));
                if (arg.StartsWith("--packages=")) packagesDir = arg.Substring("--packages=".Length);
            }
            using (new UpdateServer(port, packagesDir))
            {
                Console.WriteLine("Update server stand-in listening on http://127.0.0.1:{0}/json.rpc", port);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
