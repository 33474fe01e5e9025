/*
 * Event data that hands a parsed JsonRpcResponse to subscribers.
 */
using System;

namespace TORBEVIA.Client
{
    public sealed class ResponseEventArgs : EventArgs
    {
        public ResponseEventArgs( JsonRpcResponse response )
        {
            Response = response;
        }

        public JsonRpcResponse Response
        {
            get;
        }
    }
}
