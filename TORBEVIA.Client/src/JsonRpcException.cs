/*
 * Exception carrying a JsonRpcError, whose message becomes the exception message. ToString
 * replaces the usual stack-trace output with just that message, extended by string data.
 */
using System;
using Newtonsoft.Json.Linq;

namespace TORBEVIA.Client
{
    public sealed class JsonRpcException : Exception
    {
        public JsonRpcException( JsonRpcError error )
            : base( error.Message )
        {
            Error = error;
        }

        public JsonRpcError Error
        {
            get;
        }

        public override string ToString()
        {
            string message = this.Message;

            if (this.Error.Data != null)
            {
                // Maybe produce prettier output if Data is a string
                string data = this.Error.Data.Type == JTokenType.String ? (string)this.Error.Data : null;
                if (!string.IsNullOrEmpty(data))
                {
                    // Trailing punctuation is trimmed before joining, e.g. message "Not found."
                    // with data "id 7" gives "Not found. id 7".
                    message = message.TrimEnd('.', '!', '?', ',', ':') + ". " + data;
                }
            }

            return message;
        }
    }
}
