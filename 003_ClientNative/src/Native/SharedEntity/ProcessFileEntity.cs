/*
 * Carries a project's state across the client boundary. ArbitraryData is carried as an opaque
 * object.
 */
using Caltavio.VidSeg.Contracts.Reciprocity;
using Newtonsoft.Json;

namespace Caltavio.VidSeg.Client.Native.SharedEntity
{
    public class ProcessFileEntity
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public ProcessStatus Status { get; set; }

        public bool HasSubtitle { get; set; }

        public ImageProcessParameters? Parameters { get; set; }

        /// <summary>
        /// Serialized under "Data" instead of the property name.
        /// </summary>
        [JsonProperty("Data")]
        public object ArbitraryData { get; set; }
    }
}
