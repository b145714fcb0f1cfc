using System.ComponentModel;

#nullable enable

namespace Caltavio.VidSeg.Client.Native.Controller.Response
{
    /// <summary>
    /// Width and Fps are read back from the produced gif and may differ from the request. Uri is
    /// relative and needs a base before use.
    /// </summary>
    public class GifResponse
    {
        /// <summary>
        /// in `byte` `[1, 100_000_000]`
        /// </summary>
        [Description("in `byte` `[1, 100_000_000]`")]
        public int FileSize { get; set; }

        /// <summary>
        /// relative uri
        /// </summary>
        [Description("relative uri")]
        public string Uri { get; set; } = null!;

        /// <summary>
        /// generated from gif `[1, 1600]` `Width may different from requested value`
        /// </summary>
        [Description("generated from gif `[1, 1600]` `Width may different from requested value`")]
        public int Width { get; set; }

        /// <summary>
        /// generated from gif `[1, 120]` `Fps may different from requested value`
        /// </summary>
        [Description("generated from gif `[1, 120]` `Fps may different from requested value`")]
        public float Fps { get; set; }
    }
}
