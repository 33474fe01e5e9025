/*
 * Sends one JSON-RPC style call over HTTP POST and returns what the reply holds. CallSingle first
 * writes the request into a temporary file so its exact length is known, then copies that file
 * into the request body. It reads the whole response as one JSON object. An "error" member is
 * either returned as the full response or turned into an exception, depending on the caller's
 * flag; otherwise the "result" member, or null, comes back.
 */
using System;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TORBEVIA.Client.UpdateDownloader
{
    public class JsonRpcClientLite
    {
        private readonly string _url;

        public JsonRpcClientLite(string url)
        {
            if(String.IsNullOrEmpty(url)) throw new ArgumentNullException("url");
            _url = url;
        }

        public JToken CallSingle(string method, JObject parameters, bool unwrapAndThrowError)
        {
            var request = (HttpWebRequest)WebRequest.Create(_url);
            request.Method = "POST";
            request.ContentType = "application/json";
            // With write buffering off, HttpWebRequest needs ContentLength set before the body is
            // written, which is why the body is staged in a file first.
            request.AllowWriteStreamBuffering = false;
            // ReadWriteTimeout (60 seconds) limits each read or write on the streams; Timeout (5
            // minutes) limits GetRequestStream and GetResponse.
            request.ReadWriteTimeout = 60000;
            request.Timeout = 300000;
            // DeleteOnClose removes the temporary file when this stream is disposed, after the
            // body has been sent.
            using (var pdata = new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.Read, 1024, FileOptions.DeleteOnClose))
            {
                using (var sw = new StreamWriter(pdata))
                {
                    using (var jw = new JsonTextWriter(sw) { DateFormatHandling = DateFormatHandling.IsoDateFormat, Formatting = Formatting.None, DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind })
                    {
                        // Each call gets a new GUID id; a null parameters argument is sent as an
                        // empty object.
                        var call = new JObject
                        {
                            { "id", Guid.NewGuid().ToString() },
                            { "method", method },
                            { "params", parameters ?? new JObject() }
                        };
                        call.WriteTo(jw);
                        // Both writers must be flushed before Length is read and the stream
                        // rewound, or buffered bytes would be missing from the count and from the
                        // upload.
                        jw.Flush();
                        sw.Flush();
                        pdata.Seek(0, SeekOrigin.Begin);
                        request.ContentLength = pdata.Length;
                        using (var requestStream = request.GetRequestStream())
                        {
                            var buffer = new Byte[4096];
                            int bytesRead;
                            while ((bytesRead = pdata.Read(buffer, 0, buffer.Length)) != 0)
                            {
                                requestStream.Write(buffer, 0, bytesRead);
                            }
                        }
                    }
                }
            }
            // A non-success HTTP status makes GetResponse throw WebException, so only successful
            // replies reach the parsing below.
            using (var response = request.GetResponse())
            {
                using (var responseStream = response.GetResponseStream())
                {
                    using (var sr = new StreamReader(responseStream))
                    {
                        using (var jr = new JsonTextReader(sr))
                        {
                            var root = JObject.Load(jr);
                            JToken jt;
                            // TryGetValue also matches "error": null, so with unwrapAndThrowError
                            // set such a reply throws with the fallback message even when a result
                            // is present.
                            if (root.TryGetValue("error", out jt))
                            {
                                if (!unwrapAndThrowError)
                                    return root;
                                else
                                {
                                    string errorMessage = null;
                                    JObject jtAsObj = jt as JObject;
                                    if (jtAsObj != null)
                                    {
                                        JToken messageToken;
                                        if (jtAsObj.TryGetValue("message", out messageToken))
                                        {
                                            errorMessage = (string)messageToken;
                                        }
                                    }
                                    throw new Exception(errorMessage ?? "Unrecognized JSON-RPC error response.");
                                }
                            }
                            JToken result;
                            if(root.TryGetValue("result", out result)) return result;
                        }
                    }
                }
            }
            // Reached when the reply has neither an "error" nor a "result" member.
            return null;
        }
    }
}
