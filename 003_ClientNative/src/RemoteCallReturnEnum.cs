namespace Caltavio.VidSeg.Client
{
    /// <summary>
    /// None is 0, so an unset value never reads as Success. Values are positional, so keep member
    /// order when adding.
    /// </summary>
    public enum RemoteCallReturnEnum
    {
        /// <summary>
        /// To retain compatibility.
        /// </summary>
        None,

        Success,

        StatusCode,

        MalformatRespoonse,

        FailedToConnectAuthServer,

        UnknownProtocolError,

        UnknownWebException,

        /// <summary>
        /// Unknown exception.
        /// </summary>
        UnknownException
    }
}
