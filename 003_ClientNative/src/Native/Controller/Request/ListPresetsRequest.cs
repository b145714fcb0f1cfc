/*
 * Request for the preset list. It carries a language tag that ListPresets checks is not blank.
 */
using Caltavio.VidSeg.Client.Helper.Controller;

namespace Caltavio.VidSeg.Client.Native.Controller.Request
{
    /// <summary>
    /// List presets request.
    /// </summary>
    public class ListPresetsRequest : IClientRequest
    {
        /// <summary>
        /// Declared non-null but starts unset. VideoFileController.ListPresets rejects a null or
        /// whitespace value.
        /// </summary>
        public string Language { get; set; } = null!;
    }
}
