/*
 * Sends JSON-RPC requests as HTTP POST bodies and pairs the answers with the calls. CallSingle
 * sends one call and returns its result or throws JsonRpcException. Call and Notify start a
 * JsonRpcClientBatch, whose Post hands its queued entries back to the internal Post to go out as
 * one JSON array. Send raises events in a fixed order: InitializeRequest before any body is
 * written, RequestTrail with the serialized text, RequestProgress "Sent" for each call, then
 * "Completed" and Response for each call that got an answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TORBEVIA.Client
{
    public class JsonRpcClient
    {
        public JsonRpcClient(string url)
        {
            // A null or empty url throws ArgumentNullException.
            if (String.IsNullOrEmpty(url)) throw new ArgumentNullException("url");
            Url = url;
        }

        public string Url
        {
            get;
        }

        public string ClientAppId
        {
            get;
            set;
        }

        public event EventHandler<InitializeRequestEventArgs> InitializeRequest;

        public event EventHandler<RequestTrailEventArgs> RequestTrail;

        public event EventHandler<RequestProgressEventArgs> RequestProgress;

        public event ResponseEventHandler Response;

        public JToken CallSingle(string method, IDictionary<string, object> parameters)
        {
            // Each call gets a new GUID id, which is what Send matches the answer on. Null
            // parameters go out as an empty params object.
            var call = new JObject
            {
                { "id", Guid.NewGuid().ToString() },
                { "method", method },
                { "params", parameters != null ? JObject.FromObject(parameters) : new JObject() }
            };
            // A lone call is sent as a bare object, not an array. Send then treats a non-array
            // reply as the answer to it.
            var response = Send(call, new List<JObject> { call })[0];
            if (response.IsError)
            {
                throw new JsonRpcException(response.Error);
            }
            return response.Result;
        }

        public JsonRpcBatch Call(JObject request, ResponseEventHandler handler)
        {
            return new JsonRpcClientBatch(this, request, handler);
        }

        public JsonRpcBatch Notify(JObject notification)
        {
            return new JsonRpcClientBatch(this, notification);
        }

        /// <summary>
        /// Entries with a null key are notifications: they are written into the body but expect no
        /// answer. Send returns one entry per call, in order and null where unanswered, so
        /// responses[i] belongs to calls[i]. The handler runs after the client's Response event for
        /// the same answer.
        /// </summary>
        internal void Post(List<KeyValuePair<JToken, KeyValuePair<JObject, ResponseEventHandler>>> requests)
        {
            var calls = requests.Where(r => r.Key != null).ToList();
            var responses = Send(new JArray(requests.Select(r => r.Value.Key)), calls.Select(r => r.Value.Key).ToList());
            for (var i = 0; i < calls.Count; i++)
            {
                if (responses[i] != null)
                {
                    calls[i].Value.Value?.Invoke(this, new ResponseEventArgs(responses[i]));
                }
            }
        }

        private List<JsonRpcResponse> Send(JToken body, List<JObject> calls)
        {
            // Timeout (300 s) covers getting the request stream and the response. ReadWriteTimeout
            // (60 s) covers each read or write on those streams.
            var request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.UserAgent = ClientAppId;
            request.ReadWriteTimeout = 60000;
            request.Timeout = 300000;
            // Handlers may still change the request here, because nothing has been written to it
            // yet.
            InitializeRequest?.Invoke(this, new InitializeRequestEventArgs(request));

            var text = new StringWriter();
            // Dates are written in ISO form, and RoundtripKind keeps their UTC or offset marker.
            using (var jw = new JsonTextWriter(text) { DateFormatHandling = DateFormatHandling.IsoDateFormat, Formatting = Formatting.None, DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind })
            {
                body.WriteTo(jw);
            }
            RequestTrail?.Invoke(this, new RequestTrailEventArgs(text.ToString()));

            var bytes = Encoding.UTF8.GetBytes(text.ToString());
            request.ContentLength = bytes.Length;
            using (var requestStream = request.GetRequestStream())
            {
                requestStream.Write(bytes, 0, bytes.Length);
            }
            foreach (var call in calls)
            {
                OnRequestProgress(call, "Sent", 0, null);
            }

            JToken root;
            using (var response = request.GetResponse())
            {
                using (var responseStream = response.GetResponseStream())
                {
                    using (var sr = new StreamReader(responseStream))
                    {
                        using (var jr = new JsonTextReader(sr))
                        {
                            // An empty reply body leaves root null, so every call then gets a null
                            // response and raises no events.
                            root = jr.Read() ? JToken.Load(jr) : null;
                        }
                    }
                }
            }

            var answers = root as JArray;
            var responses = new List<JsonRpcResponse>();
            foreach (var call in calls)
            {
                // In an array reply, ids are compared with DeepEquals, so 1 and "1" do not match.
                // A non-array reply is used as the answer for every call.
                var answer = answers != null ? answers.FirstOrDefault(a => JToken.DeepEquals(a["id"], call["id"])) : root;
                // An answer that is not a JSON object throws InvalidCastException here.
                var rpcResponse = answer != null ? new JsonRpcResponse((JObject)answer) : null;
                if (rpcResponse != null)
                {
                    OnRequestProgress(call, "Completed", 100, rpcResponse.AmbientId);
                    Response?.Invoke(this, new ResponseEventArgs(rpcResponse));
                }
                responses.Add(rpcResponse);
            }
            return responses;
        }

        private void OnRequestProgress(JObject call, string status, int complete, string ambient)
        {
            // params is passed only when it is a JSON object, otherwise null. The raw id value is
            // taken from its JValue.
            RequestProgress?.Invoke(this, new RequestProgressEventArgs(((JValue)call["id"]).Value, (string)call["method"], call["params"] as JObject, status, complete, ambient));
        }
    }
}
