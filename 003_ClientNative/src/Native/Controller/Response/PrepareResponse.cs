/*
 * Result giving a prepared file's identifier and its current ProcessStatus.
 */
using Caltavio.VidSeg.Client.Native.SharedEntity;

#nullable enable

namespace Caltavio.VidSeg.Client.Native.Controller.Response
{
    public class PrepareResponse
    {
        public string? FriendlyUnionId { get; set; }

        public ProcessStatus Status { get; set; }
    }
}
