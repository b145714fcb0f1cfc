namespace Caltavio.VidSeg.VideoProcessor.Model
{
    public class VideoConfigure
    {
        /// <summary>
        /// Combined token for authorize.
        /// </summary>
        public string CombinedToken { get; set; } = null!;

        /// <summary>
        /// A bare file name is resolved by process start, not by this class.
        /// </summary>
        public string FfmpegBinaryPath { get; set; } = "ffmpeg.exe";

        /// <summary>
        /// Algorithm server ws url
        /// </summary>
        public string AlgoServerUrl { get; set; } = "wss://localhost:44316/imgmanalgo";
    }
}
