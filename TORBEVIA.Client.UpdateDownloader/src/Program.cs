/*
 * Replaces an application folder with a new version from the command line. Main parses name=value
 * arguments, requires url, appid, version and dir, and optionally signals a named event. It then
 * builds the new content in a GUID-named staging folder beside dir, either by copying a local
 * folder tree or by downloading and extracting a zip from the service. Finally it deletes dir and
 * moves the staging folder into its place.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace TORBEVIA.Client.UpdateDownloader
{
    public class Program
    {
        /// <summary>
        /// Exit codes: 0 success, -1 argument parsing failed, -2 to -5 missing url, appid, version
        /// or dir in that order, -6 any exception during the update.
        /// </summary>
        public static int Main(string[] args)
        {
            var parms = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            try
            {
                foreach (var arg in args)
                {
                    var key = arg;
                    object value = true;
                    // Example: "--dir = C:\app" yields key "dir" and value "C:\app"; "-force"
                    // without '=' stores boolean true; keys ignore case and a repeated key keeps
                    // its last value.
                    var idx = arg.IndexOf('=');
                    if (idx > -1)
                    {
                        key = arg.Substring(0, idx).Trim();
                        value = arg.Substring(idx + 1).Trim();
                    }
                    key = key.TrimStart('-');
                    parms[key] = value;
                }
            }
            catch(Exception exc)
            {
                Console.Error.Write(exc.Message + exc.StackTrace);
                return -1;
            }
            object oevent;
            string eventName = null;
            // The assignment inside each condition is the point of these empty ifs; a flag given
            // without '=' holds true, so `as string` leaves the variable null.
            if (parms.TryGetValue("event", out oevent) && !String.IsNullOrEmpty(eventName=oevent as string)) { }
            object oappId;
            string appId = null;
            if (parms.TryGetValue("appid", out oappId) && !String.IsNullOrEmpty(appId=oappId as string)) { }
            object oversion;
            string version = null;
            if (parms.TryGetValue("version", out oversion) && !String.IsNullOrEmpty(version = oversion as string)) { }
            object odir;
            string upgradeDir = null;
            if (parms.TryGetValue("dir", out odir) && !String.IsNullOrEmpty(upgradeDir = odir as string)) { }
            object ourl;
            string url = null;
            if (parms.TryGetValue("url", out ourl) && !String.IsNullOrEmpty(url = ourl as string)) { }

            if (String.IsNullOrEmpty(url)) return -2;
            if(String.IsNullOrEmpty(appId))  return -3;
            if (String.IsNullOrEmpty(version)) return -4;
            if (String.IsNullOrEmpty(upgradeDir)) return -5;

            try
            {
                if (!String.IsNullOrEmpty(eventName))
                {
                    // Sets an existing named event, releasing whatever waits on it; any failure,
                    // including a missing event, is swallowed so the update still runs.
                    try
                    {
                        //http://msdn.microsoft.com/en-us/library/244c9c9y(v=VS.100).aspx
                        EventWaitHandle ewh = EventWaitHandle.OpenExisting(eventName, System.Security.AccessControl.EventWaitHandleRights.Modify);
                        if (ewh != null)
                        {
                            ewh.Set();
                        }
                    }
                    catch { /*ignore*/ }
                }
                string source;
                Uri uri;
                // An absolute local path or file URI takes the copy branch with uri.LocalPath as
                // source; anything else is treated as the service base address.
                if (!String.IsNullOrEmpty(url) && Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri) && uri.IsFile)
                {
                    // Example: dir "C:\apps\tool" gives staging folder "C:\apps\<guid>", a sibling
                    // in the same parent, so the final Directory.Move stays on one volume.
                    source = Path.GetFullPath(Path.Combine(upgradeDir, "..", Guid.NewGuid().ToString()));
                    Directory.CreateDirectory(source);
                    CopyDirectoryTree(uri.LocalPath, source, true);
                }
                else //downloading from service here.
                {
                    source = Path.GetFullPath(Path.Combine(upgradeDir, "..", Guid.NewGuid().ToString()));
                    Directory.CreateDirectory(source);
                    var tempFile = Path.GetTempFileName();
                    try
                    {
                        var c = new RestClientLite();
                        var dlUri = String.Format("{0}/AutoUpdate/{1}/{2}", url.TrimEnd('/'), appId, version);

                        using (var file = new FileStream(tempFile, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                        {
                            c.SimpleDownloadUsingHttpGet(dlUri, file);
                        }
                        using (var zip = ZipFile.Read(tempFile))
                            zip.ExtractAll(source);
                    }
                    finally
                    {
                        // Runs even when download or extraction throws, so the temporary archive
                        // is not left behind.
                        if(File.Exists(tempFile)) File.Delete(tempFile);
                    }
                }
                // Directory.Move fails when the destination exists, so the old folder is removed
                // first.
                if(Directory.Exists(upgradeDir)) 
                    Directory.Delete(upgradeDir, true);
                Directory.Move(source, upgradeDir);
            }
            catch(Exception exc)
            {
                Console.Error.Write(exc.Message + exc.StackTrace);
                return -6;
            }
            return 0;
        }

        /// <summary>
        /// Copies files, then recurses into subfolders, creating destination folders as needed;
        /// with overwrite false an existing target file makes CopyTo throw.
        /// </summary>
        private static void CopyDirectoryTree(string source, string destination, bool overwrite)
        {
            var sourceDir = new DirectoryInfo(source);
            if (!sourceDir.Exists)
                throw new DirectoryNotFoundException("Source directory could not be found: " + source);
            if (!Directory.Exists(destination))
                Directory.CreateDirectory(destination);
            FileInfo[] files = sourceDir.GetFiles();
            foreach (var file in files)
            {
                string temppath = Path.Combine(destination, file.Name);
                file.CopyTo(temppath, overwrite);
            }
            var dirs = sourceDir.GetDirectories();
            foreach (var dir in dirs)
            {
                string temppath = Path.Combine(destination, dir.Name);
                CopyDirectoryTree(dir.FullName, temppath, overwrite);
            }
        }
    }
}
