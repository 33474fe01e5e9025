/*
 * Streams the body of an HTTP GET response into a caller's stream in 4 KB chunks; Program uses it
 * to fetch the update archive into a temporary file.
 */
using System;
using System.Net;
using System.IO;

namespace TORBEVIA.Client.UpdateDownloader
{
    public class RestClientLite
    {
        public void SimpleDownloadUsingHttpGet(string url, Stream target)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Timeout = 300000;
            using (var response = request.GetResponse())
            {
                using (var responseStream = response.GetResponseStream())
                {
                    var buffer = new Byte[4096];
                    int bytesRead;
                    while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        // The target is written only, not flushed, rewound or closed here.
                        target.Write(buffer, 0, bytesRead);
                    }
                }
            }
        }
    }
}
