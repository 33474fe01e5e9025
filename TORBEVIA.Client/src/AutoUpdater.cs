/*
 * Checks for, downloads and applies newer versions of an application. AutoUpdater keeps one static
 * Instance, and StartBackgroundCheckForNewestVersion runs once on the thread pool. That check
 * first looks for an already cached package under the temp folder, and otherwise asks an
 * IAutoUpdateServerProxy for the latest version and launches an embedded downloader process to
 * fill the cache. WaitUntilCheckFinished and WaitUntilDownloadFinished block on that work, and
 * FindNewestLocalUpdatePackageDir returns a cached package directory. TryUpdate hands that
 * directory to the package's updater executable, which is asked to rerun the target program, while
 * the current process normally exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace TORBEVIA.Client
{
    /// <summary>
    /// Pairs a cached package directory with the version parsed from its name; the default value
    /// has both null and stands for no update being available.
    /// </summary>
    public readonly struct UpdateInfo
    {
        public UpdateInfo(string dir, Version version)
        {
            Dir = dir;
            Version = version;
        }

        public string Dir { get; }
        public Version Version { get; }
    }

    public class UpdateOptions
    {
        /// <summary>
        /// Defaults: exit the current process with code 1 right after the updater starts, and ask
        /// the updater to rerun the target program.
        /// </summary>
        public bool AutoExitCurrentProcess { get; set; } = true;
        public int ExitCode { get; set; } = 1;
        public bool RerunAfterUpdate { get; set; } = true;
        public UpdateOptions()
        {
        }

        /// <summary>
        /// The path to the executable that will be restarted after updating - if unset, the current process's command line will be used
        /// </summary>
        public string TargetExe { get; set; }
        /// <summary>
        /// Only consulted when AutoExitCurrentProcess is false; TryUpdate then blocks until the
        /// updater process exits.
        /// </summary>
        public bool WaitForCompletion { get; set; }
        /// <summary>
        /// When true, TryUpdate throws instead of returning false on each failure it detects.
        /// </summary>
        public bool ThrowOnError { get; set; }

    }

    /// <summary>
    /// Server proxy backed by a JsonRpcClient, with the app name used as the client's ClientAppId.
    /// </summary>
    public class DefaultAutoUpdateServerProxy : IAutoUpdateServerProxy
    {
        private readonly JsonRpcClient _client;
        public DefaultAutoUpdateServerProxy(string url, string appName)
        {
            _client = new JsonRpcClient(url) {ClientAppId = appName};
        }

        public string ServerUrl => _client.Url;

        /// <summary>
        /// Calls AutoUpdate.GetVersion with the app id and casts the single result to a string,
        /// which callers parse as a Version.
        /// </summary>
        public string GetLatestVersion(string appId)
        {
            return (string) _client.CallSingle("AutoUpdate.GetVersion", new Dictionary<string, object> {{"id", appId}});
        }

        /// <summary>
        /// Builds a new proxy for the same URL; a null appName keeps the current ClientAppId.
        /// </summary>
        public IAutoUpdateServerProxy Clone(string appName)
        {
            return new DefaultAutoUpdateServerProxy(_client.Url, appName ?? _client.ClientAppId);
        }
    }

    public sealed class AutoUpdater : IDisposable
    {
        /// <summary>
        /// Holds the most recently created updater; each Create call disposes the previous one
        /// before replacing it.
        /// </summary>
        public static AutoUpdater Instance { get; private set; } = null;
        public static AutoUpdater Create(Assembly assembly, string appid, string url)
        {
            if (assembly == null)
                assembly = Assembly.GetCallingAssembly();

            var asmName = assembly.GetName();
            if (string.IsNullOrEmpty(appid))
                appid = asmName.Name;

            var version = asmName.Version.Revision == -1 ? asmName.Version.ToString(3) : asmName.Version.ToString(4);
            return Create(appid, version, url); 
        }

        public static AutoUpdater Create(string appid, string version, string url)
        {
            // The factory defers building the default proxy until a background check starts, and
            // passes a null app name.
            return Create(appid, version, new AutoUpdateServerProxyFactory(() => new DefaultAutoUpdateServerProxy(url, null)));
        }

        public static AutoUpdater Create(string appid, string version, AutoUpdateServerProxyFactory factory)
        {
            var inst = new AutoUpdater(appid, version, factory);
            // Disposing the old instance waits for its background check to finish, so this call
            // can block.
            Instance?.Dispose();
            Instance = inst;
            return Instance;
        }

        private readonly string _appid;
        private readonly Version _version;
        private readonly AutoUpdateServerProxyFactory _factory;
        /// <summary>
        /// Collects standard error lines from the downloader process and doubles as the lock object
        /// for reading and writing them.
        /// </summary>
        private readonly StringBuilder _downloaderProcessError = new StringBuilder();
        private IAutoUpdateServerProxy _proxy;
        /// <summary>
        /// Created when a background check starts and set when its worker ends; null means no check
        /// was started.
        /// </summary>
        private EventWaitHandle _checkFinishedEvent;
        private Process _downloaderProcess;
        /// <summary>
        /// Last exit code read from the downloader; stays -1 until WaitUntilDownloadFinished reads
        /// one.
        /// </summary>
        private int _downloaderProcessExitCode = -1;
        private AutoUpdater(string appid, string version, AutoUpdateServerProxyFactory factory)
        {
            appid = appid?.Trim();
            if (string.IsNullOrEmpty(appid))
                throw new ArgumentNullException(nameof(appid));

            // Proves the app id works as a directory name by creating and removing a uniquely
            // named temp folder, because the id later names the package cache folder.
            var tmpDir = Path.Combine(Path.GetTempPath(), appid + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(tmpDir);
                Directory.Delete(tmpDir);
            }
            catch
            {
                throw new ArgumentException("App ID must be a valid file-system identifier so that it can be used as directory name.", nameof(appid));
            }

            _appid = appid;
            // Throws when version is not a parsable version string.
            _version = new Version(version);
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        /// <summary>
        /// Blocks until any background check is done, then detaches from and disposes the
        /// downloader process object without killing the process; any failure while detaching is
        /// ignored.
        /// </summary>
        public void Dispose()
        {
            // Wait till server proxy call is done
            WaitUntilCheckFinished();

            try
            {
                if (_downloaderProcess != null)
                {
                    _downloaderProcess.CancelErrorRead();
                    _downloaderProcess.EnableRaisingEvents = false;
                    _downloaderProcess.Dispose();
                }
            }
            catch
            {
            }
        }

        public string ExtraLoopbackArgs { get; set; }

        public Version LatestRemoteVersion { get; private set; }

        /// <summary>
        /// Tests write access by actually creating and deleting a uniquely named file, so any
        /// restriction that blocks writing shows up; a missing directory or any exception gives
        /// false.
        /// </summary>
        public bool CanWriteToDirectoryUsingCurrentProcessPermissions(string dir)
        {
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                return false;

            // This is actually the only way to really find out if one can 
            // write to a path using the current set of permissions
            var tmp = Path.Combine(dir, Guid.NewGuid().ToString("N")+".testfile");
            try
            {
                File.WriteAllText(tmp, "###test###");
                File.Delete(tmp);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks the folder holding the given assembly, or the entry assembly when none is given.
        /// </summary>
        public bool CanWriteToDirectoryUsingCurrentProcessPermissions(Assembly asm = null)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath((asm ?? Assembly.GetEntryAssembly()).Location));
            return CanWriteToDirectoryUsingCurrentProcessPermissions(dir);
        }

        /// <summary>
        /// Returns false when no check was started. After the first successful wait the handle is
        /// closed, so later calls throw inside WaitOne and land in the catch, which also reports
        /// true.
        /// </summary>
        public bool WaitUntilCheckFinished()
        {
            if (_checkFinishedEvent == null)
                return false;

			try
			{
				if (_checkFinishedEvent.WaitOne())
				{
					_checkFinishedEvent.Close();
					return true;
				}
			}
			catch
			{
				return true;
			}

            return false;
        }

        /// <summary>
        /// Returns true only when the downloader exited with code 0. With no check or no process it
        /// returns false, exit code 0 and a null error; otherwise the error is the collected
        /// standard error, or null if nothing was written.
        /// </summary>
        public bool WaitUntilDownloadFinished(out int downloaderProcessExitCode, out string error)
        {
            if (!WaitUntilCheckFinished())
            {
                downloaderProcessExitCode = 0;
                error = null;
                return false;
            }

            if (_downloaderProcess == null)
            {
                downloaderProcessExitCode = 0;
                error = null;
                return false;
            }

            try
            {
                _downloaderProcess.WaitForExit();
                downloaderProcessExitCode = _downloaderProcess.ExitCode;
                _downloaderProcessExitCode = downloaderProcessExitCode;
                if (downloaderProcessExitCode == 0)
                {
                    error = null;
                    return true;
                }
                lock (_downloaderProcessError)
                {
                    error = _downloaderProcessError.ToString();
                    if (string.IsNullOrEmpty(error))
                        error = null;
                }

                return false;
            }
            catch
			{
				// Reached, for example, when the process object was never started because a cached
				// package existed or the server had nothing newer; the exit code then falls back
				// to the stored value, -1 if none was read.
				downloaderProcessExitCode = _downloaderProcessExitCode;
                lock (_downloaderProcessError)
                {
                    error = _downloaderProcessError.ToString();
                    if (string.IsNullOrEmpty(error))
                        error = null;
                }

                return downloaderProcessExitCode == 0;
			}
        }

        /// <summary>
        /// Per-app cache folder under the temp path; its subfolders are named after the versions of
        /// the packages they hold.
        /// </summary>
        private string GetLocalAppPackageCacheDir()
        {
            var cacheDir = Path.Combine(Path.GetTempPath(), "TORBEVIA.Client.Updates");
            return Path.Combine(cacheDir, _appid);
        }

        /// <summary>
        /// Checks the local package cache for an update and returns:
        /// - (version!==null)=(dir!==null) = info for the newest cached package that is newer than the current version
        /// - (version==null)=(dir==null) = no newer package in the cache
        /// </summary>
        /// <returns></returns>
        public UpdateInfo FindNewestLocalUpdatePackageDir()
        {
            var cacheDir = GetLocalAppPackageCacheDir();
            try
            {
                if (!Directory.Exists(cacheDir))
                {
                    Directory.CreateDirectory(cacheDir);
                }

                var versions = new List<UpdateInfo>();
                // Folder names that are not version strings make the Version constructor throw and
                // are skipped. With current version 1.2.0, folders 1.1, 1.3.0, 2.0 and temp leave
                // candidates 1.3.0 and 2.0, and after the ascending sort 2.0 is returned.
                foreach (var dir in Directory.GetDirectories(cacheDir))
                {
                    var dirname = Path.GetFileName(dir);
                    try
                    {
                        var parsedVersion = new Version(dirname);
                        if (parsedVersion.CompareTo(_version) > 0)
                        {
                            versions.Add(new UpdateInfo(dir, parsedVersion));
                        }
                    }
                    catch
                    {
                    }
                }

                versions.Sort((a, b) => a.Version.CompareTo(b.Version));
                var newest = versions.Count > 0 ? versions[versions.Count - 1] : new UpdateInfo(); 
                // An empty list yields the default UpdateInfo with a null Version, which falls
                // through to the empty result.
                if (newest.Version != null && newest.Version > _version)
                {
                    return newest;
                }

                return new UpdateInfo();
            }
            catch (Exception)
            {
                // Any file-system failure, including failing to create the cache folder, is
                // reported as no update.
                return new UpdateInfo();
            }
        }

        /// <summary>
        /// Deletes the whole per-app cache unless an update.lock file is present in it; failures
        /// are ignored.
        /// </summary>
        public void ClearLocalCache()
        {
            var cacheDir = GetLocalAppPackageCacheDir();
            try
            {
                if (Directory.Exists(cacheDir))
                {
                    if (!File.Exists(Path.Combine(cacheDir, "update.lock")))
                    {
                        Directory.Delete(cacheDir, true);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs at most once per instance, because a second call finds the event already created.
        /// If the proxy factory throws, nothing starts and the wait methods later report false.
        /// </summary>
        public void StartBackgroundCheckForNewestVersion(bool download = true)
        {
            if (_checkFinishedEvent != null)
            {
                return;
            }

            try
            {
                _proxy = _factory();
            }
            catch
            {
                return;
            }
            _checkFinishedEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
            // The process object exists even when nothing gets downloaded, which is why
            // WaitUntilDownloadFinished has to cope with a process that was never started.
            _downloaderProcess = new Process {EnableRaisingEvents = true};
            _downloaderProcess.ErrorDataReceived += DownloaderProcessOnErrorDataReceived;
            ThreadPool.QueueUserWorkItem( state => {
                try
                {
                    // A cached package newer than the current version wins: its version is
                    // reported and the server is not contacted.
                    var latest = FindNewestLocalUpdatePackageDir();
                    if (latest.Dir != null && Directory.Exists(latest.Dir))
                    {
                        LatestRemoteVersion = latest.Version;
                        return;
                    }

                    // Queries through a clone so the request carries its own app name.
                    var proxy = _proxy.Clone("AutoUpdater for " + _appid);
                    var reportedVersion = proxy.GetLatestVersion(_appid);
                    var newVersion = new Version(reportedVersion);
                    // An equal or older server version ends the check without setting
                    // LatestRemoteVersion.
                    if (_version >= newVersion)
                    {
                        // the server is listed as not having any newer version
                        return;
                    }

                    if (download)
                    {
                        // Every manifest resource prefixed with UpdateDownloader. is extracted
                        // into a fresh temp folder. The resource named Exe becomes the downloader
                        // executable, and the others keep the rest of their name, e.g.
                        // UpdateDownloader.Lib.dll is written as Lib.dll.
                        var directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                        Directory.CreateDirectory(directory);
                        var exe = Path.Combine(directory, "TORBEVIA.Client.UpdateDownloader.exe");
                        // extract resources
                        var asm = Assembly.GetExecutingAssembly();
                        foreach (var res in asm.GetManifestResourceNames())
                        {
                            if (!res.StartsWith("UpdateDownloader.")) continue;
                            var file = res.Substring("UpdateDownloader.".Length);

                            if (string.Equals(file, "Exe", StringComparison.OrdinalIgnoreCase))
                            {
                                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("UpdateDownloader.Exe"))
                                {
                                    using (var write = new FileStream(exe, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                                    {
                                        byte[] bytes = new byte[4096];
                                        int read;

                                        while ((read = stream.Read(bytes, 0, bytes.Length)) != 0)
                                        {
                                            write.Write(bytes, 0, read);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                var dllPath = Path.Combine(directory, file);
                                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(res))
                                {
                                    using (var write = new FileStream(dllPath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                                    {
                                        byte[] bytes = new byte[4096];
                                        int read;

                                        while ((read = stream.Read(bytes, 0, bytes.Length)) != 0)
                                        {
                                            write.Write(bytes, 0, read);
                                        }
                                    }
                                }
                            }
                        }

                        var versionTarget = GetLocalAppPackageCacheDir();
                        if (!Directory.Exists(versionTarget))
                        {
                            Directory.CreateDirectory(versionTarget);
                        }

                        // The downloader is given a cache subfolder named after the reported
                        // version, which is the naming FindNewestLocalUpdatePackageDir parses.
                        var versionDirectory = Path.GetFullPath(Path.Combine(versionTarget, reportedVersion));
                        var guid = Guid.NewGuid().ToString("N");
                        // A named event whose GUID name is passed as --event; the worker waits up
                        // to five seconds for it to be signalled and then continues either way.
                        var ev = new EventWaitHandle(false, EventResetMode.ManualReset, guid);
                        // Strips a trailing slash and a json.rpc or jsonrpc.io endpoint so the
                        // downloader gets the base address, e.g. .../api/json.rpc/ becomes
                        // .../api.
                        var url = proxy.ServerUrl.TrimEnd('/');
                        if (url.EndsWith("/json.rpc", StringComparison.OrdinalIgnoreCase))
                            url = url.Substring(0, url.Length - "/json.rpc".Length);
                        else if (url.EndsWith("/jsonrpc.io", StringComparison.OrdinalIgnoreCase))
                            url = url.Substring(0, url.Length - "/jsonrpc.io".Length);

                        // Standard error is redirected and read asynchronously into
                        // _downloaderProcessError, and no window is shown.
                        _downloaderProcess.StartInfo = new ProcessStartInfo {
                            FileName = exe,
                            Arguments = $"--event={guid} --appid={_appid} --version={reportedVersion} --dir=\"{versionDirectory}\" --url=\"{url}\"",
                            UseShellExecute = false,
                            CreateNoWindow = true,
                            StandardErrorEncoding = Encoding.UTF8,
                            RedirectStandardError = true
                        };
                        _downloaderProcess.Start();
                        _downloaderProcess.BeginErrorReadLine();
                        ev.WaitOne(TimeSpan.FromSeconds(5));
                    }

                    // Set while the download may still be running; WaitUntilDownloadFinished tells
                    // whether it succeeded.
                    LatestRemoteVersion = newVersion;
                }
                catch
                {
                    /* don't care */
                }
                finally
                {
                    // Releases waiters on every path through the worker, including after an
                    // exception that the catch above swallows.
                    _checkFinishedEvent.Set();
                }
            });
        }

        /// <summary>
        /// Runs for each line of downloader standard error. Lines are appended without separators,
        /// and the null that arrives at end of stream adds nothing.
        /// </summary>
        private void DownloaderProcessOnErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            lock (_downloaderProcessError)
            {
                try
                {
                    _downloaderProcessError.Append(e.Data);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Launches the updater found in packageDir to install the package for the target program.
        /// A missing package folder, a missing updater, or a target folder that cannot be written
        /// makes it return false, or throw when ThrowOnError is set.
        /// </summary>
        public bool TryUpdate(string packageDir, UpdateOptions options = null)
        {
            if (options == null)
                options = new UpdateOptions();

			if (string.IsNullOrEmpty(packageDir) || !Directory.Exists(packageDir))
			{
                if (options.ThrowOnError) throw new Exception("Given package directory not found or does not exist.");
                return false;
            }

            string[] updaterExes;
            // Picks the updater build by runtime major version: 2 selects the Net2 updater and
            // anything else the Net4 one, taking the first match in the folder.
            if (Environment.Version.Major == 2)
            {
                updaterExes = Directory.GetFiles(packageDir, "*AutoUpdater.Net2.exe");
            }
            else
            {
                updaterExes = Directory.GetFiles(packageDir, "*AutoUpdater.Net4.exe");
            }

            string updaterExe = updaterExes.Length != 0 ? updaterExes[0] : null;
            if (string.IsNullOrEmpty(updaterExe) || !File.Exists(updaterExe))
            {
                if (options.ThrowOnError) throw new Exception("Updater executable not found in given package directory.");
                return false;
            }


            string targetExe;
            string targetArgs;
            if (!string.IsNullOrEmpty(options.TargetExe) && File.Exists(options.TargetExe))
            {
                targetExe = options.TargetExe;
                targetArgs = string.Empty;
                // With a target exe given, first tries to run the Net4 updater's Main in this
                // process via reflection with --exe, --cmd and --self. If that assembly or method
                // cannot be found, it falls through to starting the updater as a separate process
                // with empty target arguments.
                MethodInfo main = null;
                try
                {
                    var asm = Assembly.Load("TORBEVIA.Client.AutoUpdater.Net4");
                    var type = asm.GetType("TORBEVIA.Client.AutoUpdaterProgram.Program", false);
                    if (type != null)
                    {
                        main = type.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public);
                    }
                }
                catch
                {
                }

                if (main != null)
                {
                    var args = new List<string> {$"--exe={targetExe}", $"--cmd={targetArgs}", $"--self={updaterExe}"};
                    if (options.ThrowOnError) args.Add("--throw");
                    try
                    {
                        main.Invoke(null, new object[] {args.ToArray()});
                        return true;
                    }
                    catch
                    {
                        if (options.ThrowOnError) throw;
                        return false;
                    }
                }

            }
            else
            {
                // Try to get path from current process, if the options do not specify an executable to run after the update
                var commandLine = Environment.CommandLine;
                targetExe = Environment.GetCommandLineArgs()[0];
                var asmEntry = Path.GetFullPath(Assembly.GetEntryAssembly().Location);
                // Finds where the arguments start: the closing quote when the program name is
                // quoted, otherwise the first space. For "C:\App\app.exe" -x 1 the closing quote
                // is at 15, the increment below moves past it to 16, and the arguments become -x
                // 1.
                var argsIndex = commandLine.StartsWith("\"", StringComparison.Ordinal) ? commandLine.IndexOf("\"", 1, StringComparison.Ordinal) : commandLine.IndexOf(" ", StringComparison.Ordinal);

                // Falls back to the entry assembly's path when the first argument is not an
                // existing absolute path or does not end with the entry assembly's file name.
                if (!(!string.IsNullOrEmpty(targetExe) && targetExe.IndexOf(Path.DirectorySeparatorChar) != -1 && Path.IsPathRooted(targetExe) && File.Exists(targetExe)) || 
                    !targetExe.EndsWith(Path.GetFileName(asmEntry), StringComparison.CurrentCultureIgnoreCase))
                {
                    targetExe = asmEntry;
                    commandLine = targetExe + " " + commandLine;
                    argsIndex = targetExe.Length;
                }

                // Skips the quote or space. An unquoted command line with no space gives IndexOf
                // -1, which becomes 0 here and leaves the arguments empty.
                argsIndex++;
                if (argsIndex == 0 || argsIndex >= commandLine.Length)
                {
                    targetArgs = string.Empty;
                }
                else
                {
                    targetArgs = commandLine.Substring(argsIndex).Trim();
                }
            }

            var targetDir = Path.GetDirectoryName(targetExe);
            if (!CanWriteToDirectoryUsingCurrentProcessPermissions(targetDir))
            {
                if (options.ThrowOnError) throw new Exception("Given target executable directory cannot be written to.");
                return false;
            }

            // ExtraLoopbackArgs are appended so the rerun program receives them in addition to its
            // original arguments.
            var extraArgs = (ExtraLoopbackArgs ?? string.Empty).Trim();
            if (!string.IsNullOrEmpty(extraArgs))
                targetArgs = (targetArgs + " " + extraArgs).Trim();


            try
            {
                // The arguments are Base64 encoded from UTF-8 so quotes and spaces survive being
                // nested inside the updater's own quoted --cmd value.
                var b64Args = Convert.ToBase64String(Encoding.UTF8.GetBytes(targetArgs));
                var args = $"--exe=\"{targetExe}\" --cmd=\"{b64Args}\"";

                if (options.RerunAfterUpdate)
                    args += " --run";

                var process = Process.Start(GetProcessStartInfo(updaterExe, args));
                if (process == null)
                {
                    throw new Exception("Updater process could not be started.");
                }

                // Exits this process at once with options.ExitCode, leaving the updater running.
                if (options.AutoExitCurrentProcess)
                {
                    process.Dispose();
                    Environment.Exit(options.ExitCode);
                    return true;
                }

                if (options.WaitForCompletion)
                {
                    process.WaitForExit();
                }
                process.Dispose();
                return true;
            }
            catch
            {
                if (options.ThrowOnError) throw;
                return false;
            }
        }

        /// <summary>
        /// On Unix the updater is run through mono, with the quoted file name as its first
        /// argument; elsewhere the executable is started directly.
        /// </summary>
        private static ProcessStartInfo GetProcessStartInfo(string fileName, string args)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                return new ProcessStartInfo
                {
                    FileName = "mono",
                    Arguments = !string.IsNullOrEmpty(args) ? $"\"{fileName}\" {args}" : $"\"{fileName}\"",
                    UseShellExecute = false
                };
            }
            return new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = args,
                UseShellExecute = false
            };
        }
    }
}
