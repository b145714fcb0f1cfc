using Caltavio.VidSeg.Client.Native.SharedEntity;

namespace Caltavio.VidSeg.Client.Native.Controller.Response
{
    /// <summary>
    /// Response of deleting subtitle
    /// </summary>
    public class DeleteSubtitleResponse
    {
        /// <summary>
        /// Nullable array of the affected video entities.
        /// </summary>
        public ProcessFileEntity[]? Videos { get; set; }
    }
}
