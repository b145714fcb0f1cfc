/*
 * Result returning the one uploaded video.
 */
using Caltavio.VidSeg.Client.Native.SharedEntity;

namespace Caltavio.VidSeg.Client.Native.Controller.Response
{
    public class UploadVideoResponse
    {
        public ProcessFileEntity? Video { get; set; }
    }
}
