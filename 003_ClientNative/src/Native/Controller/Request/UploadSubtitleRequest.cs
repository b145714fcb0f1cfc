using Caltavio.VidSeg.Client.Helper.Controller;
using System.ComponentModel;

#nullable enable

namespace Caltavio.VidSeg.Client.Native.Controller.Request
{
    public class UploadSubtitleRequest : IClientRequest
    {
        /// <summary>
        /// Target video id. Text carries the whole subtitle body, and Type names its format.
        /// </summary>
        public string Id { get; set; } = null!;

        /// <summary>
        /// text context
        /// </summary>
        public string Text { get; set; } = null!;

        /// <summary>
        /// typically is the extension of file, e.g. vtt/srt
        /// </summary>
        [Description("typically is the extension of file, e.g. vtt/srt")]
        public string Type { get; set; } = null!;
    }
}
