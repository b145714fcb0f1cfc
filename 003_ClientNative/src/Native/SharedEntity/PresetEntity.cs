/*
 * Holds a named, described set of image processing parameters.
 */
using Caltavio.VidSeg.Contracts.Reciprocity;

namespace Caltavio.VidSeg.Client.Native.SharedEntity
{
    /// <summary>
    /// PresetEntity class
    /// </summary>
    public class PresetEntity
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public ImageProcessParameters Parameters { get; set; }
    }
}
