// Stand-in for the TORBEVIA update server, which can't be had here: a small working replacement on
// HttpListener, bound to 127.0.0.1 only. Its packages folder holds <appid>/<version>/ folders, each the
// files of that version of an app. A POST takes a JSON-RPC request object, or an array of them answered
// with an array; AutoUpdate.GetVersion answers the highest version folder of an app. A GET of
// /AutoUpdate/<appid>/<version> answers the zip of that folder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Ionic.Zip;
using Newtonsoft.Json.Linq;

namespace TORBEVIA.Client.Stubs
{
    public sealed class UpdateServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _packagesDir;

        public UpdateServer(int port, string packagesDir)
        {
            _packagesDir = packagesDir;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(state => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                byte[] body;
                if (context.Request.HttpMethod == "POST")
                {
                    JToken request;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        request = JToken.Parse(reader.ReadToEnd());
                    }
                    var batch = request as JArray;
                    JToken answer = batch != null ? (JToken)new JArray(batch.Select(r => Answer((JObject)r)).Where(a => a != null)) : Answer((JObject)request);
                    body = answer == null || !answer.HasValues ? new byte[0] : Encoding.UTF8.GetBytes(answer.ToString());
                    context.Response.ContentType = "application/json";
                }
                else
                {
                    var parts = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                    var dir = parts.Length == 3 && parts[0] == "AutoUpdate" ? Path.Combine(_packagesDir, parts[1], parts[2]) : null;
                    if (dir == null || !Directory.Exists(dir))
                    {
                        context.Response.StatusCode = 404;
                        return;
                    }
                    using (var zip = new ZipFile())
                    {
                        var stream = new MemoryStream();
                        zip.AddDirectory(dir);
                        zip.Save(stream);
                        body = stream.ToArray();
                    }
                    context.Response.ContentType = "application/zip";
                }
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }

        private JObject Answer(JObject request)
        {
            var id = request["id"];
            JObject error = null;
            JToken result = null;
            if ((string)request["method"] == "AutoUpdate.GetVersion")
            {
                var appId = (string)request["params"]?["id"];
                var appDir = Path.Combine(_packagesDir, appId ?? string.Empty);
                var versions = !string.IsNullOrEmpty(appId) && Directory.Exists(appDir) ? Directory.GetDirectories(appDir).Select(Path.GetFileName).ToList() : null;
                if (versions != null && versions.Count > 0)
                {
                    result = versions.OrderBy(v => new Version(v)).Last();
                }
                else
                {
                    error = new JObject { { "code", -32000 }, { "message", "No update package for app " + appId + "." } };
                }
            }
            else
            {
                error = new JObject { { "code", -32601 }, { "message", "Method not found" } };
            }

            if (id == null)
            {
                return null;
            }
            return error != null ? new JObject { { "id", id }, { "error", error } } : new JObject { { "id", id }, { "result", result } };
        }
    }
}
