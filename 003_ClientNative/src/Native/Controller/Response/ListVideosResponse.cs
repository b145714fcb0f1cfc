/*
 * Result wrapping a nullable array of video entities.
 */
using Caltavio.VidSeg.Client.Native.SharedEntity;

namespace Caltavio.VidSeg.Client.Native.Controller.Response
{
    public class ListVideosResponse
    {
        public ProcessFileEntity[]? Videos { get; set; }
    }
}
