/*
 * Event data that hands an HttpWebRequest to subscribers through a read-only property set at
 * construction.
 */
using System;
using System.Net;

namespace TORBEVIA.Client
{
    public sealed class InitializeRequestEventArgs : EventArgs
    {
        public InitializeRequestEventArgs( HttpWebRequest request )
        {
            Request = request;
        }

        public HttpWebRequest Request
        {
            get;
        }
    }
}
