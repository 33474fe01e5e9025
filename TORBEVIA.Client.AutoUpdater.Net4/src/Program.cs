/*
 * Copies an update package folder over the folder of a target program, then can start that program
 * again. Main reads arguments of the form --key=value or bare --flag and requires --exe. It takes
 * the package folder from --self or from this assembly's own location. While CopyDirectoryTree
 * runs, an update.lock file holding the exe path sits beside the package folder. The exit code is
 * 0 on success, -2 when --exe is missing and -3 when the copy fails; with --throw the exception
 * escapes instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace TORBEVIA.Client.AutoUpdaterProgram
{
    public class Program
    {
        public static int Main(string[] args)
        {
            // Keys are compared without case, so --EXE and --exe are the same key, and a repeated
            // key keeps its last value. A bare argument such as --run is stored with the boolean
            // true, not a string.
            var parms = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var arg in args)
            {
                var key = arg;
                object value = true;
                var idx = arg.IndexOf('=');
                if (idx > -1)
                {
                    key = arg.Substring(0, idx).Trim();
                    value = arg.Substring(idx + 1).Trim();
                }
                // Dashes are stripped only after the split, so "--exe=a.exe" gives key "exe" with
                // value "a.exe".
                key = key.TrimStart('-');
                parms[key] = value;
            }
            var throwOnError = parms.ContainsKey("throw");
            object oexe;
            string exe = null;
            // The empty bodies exist only for the assignment inside the condition. exe stays null
            // when the key is absent or was given bare, because true as string yields null.
            if (parms.TryGetValue("exe", out oexe) && !String.IsNullOrEmpty(exe = oexe as string)) { }
            object ocmd;
            string cmd = null;
            if (parms.TryGetValue("cmd", out ocmd) && !String.IsNullOrEmpty(cmd = ocmd as string)) { }
            object oself;
            string self = null;
            if (parms.TryGetValue("self", out oself) && !String.IsNullOrEmpty(self = oself as string)) { }

            if (String.IsNullOrEmpty(exe))
            {
                if (throwOnError) throw new ArgumentNullException("exe");
                Console.Error.Write("Missing --exe argument.");
                return -2;
            }

            // Without --self this is the folder holding this running exe. The program then copies
            // the very folder it was started from.
            var packageDir = Path.GetDirectoryName(Path.GetFullPath(self ?? typeof(Program).Assembly.Location));
            // The lock goes into the parent of the package folder. For a package at cache/2.0 that
            // is cache/update.lock, the file the cache-clearing and TryUpdate tests look for.
            var lockFile = Path.Combine(Path.GetDirectoryName(packageDir), "update.lock");
            try
            {
                File.WriteAllText(lockFile, exe);
                try
                {
                    CopyDirectoryTree(packageDir, Path.GetDirectoryName(Path.GetFullPath(exe)));
                }
                finally
                {
                    // The lock is deleted even when the copy throws, and only then does the catch
                    // below report the error.
                    File.Delete(lockFile);
                }
            }
            catch (Exception exc)
            {
                if (throwOnError) throw;
                Console.Error.Write(exc.Message + exc.StackTrace);
                return -3;
            }

            if (parms.ContainsKey("run"))
            {
                // --cmd carries the program's arguments as Base64 of UTF-8 text, and an absent
                // --cmd gives no arguments. This decoding lies outside the try, so bad Base64 is
                // not turned into exit code -3.
                var runArgs = Encoding.UTF8.GetString(Convert.FromBase64String(cmd ?? string.Empty));
                // On Unix the exe is started through mono with its path quoted. Trim drops the
                // trailing space left when runArgs is empty.
                var startInfo = Environment.OSVersion.Platform == PlatformID.Unix
                    ? new ProcessStartInfo("mono", String.Format("\"{0}\" {1}", exe, runArgs).Trim())
                    : new ProcessStartInfo(exe, runArgs);
                startInfo.UseShellExecute = false;
                // The started process is not waited for, so 0 is returned right after it starts.
                Process.Start(startInfo);
            }
            return 0;
        }

        /// <summary>
        /// Copies files first, then recurses into each subfolder. Existing files are overwritten,
        /// and files in the destination that are absent from the source are left in place.
        /// </summary>
        private static void CopyDirectoryTree(string source, string destination)
        {
            var sourceDir = new DirectoryInfo(source);
            if (!Directory.Exists(destination))
                Directory.CreateDirectory(destination);
            foreach (var file in sourceDir.GetFiles())
            {
                string temppath = Path.Combine(destination, file.Name);
                // The app may still be exiting: try again for a short while when a file is in use
                for (var attempt = 1; ; attempt++)
                {
                    try
                    {
                        file.CopyTo(temppath, true);
                        break;
                    }
                    catch (IOException)
                    {
                        // That makes at most 20 attempts with 19 pauses of 500 ms, about 9.5
                        // seconds, before the IOException is rethrown.
                        if (attempt == 20) throw;
                        Thread.Sleep(500);
                    }
                }
            }
            foreach (var dir in sourceDir.GetDirectories())
            {
                CopyDirectoryTree(dir.FullName, Path.Combine(destination, dir.Name));
            }
        }
    }
}
