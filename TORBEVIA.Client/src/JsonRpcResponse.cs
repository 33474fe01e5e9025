/*
 * Parses one JSON-RPC response object into an id, either an error or a result, and an optional
 * ambient id, and writes it back out as text. The id keeps its JSON type as an int or a string,
 * with GUID tokens turned into strings. ToString and Serialize both render an error through
 * JsonRpcException's formatting, otherwise the result as JSON, or null when there is neither.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TORBEVIA.Client
{
    public sealed class JsonRpcResponse
    {
        public JsonRpcResponse(JObject response)
        {
            var id = response["id"];
            if (id != null)
            {
                switch (id.Type)
                {
                    case JTokenType.Integer:
                        Id = (int)id;
                        break;
                    case JTokenType.String:
                        Id = (string)id;
                        break;
                    case JTokenType.Guid:
                        Id = ((Guid)id).ToString();
                        break;
                    // Any other id type, including an explicit JSON null, throws instead of
                    // producing a response.
                    default:
                        throw new Exception("Unexpected JSON-RPC response id type: " + id.Type);
                }
            }

            // An error member that is not an object, such as a plain string, is ignored and the
            // result is read instead.
            var error = response["error"] as JObject;
            if (error != null)
            {
                Error = new JsonRpcError(error);
            }
            else
            {
                Result = response["result"];
                var errorObj = Result as JObject;
                // A result object with both code and error keys and at most three keys in all is
                // treated as an error, e.g. {"code":5,"error":"busy","data":1}. A fourth key keeps
                // it a result.
                if (errorObj != null && errorObj.ContainsKey("code") && errorObj.ContainsKey("error") && errorObj.Count <= 3)
                {
                    Error = new JsonRpcError(errorObj);
                    Result = null;
                }
            }

            // Ambient values that are not strings are ignored.
            var ambient = response["ambient"];
            if (ambient != null && ambient.Type == JTokenType.String)
            {
                AmbientId = (string) ambient;
            }
        }

        public object Id
        {
            get;
        }

        public bool IsError
        {
            get
            {
                return Error != null;
            }
        }

        public JsonRpcError Error
        {
            get;
        }

        public JToken Result
        {
            get;
        }

        public string AmbientId
        {
            get;
        }

        public override string ToString()
        {
            return ToString(indent: true);
        }

        public string ToString(bool indent)
        {
            if (Error != null)
            {
                return new JsonRpcException(Error).ToString();
            }

            // Without an error, a missing result prints as the text null.
            return Result != null ? Result.ToString(indent ? Formatting.Indented : Formatting.None) : "null";
        }

        public void Serialize(TextWriter writer, bool indent)
        {
            if (Error != null)
            {
                writer.Write(new JsonRpcException(Error).ToString());
            }
            else if (Result != null)
            {
                var serializer = new JsonSerializer
                {
                    DateFormatHandling = DateFormatHandling.IsoDateFormat,
                    DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
                    NullValueHandling = NullValueHandling.Ignore,
                    Formatting = indent ? Formatting.Indented : Formatting.None
                };

                serializer.Serialize(writer, Result);
            }
            else
            {
                writer.Write("null");
            }
        }
    }
}
