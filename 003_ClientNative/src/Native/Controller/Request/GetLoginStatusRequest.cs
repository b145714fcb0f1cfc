using Caltavio.VidSeg.Client.Helper.Controller;

namespace Caltavio.VidSeg.Client.Native.Controller.Request
{
    /// <summary>
    /// Get login status request.
    /// </summary>
    public class GetLoginStatusRequest : IClientRequest
    {
        /// <summary>
        /// Starts as null despite the non-nullable type; callers must set it.
        /// </summary>
        public string AuthToken { get; set; } = null!;
    }
}
