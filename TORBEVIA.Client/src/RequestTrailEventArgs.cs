/*
 * Event data carrying the text of a request through a read-only property.
 */
using System;

namespace TORBEVIA.Client
{
    public class RequestTrailEventArgs : EventArgs
    {
        public RequestTrailEventArgs(string request)
        {
            Request = request;
        }

        public string Request
        {
            get;
        }
    }
}
