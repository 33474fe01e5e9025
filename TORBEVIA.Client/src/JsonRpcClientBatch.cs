/*
 * A batch whose Post sends the requests it has collected through the owning client's Post. The
 * constructors differ only in whether the first entry is a notification or a call with a handler.
 */
using Newtonsoft.Json.Linq;

namespace TORBEVIA.Client
{
    internal sealed class JsonRpcClientBatch : JsonRpcBatch
    {
        private readonly JsonRpcClient _client;

        public JsonRpcClientBatch(JsonRpcClient client, JObject notification)
            : base(notification)
        {
            _client = client;
        }

        public JsonRpcClientBatch(JsonRpcClient client, JObject request, ResponseEventHandler handler)
            : base(request, handler)
        {
            _client = client;
        }

        public override void Post()
        {
            _client.Post(Requests);
        }
    }
}
