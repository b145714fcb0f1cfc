/*
 * Request naming a file by Id plus an optional list of asset names. It is paired with
 * EstimateResponse's FileSize.
 */
using Caltavio.VidSeg.Client.Helper.Controller;

#nullable enable

namespace Caltavio.VidSeg.Client.Native.Controller.Request
{
    public class EstimateRequest : IClientRequest
    {
        public string? Id { get; set; }

        public string[]? Assets { get; set; }
    }
}
