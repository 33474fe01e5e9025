/*
 * Wraps a JSON-RPC error object as its integer code, its message (taken from message or, failing
 * that, from error) and its optional data token.
 */
using Newtonsoft.Json.Linq;

namespace TORBEVIA.Client
{
    public sealed class JsonRpcError
    {
        public JsonRpcError( JObject error )
        {
            Code = (int) error[ "code" ];
            Message = (string) ( error[ "message" ] ?? error[ "error" ] );
            Data = error[ "data" ];
        }

        public int Code
        {
            get;
        }

        public string Message
        {
            get;
        }

        public JToken Data
        {
            get;
        }
    }
}
