/*
 * Starts the UpdateDownloader exe from the test output folder as a child process and checks its
 * exit codes and the files it leaves in --dir.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TORBEVIA.Client.Tests
{
    public class UpdateDownloaderTests
    {
        private static int RunDownloader(string args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TORBEVIA.Client.UpdateDownloader.exe");
            using (var process = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false }))
            {
                process.WaitForExit();
                // Unix hands on the low byte of a negative exit code
                return unchecked((sbyte)process.ExitCode);
            }
        }

        [Fact]
        public void MissingArgumentExitsWithItsCode()
        {
            // Without --url the code is -2, and without --dir it is -5.
            Assert.Equal(-2, RunDownloader("--appid=A --version=1.0 --dir=x"));
            Assert.Equal(-5, RunDownloader("--url=http://127.0.0.1:1 --appid=A --version=1.0"));
        }

        [Fact]
        public void FileUrlCopiesThatFolderIntoDir()
        {
            var source = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "sub", "app.txt"), "1.0");

            // new Uri(source) turns the temp folder path into a file: URL, and the folder is
            // copied into dir with its subfolder.
            Assert.Equal(0, RunDownloader($"--appid=A --version=1.0 --dir=\"{dir}\" --url=\"{new Uri(source)}\""));
            Assert.Equal("1.0", File.ReadAllText(Path.Combine(dir, "sub", "app.txt")));
            Directory.Delete(dir, true);

            // A dir on another volume than the temp folder, holding an older copy
            dir = Path.Combine("/dev/shm", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "old.txt"), "");
            Assert.Equal(0, RunDownloader($"--appid=A --version=1.0 --dir=\"{dir}\" --url=\"{new Uri(source)}\""));
            Assert.Equal("1.0", File.ReadAllText(Path.Combine(dir, "sub", "app.txt")));
            // old.txt being gone shows that dir's earlier contents are replaced, not merged.
            Assert.False(File.Exists(Path.Combine(dir, "old.txt")));
            Directory.Delete(source, true);
            Directory.Delete(dir, true);
        }
    }
}
