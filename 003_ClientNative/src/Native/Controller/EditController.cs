/*
 * Exposes the editor's endpoints for one project, looked up by request id in activity storage,
 * which answer not-found when no project matches. Save and LoadData write and read the browser's
 * editor JSON. Gif cuts a clip to mpeg4, then renders a GIF from that clip, optionally fitting fps
 * or width to a byte budget from two trial renders. Export writes or builds an index page, asks
 * the export daemon for an id, uploads the page and listed assets under that id, and reports their
 * total size. Clips and GIFs whose output path already exists are reused rather than rendered
 * again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mime;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using SmartFormat;
using Caltavio.VidSeg.Client.Helper;
using Caltavio.VidSeg.Client.Helper.Controller;
using Caltavio.VidSeg.Client.Native.Controller.Request;
using Caltavio.VidSeg.Client.Native.Controller.Response;
using Caltavio.VidSeg.Client.Native.Profile;
using Caltavio.VidSeg.Client.Native.Service;
using Caltavio.VidSeg.Client.Native.Storage;
using Caltavio.VidSeg.Client.Helpers;

namespace Caltavio.VidSeg.Client.Native.Controller
{
    public partial class EditController : Helper.Controller.ControllerBase
    {
        /// <summary>
        /// Encoder name passed to the video service when cutting the clip that every GIF is
        /// rendered from.
        /// </summary>
        private const string EncodeType = "mpeg4";
        private readonly ResponseService responseService;
        private readonly SessionService sessionService;
        private readonly IActivityStorage activityStorage;
        private readonly ServerSettings settings;
        private readonly VideoService videoService;
        private readonly IFileSystem fs;
        private readonly ILogger logger;
        /// <summary>
        /// Machine id, read once at construction and sent with every export prepare call.
        /// </summary>
        private readonly string hwid;


        public EditController(ResponseService responseService,
            SessionService sessionService,
            IActivityStorage activityStorage,
            ServerSettings settings,
            VideoService videoService,
            IFileSystem fs,
            IHardwareService hardwareService,
            ILogger logger)
        {
            this.responseService = responseService;
            this.sessionService = sessionService;
            this.activityStorage = activityStorage;
            this.settings = settings;
            this.videoService = videoService;
            this.fs = fs;
            this.logger = logger;
            // Called here, so each controller instance reuses one value instead of querying
            // hardware per export.
            this.hwid = hardwareService.GetMachineGuid();
        }

        [Description("Save edited change in browser to file system")]
        [Produce(ResponseStatus.NoContent)]
        [Produce(ResponseStatus.BadRequest, code: ErrorCode.BadFileStructure)]
        [Produce(ResponseStatus.NotFound)]
        public async Task<IClientResponse> Save(SaveRequest request)
        {
            // Null data means nothing usable arrived, so the request is rejected before the
            // project lookup.
            if (request.Data is null)
            {
                return this.BadRequest(code: ErrorCode.BadFileStructure,
                    message: "No data needed to be saved or data cannot be parsed properly.");
            }


            var p = activityStorage.GetProject(request.Id);

            if (p is null)
            {
                return this.NotFound(request.Id);
            }

            // Overwrites the whole editor data file with the re-serialized payload; there is no
            // merge with earlier content.
            fs.File.WriteAllText(p.EditorDataFile.FullName, JsonConvert.SerializeObject(request.Data));

            return this.NoContent();
        }

        [Description("Get basic info and browser data of video")]
        [Produce(ResponseStatus.Ok)]
        [Produce(ResponseStatus.NotFound)]
        public async Task<IClientResponse<LoadDataResponse>> LoadData(LoadDataRequest request)
        {
            var p = activityStorage.GetProject(request.Id);

            if (p is null)
            {
                return this.NotFound<LoadDataResponse>(request.Id);
            }

            // The stored editor data is returned next to the project's file entity so the browser
            // can restore both in one call.
            var editorData = p.GetEditorData();
            var result = new LoadDataResponse
            {
                CombinedData = new LoadDataResponseDetail(p.ToFileEntity())
                {
                    EditorArbitraryData = editorData
                }
            };

            return this.Ok(result);
        }

        [Description("Generate gif animation with settings")]
        [Produce(ResponseStatus.Ok)]
        [Produce(ResponseStatus.BadRequest, code: ErrorCode.ArgumentOutOfRange)]
        [Produce(ResponseStatus.BadRequest, code: ErrorCode.ArgumentIncompatible, description: "when smallest file size is still larger than expected")]
        [Produce(ResponseStatus.NotFound)]
        public async Task<IClientResponse<GifResponse>> Gif(GifRequest request)
        {
            // Chosen from what the caller supplied, before fps and width are filled from the video
            // below. No file size gives NoCalc; size without fps gives CalcFps; fps and size
            // without width gives CalcWidth; fps, size and width together give NoCalc, so nothing
            // is fitted.
            var processType = (request.Fps.HasValue, request.FileSize, request.Width) switch
            {
                (_, null, _) => GifProcessType.NoCalc,
                (false, { }, _) => GifProcessType.CalcFps,
                (true, { }, null) => GifProcessType.CalcWidth,
                _ => GifProcessType.NoCalc
            };

            // Inputs are checked against fps 1 to 120, width 1 to 1600 and file size 1 to
            // 100000000.
            if (request.Fps.HasValue)
            {
                request.Fps.Value.MustBeBetweenOrEqualTo(low: 1, high: 120, nameof(request.Fps));
            }

            if (request.Width.HasValue)
            {
                request.Width.Value.MustBeBetweenOrEqualTo(low: 1, high: 1600, nameof(request.Width));
            }

            if (request.FileSize.HasValue)
            {
                request.FileSize.Value.MustBeBetweenOrEqualTo(low: 1, high: 100000000, nameof(request.FileSize));
            }

            var p = activityStorage.GetProject(request.Id);

            if (p is null)
            {
                return this.NotFound<GifResponse>(request.Id);
            }


            // Missing values take the source's value, and supplied ones cannot exceed it: asking
            // for 60 fps on a 30 fps video gives 30.
            request.Fps = request.Fps is null ? p.VideoInfo.Fps : Math.Min(p.VideoInfo.Fps, request.Fps.Value);
            request.Width = request.Width is null ? p.VideoInfo.Width : Math.Min(p.VideoInfo.Width, request.Width.Value);



            var start = TimeSpan.FromMilliseconds(request.StartInMs);
            var end = TimeSpan.FromMilliseconds(request.EndInMs);

            // The clip path is keyed by start and end, so repeated requests for the same range
            // reuse one cut clip.
            var videoPath = p.GetVideoPath(start, end);
            await ExtractVideo(p.VideoFile.FullName, start, end, videoPath, EncodeType);

            // The GIF path includes every setting, so a cached GIF is only reused for an identical
            // request. The clip already starts at the range start, so rendering uses zero to the
            // range length; a missing size becomes int.MaxValue.
            var gifPath = p.GetGifPath(start, end, request.Fps, request.Width, request.FileSize);
            (request.Fps, request.Width) = await ExtractGif(processType, p, videoPath, TimeSpan.Zero, end - start, request.Fps.Value, request.Width.Value, request.FileSize ?? int.MaxValue, gifPath);

            var fileName = fs.Path.GetFileName(gifPath);
            var uri = p.GifUriPath + fileName;

            var fileSize = fs.FileInfo.FromFileName(gifPath).Length;

            // The budget is checked after rendering, because the fitted fps or width is an
            // estimate and the result can still be too large.
            if (request.FileSize is { } && request.FileSize < fileSize)
            {
                return this.BadRequest<GifResponse>(ErrorCode.ArgumentIncompatible, $"Generated size is larger than expected {request.FileSize}, which is {fileSize}");
            }

            // Reports the fps and width actually used, which may be fitted values rather than
            // those requested.
            var resultData = new GifResponse
            {
                FileSize = (int)fileSize,
                Width = request.Width.Value,
                Fps = request.Fps.Value,
                Uri = uri
            };

            return this.Ok(resultData);
        }


        [Description("Export edited result to temporary web page")]
        [Produce(ResponseStatus.Ok)]
        [Produce(ResponseStatus.BadGateway, code: ErrorCode.NetworkIssue)]
        [Produce(ResponseStatus.BadGateway, code: ErrorCode.UnknownProtocolError)]
        [Produce(ResponseStatus.BadRequest, code: ErrorCode.UnknownIssue)]
        [Produce(ResponseStatus.BadRequest, code: ErrorCode.UnknownStatusCode)]
        [Produce(ResponseStatus.Unauthorized, code: ErrorCode.NotLogin)]
        [Produce(ResponseStatus.NotFound)]
        public async Task<IClientResponse<ExportResponse>> Export(ExportRequest request)
        {
            var exportDaemonUrl = settings.ExportDaemon;

            var p = activityStorage.GetProject(request.Id);

            if (p is null)
            {
                return this.NotFound<ExportResponse>(request.Id);
            }


            // Records whether an index page exists, since the final info text only links to it in
            // that case.
            var htmlGenerated = false;
            if (!string.IsNullOrWhiteSpace(request.Html))
            {
                // Browser-supplied HTML takes precedence over building a page from the editor
                // data.
                p.Fs.File.WriteAllText(p.IndexHtmlFile.FullName, request.Html);
                htmlGenerated = true;
            }
            else
            {
                htmlGenerated = TryGenerateHtml(p, logger);
            }

            var directoryName = p.BasePath.FullName;

            ExportResponse prepareResult;
            // The prepare call returns the export id that every upload below must carry.
            try
            {
                using var wc = new WebClient();
                var token = activityStorage.GetToken();
                prepareResult = JsonConvert.DeserializeObject<ExportResponse>(
                    await wc.UploadStringTaskAsync(
                        $"{exportDaemonUrl}prepare?token={token}&hwid={hwid}", string.Empty));
            }
            catch (WebException ex)
            {
                // Failures are mapped by kind: no HTTP response is a network issue, a protocol
                // error without an HTTP response is unknown, 401 means not logged in, and any
                // other status is reported as unknown.
                if (ex.Status != WebExceptionStatus.ProtocolError)
                {
                    logger.Warning(ex, "export found unknown web exception");
                    return this.BadGateway<ExportResponse>(ErrorCode.NetworkIssue, "export found unknown web exception");
                }

                if (ex.Response is not HttpWebResponse response)
                {
                    logger.Warning(ex, "export found unknown protocol error");
                    return this.BadGateway<ExportResponse>(ErrorCode.UnknownProtocolError, "export found unknown protocol error");
                }

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return this.Unauthorized<ExportResponse>(ErrorCode.NotLogin, "not login");
                }

                logger.Warning(ex, "export found unknown status code");
                return this.BadRequest<ExportResponse>(ErrorCode.UnknownStatusCode, "export found unknown status code");
            }


            using (var hc = new HttpClient())
            {
                // The index page is uploaded after the requested assets, by its file name relative
                // to the project directory.
                var files = request.Assets.Concat(new[] { p.IndexHtmlFile.Name });
                foreach (var file in files)
                {
                    var path = fs.Path.Combine(directoryName, file);
                    // Names that resolve outside the project directory, or to missing files, are
                    // skipped silently rather than failing the export.
                    if (IsInDirectory(directoryName, path) && File.Exists(path))
                    {
                        var fileContent = new ByteArrayContent(fs.File.ReadAllBytes(path));
                        var idContent = new StringContent(prepareResult.Id);
                        using var formData = new MultipartFormDataContent();
                        formData.Add(idContent, "id");
                        formData.Add(fileContent, "file", fs.Path.GetFileName(file));

                        var response = await hc.PostAsync($"{exportDaemonUrl}upload", formData);
                        // The first failed upload ends the export; files already sent stay with
                        // the daemon.
                        if (!response.IsSuccessStatusCode)
                        {
                            if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                return this.Unauthorized<ExportResponse>(ErrorCode.NotLogin, "not login");
                            }

                            return this.BadRequest<ExportResponse>(ErrorCode.UnknownIssue, $"Failed to upload {file} exportDaemon with code {response.Content}");
                        }
                    }
                }
            }


            // The size covers only the listed assets, with the same directory and existence rules
            // as the uploads, and not the index page.
            prepareResult.FileSize = await GetExportSize(directoryName, request.Assets);
            prepareResult.Info = htmlGenerated
                ? Smart.Format(Properties.Resources.Edit_Export_DefaultText, new { url = $"{prepareResult.Uri}/{p.IndexHtmlFile.Name}" })
                : Properties.Resources.Edit_Export_DefaultTextWithoutHtml;

            return this.Ok(prepareResult);
        }

        [Description("Estimate the total size of edited result")]
        [Produce(ResponseStatus.Ok)]
        [Produce(ResponseStatus.NotFound)]
        public async Task<IClientResponse<EstimateResponse>> Estimate(EstimateRequest request)
        {
            var p = activityStorage.GetProject(request.Id);

            if (p is null)
            {
                return this.NotFound<EstimateResponse>(request.Id);
            }

            var directoryName = p.BasePath.FullName;

            var result = new EstimateResponse();
            // Uses the same rules as the size reported by Export, so the estimate matches it for
            // the same asset list.
            result.FileSize = await GetExportSize(directoryName, request.Assets);

            return this.Ok(result);
        }


        /// <summary>
        /// Builds the index page from editor data shaped as an array of objects whose first
        /// property is named fromUser or fromSegment; child.First.First is that property's value.
        /// Any access error on unexpected shapes is caught below and reported as false.
        /// </summary>
        private static bool TryGenerateHtml(Project p, ILogger logger)
        {
            var editorData = p.GetEditorData() as JArray;

            string GetText(JToken child)
            {
                // Hidden user text yields null.
                var isHidden = child.First.First["isHidden"].ToObject<bool>();

                return isHidden ? null : child.First.First["content"]["plainText"].ToString();
            }

            string GetImageSource(JToken child)
            {
                var isHidden = child.First.First["isHidden"].ToObject<bool>();
                if (isHidden)
                {
                    return null;
                }

                // A GIF item uses its first local object key; a frame-sequence item uses its key
                // frame's first object key; other display modes give no source.
                if (child.First.First["content"]["displayMode"].ToString() == "GIF")
                {
                    return child.First.First["content"]["gif"]["localObjectKey"][0].ToString();
                }

                if (child.First.First["content"]["displayMode"].ToString() == "frame sequence")
                {
                    return child.First.First["content"]["segment"]["keyFrame"]["objectKey"][0].ToString();
                }

                return null;
            }

            string GetSectionHtmls()
            {
                var sb = new StringBuilder();
                var first = true;
                foreach (var item in editorData)
                {
                    // User text becomes a subtitle paragraph inside the current section; each
                    // visible segment closes the previous section and opens a new one holding its
                    // image.
                    if (((JProperty)item.First).Name == "fromUser")
                    {
                        var text = GetText(item);
                        sb.AppendLine($"<p class=\"subtitle\">{text}</p>");
                    }
                    else if (((JProperty)item.First).Name == "fromSegment" && !item.First.First["isHidden"].ToObject<bool>())
                    {
                        var source = GetImageSource(item);

                        if (!first)
                        {
                            sb.AppendLine("</section>");
                        }

                        sb.AppendLine($"<section class=\"page horizontal\">");
                        sb.AppendLine($"<img class=\"content-img\" data-src=\"{source}\" src=\"{source}\">");
                        first = false;
                    }
                }

                return sb.ToString();
            }

            // Checked before any HTML work: data that is missing or not an array means no page,
            // and Export then uses its text without a link.
            if (editorData is null)
            {
                return false;
            }

            try
            {
                var textContent = Properties.Resources.template;
                // The template's {{title}} and {{content}} placeholders are plain string
                // replacements.
                textContent = textContent.Replace("{{title}}", p.Name);

                textContent = textContent.Replace("{{content}}", GetSectionHtmls());

                File.WriteAllText(p.IndexHtmlFile.FullName, textContent, Encoding.UTF8);

                return true;
            }
            catch (Exception ex)
            {
                logger.Warning(ex, "failed to generate html.");
                return false;
            }
        }


        /// <summary>
        /// Fits a straight line through two (value, size) samples and solves it for the target
        /// size. With 1000 bytes at 10 fps and 2000 at 20: k = 100, b = 0, so a 1500 byte target
        /// gives 15. k is computed in whole numbers from long and int operands.
        /// </summary>
        private static async Task<float> GetIdealValue(long size1, long size2, int value1, int value2, int fileSize)
        {
            var k = (size1 - size2) / (value1 - value2);
            var b = size1 - (value1 * k);

            return ((float)fileSize - b) / k;
        }

        /// <summary>
        /// Sums the lengths of listed files that exist inside the directory; an empty list gives 0.
        /// </summary>
        private async Task<long> GetExportSize(string directoryName, string[] files)
        {
            long totalSize = 0;
            foreach (var file in files)
            {
                var path = fs.Path.Combine(directoryName, file);
                var info = fs.FileInfo.FromFileName(path);
                if (IsInDirectory(directoryName, path) && info.Exists)
                {
                    totalSize += info.Length;
                }
            }

            return totalSize;
        }

        /// <summary>
        /// A separator is appended to the directory so that /a/b does not match /a/bc/x; the
        /// comparison ignores case and uses full paths, so ".." segments are resolved first.
        /// </summary>
        private bool IsInDirectory(string directoryName, string path)
        {
            return fs.Path.GetFullPath(path).StartsWith(
                fs.Path.GetFullPath(directoryName).TrimEnd(fs.Path.DirectorySeparatorChar) + fs.Path.DirectorySeparatorChar,
                StringComparison.OrdinalIgnoreCase);
        }

        private async Task<(float fps, int width)> ExtractGif(GifProcessType processType, Project project, string filePath, TimeSpan start,
            TimeSpan end, float fps, int width, int fileSize, string gifPath)
        {
            // An existing GIF at this path is returned as is, with the fps and width passed in
            // rather than recomputed.
            if (fs.File.Exists(gifPath))
            {
                return (fps, width);
            }

            var info = fs.DirectoryInfo.FromDirectoryName(fs.Path.GetDirectoryName(gifPath));
            if (!info.Exists)
            {
                info.Create();
            }

            // Only one value is fitted; NoCalc renders with the given fps and width.
            switch (processType)
            {
                case GifProcessType.CalcFps:
                    fps = await GetFps(project, filePath, start, end, width, fileSize);
                    break;
                case GifProcessType.CalcWidth:
                    width = await GetScale(project, filePath, start, end, fps, width, fileSize);
                    break;
            }


            await videoService.ExtractGif(filePath, start, end, fps, width, gifPath);
            return (fps, width);
        }

        private async Task ExtractVideo(string filePath, TimeSpan start, TimeSpan end, string videoPath,
            string encodeType)
        {
            // Skips cutting when the clip already exists at this path, creating its directory
            // otherwise.
            if (fs.File.Exists(videoPath))
            {
                return;
            }

            var info = fs.DirectoryInfo.FromDirectoryName(fs.Path.GetDirectoryName(videoPath));
            if (!info.Exists)
            {
                info.Create();
            }

            await videoService.ExtractVideo(filePath, start, end, videoPath, encodeType);
        }

        /// <summary>
        /// Renders two trial GIFs at 10 and 20 fps at the target width, then interpolates the fps
        /// for the size budget, floored to two decimals: 15.678 becomes 15.67.
        /// </summary>
        private async Task<float> GetFps(Project project, string filePath, TimeSpan start, TimeSpan end, int width,
            int fileSize)
        {
            List<(long size, int fps)> tryData = new List<(long size, int fps)>();
            foreach (var fps in new[] { 10, 20 })
            {
                string gifPath = project.GetGifPath(start, end, fps, width, fileSize);
                await videoService.ExtractGif(filePath, start, end, fps, width, gifPath);
                tryData.Add((size: fs.FileInfo.FromFileName(gifPath).Length, fps));
            }

            return (float)Math.Floor((await GetIdealValue(tryData[0].size, tryData[1].size, tryData[0].fps,
                tryData[1].fps,
                fileSize) * 100)) / 100;
        }

        /// <summary>
        /// Trial widths are a quarter and half of the target: width 800 tries 200 and 400, and the
        /// interpolated width is floored to a whole pixel.
        /// </summary>
        private async Task<int> GetScale(Project project, string filePath, TimeSpan start, TimeSpan end, float fps,
            int width, int fileSize)
        {
            List<(long size, int width)> tryData = new List<(long size, int width)>();
            foreach (var scale in new[] { width / 4, width / 2 })
            {
                string gifPath = project.GetGifPath(start, end, fps, scale, fileSize);
                await videoService.ExtractGif(filePath, start, end, fps, scale, gifPath);
                tryData.Add((size: fs.FileInfo.FromFileName(gifPath).Length, scale));
            }

            return (int)Math.Floor(await GetIdealValue(tryData[0].size, tryData[1].size, tryData[0].width,
                tryData[1].width, fileSize));
        }

        /// <summary>
        /// How Gif treats the size budget: render as given, or fit fps or width to it.
        /// </summary>
        private enum GifProcessType
        {
            NoCalc,
            CalcFps,
            CalcWidth
        }
    }
}
