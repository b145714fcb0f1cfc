using Caltavio.VidSeg.Client.Helper.Controller;
using System.ComponentModel;

namespace Caltavio.VidSeg.Client.Native.Controller.Request
{
    /// <summary>
    /// Every field is nullable, so a handler must cope with any of them being absent from the
    /// payload.
    /// </summary>
    public class ExportRequest : IClientRequest
    {
        public string? Id { get; set; }

        /// <summary>
        /// Would not be verified until user authentication works.
        /// </summary>
        [Description("Would not be verified until user authentication works.")]
        public string? UploadToken { get; set; }

        public string? Html { get; set; }

        /// <summary>
        /// Includes relative(animated) image filename.
        /// </summary>
        [Description("Includes relative(animated) image filename.")]
        public string[]? Assets { get; set; }
    }
}
