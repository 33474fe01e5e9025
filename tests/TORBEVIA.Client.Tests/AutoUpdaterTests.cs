using System;
using System.IO;
using Xunit;

namespace TORBEVIA.Client.Tests
{
    // One class, so that no test's AutoUpdater.Create disposes another's instance
    public class AutoUpdaterTests : IClassFixture<UpdateServerFixture>
    {
        private readonly UpdateServerFixture _server;

        public AutoUpdaterTests(UpdateServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Tests that build or inspect a cache by hand need this to match the folder the updater
        /// uses.
        /// </summary>
        private static string LocalCacheDir(string appId)
        {
            return Path.Combine(Path.GetTempPath(), "TORBEVIA.Client.Updates", appId);
        }

        [Fact]
        public void CheckFindsOnlyANewerVersion()
        {
            // The server now offers CheckApp 2.0.0, newer than the 1.0.0 the first updater
            // reports.
            _server.AddPackage("CheckApp", "2.0.0");
            var updater = AutoUpdater.Create("CheckApp", "1.0.0", _server.Url + "/json.rpc");
            updater.ClearLocalCache();
            updater.StartBackgroundCheckForNewestVersion(false);
            Assert.True(updater.WaitUntilCheckFinished());
            Assert.Equal(new Version(2, 0, 0), updater.LatestRemoteVersion);

            // At the same version as the server, the check leaves LatestRemoteVersion null.
            updater = AutoUpdater.Create("CheckApp", "2.0.0", _server.Url + "/json.rpc");
            updater.StartBackgroundCheckForNewestVersion();
            updater.WaitUntilCheckFinished();
            Assert.Null(updater.LatestRemoteVersion);
            // Up to date, no download was started
            int code;
            string error;
            Assert.False(updater.WaitUntilDownloadFinished(out code, out error));
        }

        [Fact]
        public void DownloadPutsThePackageInTheLocalCache()
        {
            // The returned folder path is kept so the package can be removed from the server
            // further down.
            var package = _server.AddPackage("DownloadApp", "1.5.0");
            var updater = AutoUpdater.Create("DownloadApp", "1.0", _server.Url + "/json.rpc");
            updater.ClearLocalCache();
            updater.StartBackgroundCheckForNewestVersion();
            int code;
            string error;
            // The error text is passed as the assertion message, so a failure shows the
            // downloader's reason.
            Assert.True(updater.WaitUntilDownloadFinished(out code, out error), error);

            var update = updater.FindNewestLocalUpdatePackageDir();
            Assert.Equal(new Version(1, 5, 0), update.Version);
            // AddPackage wrote the version into app.txt, so reading "1.5.0" back proves the zip
            // was unpacked into update.Dir.
            Assert.Equal("1.5.0", File.ReadAllText(Path.Combine(update.Dir, "app.txt")));

            // Gone from the server, the package is still found in the cache
            Directory.Delete(package, true);
            updater = AutoUpdater.Create("DownloadApp", "1.0", _server.Url + "/json.rpc");
            updater.StartBackgroundCheckForNewestVersion();
            updater.WaitUntilCheckFinished();
            Assert.Equal(new Version(1, 5, 0), updater.LatestRemoteVersion);
            // Empties the cache so a later run starts without it.
            updater.ClearLocalCache();
        }

        [Fact]
        public void FailedDownloadHandsOnExitCodeAndError()
        {
            _server.AddPackage("FailApp", "1.1.0");
            // The downloader asks for the package beside the server url's path, where the stand-in has none
            var updater = AutoUpdater.Create("FailApp", "1.0", _server.Url + "/rpc");
            updater.ClearLocalCache();
            updater.StartBackgroundCheckForNewestVersion();
            int code;
            string error;
            Assert.False(updater.WaitUntilDownloadFinished(out code, out error));
            // The cast reads the exit code as a signed byte, since Unix reports only the low byte:
            // 250 becomes -6.
            Assert.Equal(-6, unchecked((sbyte)code));
            Assert.Contains("404", error);
            // A failed download must leave nothing in the cache.
            Assert.Null(updater.FindNewestLocalUpdatePackageDir().Version);
        }

        [Fact]
        public void ClearLocalCacheSparesACacheWithUpdateLock()
        {
            var updater = AutoUpdater.Create("ClearApp", "1.0", _server.Url + "/json.rpc");
            // The cache is built by hand: a "2.0" package and an update.lock in its root, the
            // place the Net4 updater puts its lock for a package at cache/2.0.
            Directory.CreateDirectory(Path.Combine(LocalCacheDir("ClearApp"), "2.0"));
            File.WriteAllText(Path.Combine(LocalCacheDir("ClearApp"), "update.lock"), "");

            updater.ClearLocalCache();
            Assert.Equal(new Version(2, 0), updater.FindNewestLocalUpdatePackageDir().Version);

            File.Delete(Path.Combine(LocalCacheDir("ClearApp"), "update.lock"));
            // With the lock gone, ClearLocalCache removes the whole cache folder of the app.
            updater.ClearLocalCache();
            Assert.False(Directory.Exists(LocalCacheDir("ClearApp")));
        }

        [Fact]
        public void TryUpdateCopiesThePackageOverTheTarget()
        {
            // Layout: root/cache/2.0 is the package, holding the Net4 updater exe taken from the
            // test output's "updater" folder, and root/app/App.exe is the target to update.
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var package = Path.Combine(root, "cache", "2.0");
            Directory.CreateDirectory(package);
            Directory.CreateDirectory(Path.Combine(root, "app"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updater", "TORBEVIA.Client.AutoUpdater.Net4.exe"), Path.Combine(package, "TORBEVIA.Client.AutoUpdater.Net4.exe"));
            File.WriteAllText(Path.Combine(package, "app.txt"), "2.0");
            File.WriteAllText(Path.Combine(root, "app", "App.exe"), "");

            var updater = AutoUpdater.Create("TryApp", "1.0", _server.Url + "/json.rpc");
            var options = new UpdateOptions { TargetExe = Path.Combine(root, "app", "App.exe"), AutoExitCurrentProcess = false, RerunAfterUpdate = false, WaitForCompletion = true };
            // The asserts read app.txt and the lock right away, so they rely on TryUpdate
            // returning only after the copy is done.
            Assert.True(updater.TryUpdate(package, options));
            Assert.Equal("2.0", File.ReadAllText(Path.Combine(root, "app", "app.txt")));
            // The updater's finally must have deleted root/cache/update.lock, the lock beside the
            // package folder.
            Assert.False(File.Exists(Path.Combine(root, "cache", "update.lock")));
            Directory.Delete(root, true);
        }

        [Fact]
        public void TryUpdateFailsWithoutPackageOrUpdater()
        {
            // A missing folder and an empty folder without the updater exe must both give false.
            // With ThrowOnError they must throw an exception of exactly the Exception type, which
            // is what xUnit's Assert.Throws<T> checks.
            var updater = AutoUpdater.Create("TryApp", "1.0", _server.Url + "/json.rpc");
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Assert.False(updater.TryUpdate(missing));
            Assert.Throws<Exception>(() => updater.TryUpdate(missing, new UpdateOptions { ThrowOnError = true }));

            var empty = Directory.CreateDirectory(missing).FullName;
            Assert.False(updater.TryUpdate(empty));
            Assert.Throws<Exception>(() => updater.TryUpdate(empty, new UpdateOptions { ThrowOnError = true }));
            Directory.Delete(empty);
        }
    }
}
