/*
 * Request for a GIF cut from the file with the given Id, spanning StartInMs to EndInMs. In JSON
 * those two properties travel as "Start" and "End" instead of their C# names. Fps, Width and
 * FileSize are nullable and default to null, so the caller can leave each one unset. GifResponse
 * reports the values actually used.
 */
using Caltavio.VidSeg.Client.Helper.Controller;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Caltavio.VidSeg.Client.Native.Controller.Request
{
    /// <summary>
    /// The documented ranges appear only in comments and Description attributes. Nothing in this
    /// class enforces them.
    /// </summary>
    public class GifRequest : IClientRequest
    {
        public string? Id { get; set; }

        /// <summary>
        /// in `[0, Max]`
        /// </summary>
        [JsonProperty("Start")]
        [Description("in `[0, Max]`")]
        public int StartInMs { get; set; }

        /// <summary>
        /// in `[0, Max]`
        /// </summary>
        [JsonProperty("End")]
        [Description("in `[0, Max]`")]
        public int EndInMs { get; set; }

        /// <summary>
        /// in `(0, 120]`
        /// </summary>
        [Description("in `(0, 120]`")]
        public float? Fps { get; set; } = null;

        /// <summary>
        /// in `pixel` `[1, 1600]`
        /// </summary>
        [Description("in `pixel` `[1, 1600]`")]
        public int? Width { get; set; } = null;

        /// <summary>
        /// in `byte` `[1, 100_000_000]`
        /// </summary>
        [Description("in `byte` `[1, 100_000_000]`")]
        public int? FileSize { get; set; } = null;
    }
}
