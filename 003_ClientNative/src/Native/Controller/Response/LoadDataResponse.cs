/*
 * Result for loading one file. It serializes as {"data": ...}, where the detail object is a
 * ProcessFileEntity plus the editor's saved data under "WorkingData".
 */
using Caltavio.VidSeg.Client.Native.SharedEntity;
using Newtonsoft.Json;

#nullable enable

namespace Caltavio.VidSeg.Client.Native.Controller.Response
{
    public class LoadDataResponse
    {
        [JsonProperty("data")]
        public LoadDataResponseDetail? CombinedData { get; set; }
    }

    public class LoadDataResponseDetail : ProcessFileEntity
    {
        public LoadDataResponseDetail() : base() { }

        /// <summary>
        /// Copies six base fields (Id, Name, Status, HasSubtitle, Parameters, ArbitraryData). It
        /// leaves EditorArbitraryData null for the caller to set.
        /// </summary>
        public LoadDataResponseDetail(ProcessFileEntity entity)
        {
            Id = entity.Id;
            Name = entity.Name;
            Status = entity.Status;
            HasSubtitle = entity.HasSubtitle;
            Parameters = entity.Parameters;
            ArbitraryData = entity.ArbitraryData;
        }

        /// <summary>
        /// Serialized under the JSON key "WorkingData".
        /// </summary>
        [JsonProperty("WorkingData")]
        public object? EditorArbitraryData { get; set; }
    }
}
