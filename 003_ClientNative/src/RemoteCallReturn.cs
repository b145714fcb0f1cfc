/*
 * Describes a remote call's outcome: result kind, optional HTTP status, body, error code and
 * exception; the generic subclass adds a typed value.
 */
using System;
using System.Net;

namespace Caltavio.VidSeg.Client
{
    public class RemoteCallReturn<T> : RemoteCallReturn
    {
        public T Value { get; set; }
    }

    public class RemoteCallReturn
    {
        public RemoteCallReturnEnum Type { get; set; }
        public HttpStatusCode? StatusCode { get; set; }
        public string Body { get; set; }
        public int? ErrorCode { get; set; }
        public Exception Exception { get; set; }
    }
}
