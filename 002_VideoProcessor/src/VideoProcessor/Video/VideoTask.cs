/*
 * Drives one video through authorization, frame extraction and frame analysis.
 * ProcessVideoFileAsync first checks the configured token through the manipulation object. It then
 * has ffmpeg write two JPEG sets into the storage folder, full-size pic files and mdpic files
 * bounded to 320x240, and reads the ffmpeg report to time-stamp the mdpic files. Those entries go
 * to the manipulation object for analysis. ApplyParameterAsync sends frame analysis results to the
 * same object with subtitles and parameters, and its exceptions are forwarded through
 * OnProcessException.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Caltavio.VidSeg.Contracts.Data;
using Caltavio.VidSeg.Contracts.Reciprocity;
using Caltavio.VidSeg.VideoProcessor.Ffmpeg;
using Caltavio.VidSeg.VideoProcessor.Helpers;
using Caltavio.VidSeg.VideoProcessor.Model;
using Serilog;

namespace Caltavio.VidSeg.VideoProcessor.Video
{
    public class VideoTask
    {
        public event EventHandler<Exception>? OnProcessException;

        /// <summary>
        /// Only files with this prefix get timing entries from the log.
        /// </summary>
        private const string AnalyzePicPrefix = "mdpic";
        private const string OriginPicPrefix = "pic";

        private readonly IManipulation manipulation;
        private readonly ILogger logger;
        private readonly VideoConfigure configure;
        private readonly ExtractService extractService;

        public VideoTask(VideoConfigure configure) : this(configure, null, null)
        {
        }

        /// <summary>
        /// Without an injected manipulation, one is built from the configured server URL and token;
        /// without a logger, messages are discarded. The extractor runs the ffmpeg binary named in
        /// the configuration.
        /// </summary>
        internal VideoTask(VideoConfigure configure, IManipulation? manipulation = null, ILogger? logger = null)
        {
            this.configure = configure;
            this.manipulation = manipulation ?? new SlaveManipulation(this.configure.AlgoServerUrl, this.configure.CombinedToken, null);
            this.logger = logger ?? Serilog.Core.Logger.None;

            extractService = new ExtractService(new ProcessExecutor { FfmpegExePath = configure.FfmpegBinaryPath });

            // Re-raises the manipulation's exceptions with the original sender.
            this.manipulation.OnProcessException += (s, e) => { OnProcessException?.Invoke(s, e); };
        }

        internal async Task<FrameAnalyzeResult> ProcessImages(DirectoryInfo inputDirectory, ImageProcessParameters pars, SubtitleEntity[] subtitle, FrameFileEntity[] frameFiles, Action<double>? onProgress)
        {
            return await manipulation.ProcessImages(inputDirectory, frameFiles, subtitle, pars, onProgress);
        }

        internal async Task<FrameInfoFile> ExtractKeyframes(FileInfo videoFile, DirectoryInfo outputDirectory, GranularityEnum granularity,
            Action<double>? onProgress)
        {
            // ExtractFrames points FFREPORT at this path, so the report lands in the output folder
            // next to the images.
            var logPath = new FileInfo(Path.Combine(outputDirectory.FullName, "outputLog.log"));
            var outputParameters = new[]
            {
                new ImageOutputParameter(OriginPicPrefix),
                new ImageOutputParameter(AnalyzePicPrefix, 320, 240)
            };
            await extractService.ExtractFrames(onProgress, outputDirectory, granularity, videoFile, logPath, outputParameters);

            logger.Information($"Finish extract {videoFile}");

            // ToArray reads the lazy log parser to the end before the log file is deleted on the
            // next line.
            var framesData = VideoOperation.AnalyzeLog(logPath, outputDirectory, AnalyzePicPrefix).ToArray();
            logPath.Delete();

            logger.Information($"Finish analyze timing {videoFile}");


            return new FrameInfoFile { Files = framesData };
        }

        /// <summary>
        /// A quick dry run for check if dependence library and runtime is normal
        /// </summary>
        public static void QuickDryRun()
        {
            DependenceCheck.EnsureDependence();
        }

        /// <summary>
        /// Run process using VideoConfigure method given
        /// </summary>
        /// <param name="videoFile">absolute video file path</param>
        /// <param name="subtitles">subtitle data for inference</param>
        /// <param name="pars"></param>
        /// <returns>aligned image labeled subject-subject-another sections</returns>
        public async Task<(FrameInfoFile, FrameAnalyzeResult)> ProcessVideoFileAsync(FileInfo videoFile, DirectoryInfo framesStorageDirectory, SubtitleEntity[] subtitles, ImageProcessParameters pars, Action<double> progress)
        {
            // 鉴权，如果没成功会报错
            if (!(await AuthorizeAsync(configure.CombinedToken)))
            {
                throw new UnauthorizedAccessException();
            }

            // Extraction fills 0 to 0.4 of the reported progress and analysis fills 0.4 to 1.0.
            // For example, extraction at 0.5 gives (0 + 0.5 × 40) / 100 = 0.2, and analysis at 0.5
            // gives (40 + 30) / 100 = 0.7.
            void OnExtractProgress(double value) => ReportProgress(0, 40, value);
            void OnAnalyzeProgress(double value) => ReportProgress(40, 60, value);
            void ReportProgress(int baseProgress, int length, double prog) => progress?.Invoke((baseProgress + prog * length) / 100);

            // Without a granularity, only keyframes are selected.
            var analyzeGranularity = pars.Granularity ?? GranularityEnum.KeyframeOnly;

            if (!framesStorageDirectory.Exists) framesStorageDirectory.Create();

            // 提取关键帧
            var framesFile = await ExtractKeyframes(videoFile, framesStorageDirectory, analyzeGranularity, OnExtractProgress);

            // 更新进度
            ReportProgress(40, 0, 0);

            // 子任务-分析关键帧
            var result = await ProcessImages(framesStorageDirectory, pars, subtitles, framesFile.Files, OnAnalyzeProgress);

            // A zero length pins the value to the base, so this reports exactly 1.0.
            ReportProgress(100, 0, 0);

            return (framesFile, result);
        }

        /// <summary>
        /// Apply parameters of subtitle and multi-values.
        /// </summary>
        /// <param name="pars">The multi-parameters reciprocity obj</param>
        /// <param name="subtitles">additional subtitle array</param>
        /// <param name="frames">frame analyze entity collection</param>
        /// <returns></returns>
        public async Task<Section[]> ApplyParameterAsync(ImageProcessParameters pars, SubtitleEntity[] subtitles, FrameAnalyzeEntity[] frames)
        {
            return await manipulation.ApplyParameters(frames, subtitles, pars);
        }

        /// <summary>
        /// Returns what the manipulation object reports for the token; ProcessVideoFileAsync calls
        /// this with the configured token.
        /// </summary>
        public async Task<bool> AuthorizeAsync(string combinedToken)
        {
            return await manipulation.Authorize(combinedToken);
        }
    }
}
