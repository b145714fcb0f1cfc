/*
 * Handles the video-file commands Process, ListPresets and VideoInfo, each returning an
 * IClientResponse built with the ControllerBase helpers. All collaborators come in through the
 * constructor and are stored in readonly fields. Process checks the request against activity
 * storage and then hands each id to VideoService's queue. ListPresets returns the built-in presets
 * from PresetData. VideoInfo is marked Obsolete.
 */
using Caltavio.VidSeg.Client.Helper;
using Caltavio.VidSeg.Client.Helper.Controller;
using Caltavio.VidSeg.Client.Helpers;
using Caltavio.VidSeg.Client.Native.Controller.Request;
using Caltavio.VidSeg.Client.Native.Controller.Response;
using Caltavio.VidSeg.Client.Native.Profile;
using Caltavio.VidSeg.Client.Native.Service;
using Caltavio.VidSeg.Client.Native.Storage;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Caltavio.VidSeg.Client.Native.Controller
{
    /// <summary>
    /// VideoFile controller
    /// </summary>
    public class VideoFileController : ControllerBase
    {
        readonly ResponseService responseService;
        readonly SessionService sessionService;
        readonly IActivityStorage activityStorage;
        readonly ServerSettings settings;
        readonly VideoService videoService;
        readonly IHardwareService hardwareService;
        readonly Serilog.ILogger logger;

        /// <summary>
        /// DI constructor.
        /// </summary>
        public VideoFileController(
            ResponseService responseService,
            SessionService sessionService,
            IActivityStorage activityStorage,
            ServerSettings settings,
            VideoService videoService,
            IHardwareService hardwareService,
            Serilog.ILogger logger)
        {
            this.responseService = responseService;
            this.sessionService = sessionService;
            this.activityStorage = activityStorage;
            this.settings = settings;
            this.videoService = videoService;
            this.hardwareService = hardwareService;
            this.logger = logger;
        }

        /// <summary>
        /// Request native client to process video files
        /// </summary>
        /// <param name="request">Request object</param>
        /// <returns>Task of client response</returns>
        [Description("Request native client to process video files")]
        [Produce(ResponseStatus.Accepted)]
        [Produce(ResponseStatus.NotFound)]
        public async Task<IClientResponse> Process(ProcessRequest request)
        {
            // Only the array itself is checked. An empty array passes, both loops do nothing, and
            // the result is Accepted.
            Guard.NotNull(request.Videos, nameof(request.Videos));

            // Validates every id before enqueuing any, so a single unknown id means nothing is
            // queued. For ids ["a","b"] where only "b" is unknown, the answer is NotFound with
            // code 130 and "[b] not found", and "a" is not enqueued.
            foreach (var file in request.Videos)
            {
                if (activityStorage.GetProject(file.Id) == null)
                    return NotFound(file.Id);
            }

            // Enqueues one project at a time, awaiting each call, so the queue order follows the
            // request order.
            foreach (var file in request.Videos)
                await videoService.EnqueueProject(file.Id);

            return Accepted();
        }

        /// <summary>
        /// Get list of default presets
        /// </summary>
        /// <param name="request">Request object</param>
        /// <returns>Task of client response</returns>
        [Description("Get list of default presets")]
        [Produce(ResponseStatus.Ok)]
        public async Task<IClientResponse<ListPresetsResponse>> ListPresets(ListPresetsRequest request)
        {
            // A null, empty or whitespace language fails here, before any response is built.
            Guard.NotNullOrWhiteSpace(request.Language, nameof(request.Language));

            // The response holds the PresetData.Defaults array itself.
            return Ok(new ListPresetsResponse
            {
                Presets = Data.PresetData.Defaults
            });
        }

        /// <summary>
        /// Get info of video
        /// </summary>
        /// <param name="request">Request object</param>
        [System.Obsolete("Obsoleted, may remove from next version")]
        [Description("Get info of video")]
        [Produce(ResponseStatus.Ok)]
        [Produce(ResponseStatus.NotFound)]
        public async Task<IClientResponse> VideoInfo(VideoInfoRequest request)
        {
            // Always answers NotFound with code 130 and the message "[] not found", whatever Id is
            // given.
            return NotFound(string.Empty);
        }
    }
}
