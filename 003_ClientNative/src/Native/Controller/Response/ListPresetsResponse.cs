/*
 * Result wrapping the preset array. ListPresets fills it with PresetData.Defaults.
 */
using Caltavio.VidSeg.Client.Native.SharedEntity;

namespace Caltavio.VidSeg.Client.Native.Controller.Response
{
    /// <summary>
    /// List presets response.
    /// </summary>
    public class ListPresetsResponse
    {
        public PresetEntity[]? Presets { get; set; }
    }
}
