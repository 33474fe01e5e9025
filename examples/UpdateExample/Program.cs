/*
 * Checks the server given as the first argument for a newer version and waits for its download. It
 * then copies the newest cached package over this program if one exists. Without an argument,
 * args[0] throws; otherwise the exit code is always 0.
 */
using System;
using System.Reflection;

namespace TORBEVIA.Client.Examples
{
    public class Program
    {
        // UpdateExample.exe http://127.0.0.1:8080/json.rpc
        public static int Main(string[] args)
        {
            Console.WriteLine("UpdateExample " + Assembly.GetExecutingAssembly().GetName().Version);
            var updater = AutoUpdater.Create((Assembly) null, null, args[0]);
            updater.StartBackgroundCheckForNewestVersion();
            int code;
            string error;
            updater.WaitUntilDownloadFinished(out code, out error);

            var update = updater.FindNewestLocalUpdatePackageDir();
            // A null Version means the local cache holds no package.
            if (update.Version != null)
            {
                Console.WriteLine("Updating to " + update.Version);
                updater.TryUpdate(update.Dir);
            }
            else
            {
                Console.WriteLine("Up to date.");
            }
            return 0;
        }
    }
}
