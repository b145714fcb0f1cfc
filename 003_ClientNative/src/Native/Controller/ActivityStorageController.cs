/*
 * Serves the stored videos through request handlers that upload a video streamed from a multipart
 * request, attach or remove subtitles, range-check and update per-video parameters, delete videos
 * and list them. Each handler looks projects up through IActivityStorage, changes them, and
 * answers through the base class helpers Ok, BadRequest, NotFound or NoContent. An upload creates
 * its project before any bytes arrive and removes it again if streaming or video probing fails.
 * The batch handlers look up every requested id first and change projects only when all of them
 * exist.
 */
using HttpMultipartParser;
using Caltavio.VidSeg.Client.Helper;
using Caltavio.VidSeg.Client.Helper.Controller;
using Caltavio.VidSeg.Client.Helpers;
using Caltavio.VidSeg.Client.Native.Controller.Request;
using Caltavio.VidSeg.Client.Native.Controller.Response;
using Caltavio.VidSeg.Client.Native.Service;
using Caltavio.VidSeg.Client.Native.Storage;
using Caltavio.VidSeg.Contracts.Reciprocity;
using Caltavio.VidSeg.VideoProcessor;
using Caltavio.VidSeg.VideoProcessor.Subtitle;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;

namespace Caltavio.VidSeg.Client.Native.Controller
{
    public class ActivityStorageController : ControllerBase
    {
        /// <summary>
        /// Upper bound on stored projects. With 100 already stored, the next upload is refused.
        /// </summary>
        private const int MaxVideoNum = 100;
        /// <summary>
        /// File access goes through IFileSystem, so the upload writes via fs.FileStream and fs.Path
        /// rather than the static System.IO types.
        /// </summary>
        private readonly IFileSystem fs;
        private readonly ResponseService responseService;
        private readonly SessionService sessionService;
        private readonly IActivityStorage activityStorage;
        private readonly VideoService videoService;
        private readonly Serilog.ILogger logger;

        public ActivityStorageController(
            IFileSystem fs,
            ResponseService responseService,
            SessionService sessionService,
            IActivityStorage activityStorage,
            VideoService videoService,
            Serilog.ILogger logger) {
            this.fs = fs;
            this.responseService = responseService;
            this.sessionService = sessionService;
            this.activityStorage = activityStorage;
            this.videoService = videoService;
            this.logger = logger;
        }

        [Description("Upload video to activity storage<br/>function in `Http` only")]
        [Produce(ResponseStatus.Ok)]
        [Produce(ResponseStatus.BadRequest, ResponseCode.ActivityStorageUnknownFormatVideo)]
        [Produce(ResponseStatus.BadRequest, ResponseCode.ActivityStorageTooMuchVideos)]
        public async Task<IClientResponse<UploadVideoResponse>> UploadVideo(UploadVideoRequest request) {
            // The count is checked before a project is created, so it covers existing projects
            // only.
            if (activityStorage.GetAll().Length >= MaxVideoNum) {
                return BadRequest<UploadVideoResponse>(ResponseCode.ActivityStorageTooMuchVideos, $"too much videos (maximum: {MaxVideoNum})");
            }

            // The project is created first so that its VideoFile path exists as the target for the
            // incoming bytes.
            var p = activityStorage.CreateProject();
            Stream fileStream = null;
            try {
                // The callback runs per received chunk. Only on the call where no stream exists
                // yet and partNumber is its default value does it open the file, name the project
                // and persist it. Every call then appends its bytes.
                await request.File.ReadAsync((name, fileName, type, disposition, buffer, bytes, partNumber) => {
                    if (fileStream is null && partNumber == default) {
                        fileStream = fs.FileStream.Create(p.VideoFile.FullName, FileMode.OpenOrCreate);
                        // The project name is the uploaded file name without its extension, so
                        // "clip.mp4" becomes "clip".
                        p.Name = fs.Path.GetFileNameWithoutExtension(fileName);
                        activityStorage.Persist();
                    }

                    fileStream.Write(buffer, 0, bytes);
                });
            }
            catch {
                // On any failure while reading, the partial stream is released and the project
                // removed before the exception is rethrown.
                fileStream?.Dispose();
                activityStorage.RemoveProject(p);
                throw;
            }
            // Disposing flushes and releases the written file before ExtractVideoInfo opens it.
            fileStream?.Dispose();

            var (info, error) = await videoService.ExtractVideoInfo(p.VideoFile);
            // A non-empty error means the file could not be read as a video, so the project and
            // its file entry are dropped.
            if (!string.IsNullOrEmpty(error)) {
                activityStorage.RemoveProject(p);
                return BadRequest<UploadVideoResponse>(ResponseCode.ActivityStorageUnknownFormatVideo, "not valid video format");
            }

            p.VideoInfo = info;
            // Persisted a second time so that the extracted video info is stored along with the
            // name saved earlier.
            activityStorage.Persist();
            return Ok(new UploadVideoResponse { 
                Video = p.ToFileEntity()
            });
        }

        [Description("Upload subtitle to specific video")]
        [Produce(ResponseStatus.Ok)]
        [Produce(ResponseStatus.BadRequest, ResponseCode.ParsingSubtitleFailed)]
        [Produce(ResponseStatus.BadRequest, ResponseCode.UnknownSubTypeToImport)]
        [Produce(ResponseStatus.NotFound)]
        public async Task<IClientResponse<UploadSubtitleResponse>> UploadSubtitle(UploadSubtitleRequest request) {
            // The text is rejected before the lookup when it is null, empty or whitespace.
            Guard.NotNullOrWhiteSpace(request.Text, nameof(request.Text));

            var p = activityStorage.GetProject(request.Id);
            if (p is null) {
                return NotFound<UploadSubtitleResponse>(request.Id);
            }

            // Parsing ignores case. A type name that is not in SubtitleTypeEnum skips parsing and
            // ends in UnknownSubTypeToImport.
            if (Enum.TryParse<SubtitleTypeEnum>(request.Type, true, out var type)) {
                try {
                    // Any exception from parsing the text or writing it into the project is logged
                    // as a warning and reported as ParsingSubtitleFailed.
                    SubtitleParser
                        .GetSubtitle(request.Text, type)
                        .Write(p);
                    return Ok(new UploadSubtitleResponse { Video = p.ToFileEntity() });
                }
                catch (Exception ex) {
                    logger.Warning(ex, "error when parsing subtitle");
                    return BadRequest<UploadSubtitleResponse>(
                        ResponseCode.ParsingSubtitleFailed,
                        $"Failed to parse subtitle which type is {request.Type}.");
                }
            }

            return BadRequest<UploadSubtitleResponse>(
                ResponseCode.UnknownSubTypeToImport,
                $"{request.Type} is not a known type to import.");
        }

        [Description("Delete subtitle from specific video")]
        [Produce(ResponseStatus.Ok)]
        [Produce(ResponseStatus.NotFound)]
        public async Task<IClientResponse<DeleteSubtitleResponse>> DeleteSubtitle(DeleteSubtitleRequest request) {
            Guard.NotNull(request.Videos, nameof(request.Videos));

            // First pass: the first unknown id returns NotFound before any subtitle is removed.
            foreach (var v in request.Videos) {
                if (!(activityStorage.GetProject(v.Id) is { } p)) {
                    return NotFound<DeleteSubtitleResponse>(v.Id);
                }
            }

            // Second pass: each project is fetched again and its subtitle stripped. ToArray forces
            // the lazy Select, so the removals happen before Persist runs.
            var updated = request.Videos
                .Select(a => a.Id)
                .Select(id => { 
                    var p = activityStorage.GetProject(id);
                    p.RemoveSubtitle();
                    return p;
                })
                .Select(a => a.ToFileEntity())
                .ToArray();

            activityStorage.Persist();
            return Ok(new DeleteSubtitleResponse { Videos = updated });
        }

        [Description("Remove specific video from activity storage")]
        [Produce(ResponseStatus.NoContent)]
        [Produce(ResponseStatus.NotFound)]
        public async Task<IClientResponse> DeleteVideo(DeleteVideoRequest request) {
            Guard.NotNull(request.Videos, nameof(request.Videos));

            // Same two-pass pattern as DeleteSubtitle. An empty Videos list passes both loops and
            // returns NoContent.
            foreach (var v in request.Videos) {
                if (!(activityStorage.GetProject(v.Id) is { } p)) {
                    return NotFound(v.Id);
                }
            }

            foreach (var id in request.Videos.Select(a => a.Id)) {
                activityStorage.RemoveProject(id);
            }

            return NoContent();
        }

        [Description("Update specific video of its configuration")]
        [Produce(ResponseStatus.Ok)]
        [Produce(ResponseStatus.BadRequest, ResponseCode.InvalidArgument)]
        [Produce(ResponseStatus.NotFound)]
        public async Task<IClientResponse<UpdateVideoResponse>> UpdateVideo(UpdateVideoRequest request) {
            Guard.NotNull(request.Videos, nameof(request.Videos));

            // Unlike the delete handlers, this gathers every missing id, and the NotFound message
            // lists them one per line.
            var notfounds = request.Videos
                .Select(a => new { id = a.Id, proj = activityStorage.GetProject(a.Id) })
                .Where(a => a.proj is null)
                .ToArray();

            if (notfounds.Length != 0) {
                return NotFound<UpdateVideoResponse>(string.Join(Environment.NewLine, notfounds.Select(a=>a.id)));
            }


            var errs = new List<string>();
            // Only entries that carry Parameters are checked. Each BoundaryCheck yields either
            // null or a message, so all violations across all videos are reported together.
            foreach (var x in request.Videos) {
                if (x.Parameters.HasValue) {
                    var v = x.Parameters.Value;
                    errs.AddRange(new[] {
                        BoundaryCheck(v.DifferentTypeMinDifference, 0, 100000, nameof(v.DifferentTypeMinDifference), x.Id),
                        BoundaryCheck(v.SameTypeMaxDifference, 0, 100000, nameof(v.SameTypeMaxDifference), x.Id),
                        BoundaryCheck(v.SimilarTypeMaxDifference, 0, 100000, nameof(v.SimilarTypeMaxDifference), x.Id),
                        BoundaryCheck(v.SmoothTypeMinValue, 0, 100, nameof(v.SmoothTypeMinValue), x.Id),
                        BoundaryCheck(v.ShortNoneCombiningMaxDurationInMs, 0, 1000000, nameof(v.ShortNoneCombiningMaxDurationInMs), x.Id)
                        });
                }
            }

            // Null results mark values that were unset or in range and are dropped. Any remaining
            // message rejects the whole batch.
            var err = errs.Where(a => !(a is null));
            if (err.Any()) {
                var msg = string.Join(Environment.NewLine, err);
                return BadRequest<UpdateVideoResponse>(ResponseCode.InvalidArgument, msg);
            }

            // Update runs only after every id and range check has passed. ToArray forces each
            // update before the response is built.
            var updated = request.Videos
                .Select(video => activityStorage.Update(video))
                .Select(a => a.ToFileEntity())
                .ToArray();

            return Ok(new UpdateVideoResponse { Videos = updated });
        }

        [Description("Get list of videos stored in activity storage")]
        [Produce(ResponseStatus.Ok)]
        public async Task<IClientResponse<ListVideosResponse>> ListVideos(ListVideosRequest request) {
            // Videos are returned oldest upload first.
            var videos = activityStorage
                .GetAll()
                .OrderBy(a=>a.UploadTime)
                .Select(a => a.ToFileEntity())
                .ToArray();
            return Ok(new ListVideosResponse { Videos = videos });
        }

        /// <summary>
        /// Returns null when the value is unset or within the inclusive range [min, max]. Otherwise
        /// it returns a message naming the video id. For example, 150 for SmoothTypeMinValue on id
        /// "a" gives "[a]Value [150] of [SmoothTypeMinValue] must be greater than or equal to 0 and
        /// less than or equal to 100."
        /// </summary>
        private string BoundaryCheck(int? value, int min, int max, string paramName, string id) {
            if (!value.HasValue) return null;
            var v = value.Value;
            return v.CompareTo(min) < 0 || v.CompareTo(max) > 0
                ? $"[{id}]Value [{v}] of [{paramName}]" + $" must be greater than or equal to {min} and less than or equal to {max}."
                : null;

        }
    }
}
