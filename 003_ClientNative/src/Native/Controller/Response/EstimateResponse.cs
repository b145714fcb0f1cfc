/*
 * Result holding a single size value as a long.
 */
#nullable enable

namespace Caltavio.VidSeg.Client.Native.Controller.Response
{
    public class EstimateResponse
    {
        public long FileSize { get; set; }
    }
}
