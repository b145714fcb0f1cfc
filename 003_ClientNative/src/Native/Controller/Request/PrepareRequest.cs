/*
 * Request carrying one file path. It is answered by PrepareResponse.
 */
using Caltavio.VidSeg.Client.Helper.Controller;

#nullable enable

namespace Caltavio.VidSeg.Client.Native.Controller.Request
{
    public class PrepareRequest : IClientRequest
    {
        public string? FilePath { get; set; }
    }
}
