/*
 * Collects JSON-RPC notifications and calls, each paired with its id and response handler, for a
 * subclass to send in Post. The fluent Notify and Call methods append to Requests in order.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace TORBEVIA.Client
{
    public abstract class JsonRpcBatch
    {
        /// <summary>
        /// Posts the requests configured in this batch.
        /// </summary>
        public abstract void Post();

        protected readonly List<KeyValuePair<JToken, KeyValuePair<JObject, ResponseEventHandler>>> Requests = new List<KeyValuePair<JToken, KeyValuePair<JObject, ResponseEventHandler>>>();

        protected JsonRpcBatch(JObject notification)
        {
            Notify(notification);
        }

        protected JsonRpcBatch(JObject request, ResponseEventHandler handler)
        {
            Call(request, handler);
        }

        /// <summary>
        /// Removes any id from the given object itself, because a notification expects no response;
        /// it is stored with a null id and no handler.
        /// </summary>
        public JsonRpcBatch Notify(JObject notification)
        {
            var id = notification["id"];
            if (id != null)
            {
                notification.Remove("id");
            }
            Requests.Add(new KeyValuePair<JToken, KeyValuePair<JObject, ResponseEventHandler>>(null, new KeyValuePair<JObject, ResponseEventHandler>(notification, null)));
            return this;
        }

        /// <summary>
        /// A request without an id, or with a null id, is deep-cloned before a new GUID id is
        /// assigned, so the caller's object stays unchanged; an existing id is kept and used as the
        /// key.
        /// </summary>
        public JsonRpcBatch Call(JObject request, ResponseEventHandler handler)
        {
            var id = request["id"];
            if (id == null || id.Type == JTokenType.Null)
            {
                request = (JObject) request.DeepClone();
                id = new JValue(Guid.NewGuid().ToString("D"));
                request["id"] = id;
            }
            Requests.Add(new KeyValuePair<JToken, KeyValuePair<JObject, ResponseEventHandler>>(id, new KeyValuePair<JObject, ResponseEventHandler>(request, handler)));
            return this;
        }
    }
}
