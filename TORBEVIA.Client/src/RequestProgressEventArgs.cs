/*
 * Event data reporting progress on one JSON-RPC request: its id, method and parameters, a status
 * text, a completion count and an ambient id.
 */
using System;
using Newtonsoft.Json.Linq;

namespace TORBEVIA.Client
{
    public sealed class RequestProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Stores each argument unchanged; the constructor does no checks, so null values pass
        /// through.
        /// </summary>
        public RequestProgressEventArgs( object id, string method, JObject parameters, string status, int complete, string ambient )
        {
            Id = id;
            Method = method;
            Parameters = parameters;
            Status = status;
            Complete = complete;
            Ambient = ambient;
        }

        public object Id
        {
            get;
        }

        public string Method
        {
            get;
        }

        public JObject Parameters
        {
            get;
        }

        public string Status
        {
            get;
        }

        public string Ambient
        {
            get;
        }

        public int Complete
        {
            get;
        }
    }
}
