/*
 * Request whose Videos array names the files whose subtitles are to be deleted. Only each entry's
 * Id is read.
 */
using Caltavio.VidSeg.Client.Helper.Controller;
using Caltavio.VidSeg.Client.Native.SharedEntity;
using System.ComponentModel;

#nullable enable

namespace Caltavio.VidSeg.Client.Native.Controller.Request
{
    /// <summary>
    /// Videos is nullable, so a handler has to check for null before looping over it.
    /// </summary>
    public class DeleteSubtitleRequest : IClientRequest
    {
        /// <summary>
        /// Only `Id` field is accepted
        /// </summary>
        [Description("Only `Id` field is accepted")]
        public ProcessFileEntity[]? Videos { get; set; }
    }
}
