/*
 * Runs ffmpeg to pull stills, GIF clips and re-encoded clips out of a video, and to read the
 * video's metadata. Each public method builds one argument string for the injected
 * IProcessExecutor. ExtractFrames and ExtractVideoInfo also take the lines ffmpeg writes to
 * stderr, through the executor's error callback. ExtractFrames turns those lines into progress,
 * while ExtractVideoInfo joins them and matches them against the two patterns built in the
 * constructor.
 */
using Caltavio.VidSeg.Contracts.Data;
using Caltavio.VidSeg.Contracts.Reciprocity;
using Caltavio.VidSeg.VideoProcessor.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static System.FormattableString;

namespace Caltavio.VidSeg.VideoProcessor.Ffmpeg
{
    public class ExtractService : IExtractService
    {
        private readonly IProcessExecutor processExecutor;

        private readonly Regex reDuration;
        private readonly Regex reVideo;

        public ExtractService(IProcessExecutor? processExecutor = null)
        {
            this.processExecutor = processExecutor ?? new ProcessExecutor();

            // For "Duration: 00:01:30.50, start: 0.000000, bitrate: 1205 kb/s" this captures
            // 00:01:30.50, 0.000000 and 1205; a line with N/A in place of the digits does not
            // match at all.
            this.reDuration = new Regex(@"Duration: (?<duration>[\d:.]*), start: (?<start>[\d.]*), bitrate: (?<bitrate>\d*) kb/s");
            // For "Video: h264 (High), yuv420p, 1920x1080 [SAR 1:1], 25 fps" this captures h264,
            // 1920, 1080 and 25.
            this.reVideo = new Regex(@"Video: (?<encoder>.*?)[ ,]+(.*?,)+ (?<width>\d+)x(?<height>\d+)(.*?,)+ (?<fps>[\d\.]+) fps");
        }

        #region Ffmpeg exe

        /// <summary>
        /// A Duration line sets the total, and each time= line reports elapsed over total. For
        /// example, time=00:00:45.00 against Duration 00:01:30.00 gives 45000 / 90000 = 0.5. The
        /// total stays zero until the Duration line arrives.
        /// </summary>
        public async Task ExtractFrames(Action<double>? onProgress, DirectoryInfo targetDir, GranularityEnum detailLevel, FileInfo workFile, FileInfo? logFilePath, ImageOutputParameter[] outputParameters)
        {
            var reDuration = new Regex(@"Duration: (?<duration>\d\d:\d\d:\d\d\.\d{1,4}),");
            var reTime = new Regex(@"time=(?<time>\d\d:\d\d:\d\d\.\d{1,4}) bitrate=");
            var duration = .0;

            // ffmpeg reads FFREPORT to choose where -report writes its log.
            var env = logFilePath == null ? null : new Dictionary<string, string>() { ["FFREPORT"] = $"file='{logFilePath}'" };

            // Each ImageOutputParameter appends its own filter and file pattern, so one decode of
            // the input feeds all outputs.
            await processExecutor.ExecuteAsync(
                $" -i \"{workFile.FullName}\" -report" +
                    string.Join(" ", outputParameters.Select(a => a.GetArguments(targetDir, detailLevel))),
                env,
                null,
                line =>
                {
                    // The executor passes a null line when the stream closes.
                    if (string.IsNullOrWhiteSpace(line))
                    {
                        return;
                    }

                    var m = reTime.Match(line);
                    if (m.Success)
                    {
                        var ts = TimeSpan.Parse(m.Groups["time"].Value, CultureInfo.InvariantCulture);
                        var current = ts.TotalMilliseconds;
                        onProgress?.Invoke(current / duration);
                    }
                    else
                    {
                        m = reDuration.Match(line);
                        if (m.Success)
                        {
                            var ts = TimeSpan.Parse(m.Groups["duration"].Value, CultureInfo.InvariantCulture);
                            duration = ts.TotalMilliseconds;
                        }
                    }
                });
        }

        public async Task ExtractGif(string filePath, float start, float end, float fps, int width, string gifPath)
        {
            var directory = new DirectoryInfo(Path.GetDirectoryName(gifPath));
            if (!directory.Exists)
            {
                directory.Create();
            }
            // With -ss after -i, ffmpeg decodes and discards frames up to start, so start 1.5 and
            // end 4 give -ss 1.5 -t 2.5. Invariant keeps a dot as the decimal separator in any
            // culture.
            var sarg = $" -hide_banner -n -i \"{filePath}\"" +
                Invariant($" -ss {start}") +
                Invariant($" -t {end - start}") +
                $" -f gif" +
                Invariant($" -filter_complex \"fps={fps:0.00},scale={width}:-1\"") +
                $" \"{gifPath}\"";
            await processExecutor.ExecuteAsync(sarg);
        }

        public async Task ExtractVideo(string filePath, float start, float end, string videoPath, string encodeType)
        {
            var directory = new DirectoryInfo(Path.GetDirectoryName(videoPath));
            if (!directory.Exists)
            {
                directory.Create();
            }
            // Here -ss and -t come before -i, so they act on the input and ffmpeg seeks the source
            // directly.
            var sarg = $" -hide_banner -n" +
                Invariant($" -ss {start}") +
                Invariant($" -t {end - start}") +
                $" -i \"{filePath}\" -c:v {encodeType} -c:a aac -b:v 4M" +
                $" \"{videoPath}\"";
            await processExecutor.ExecuteAsync(sarg);
        }

        /// <summary>
        /// parse metadata of source video file with ffmpeg
        /// </summary>
        public async Task<VideoInfo> ExtractVideoInfo(string filePath)
        {
            var sarg = $" -hide_banner -i \"{filePath}\"";
            var output = string.Empty;
            // Lines are joined so that both patterns can search the whole stream description.
            await processExecutor.ExecuteAsync(sarg, null, null, a =>
            {
                output += a + Environment.NewLine;
            });

            var durationMatch = reDuration.Match(output);
            var videoMatch = reVideo.Match(output);

            if (!videoMatch.Success || !durationMatch.Success)
            {
                throw new FormatException("Not supported format." +
                    (durationMatch.Success ? string.Empty : " duration info cannot parsed.") +
                    (videoMatch.Success ? string.Empty : " video info cannot parsed."));
            }

            // The catch also wraps the FormatException from the start check, so every failure
            // below surfaces as "Ambiguous format." with the cause as the inner exception.
            try
            {
                var duration = TimeSpan.Parse(durationMatch.Groups["duration"].Value, CultureInfo.InvariantCulture);
                var startRate = float.Parse(durationMatch.Groups["start"].Value, CultureInfo.InvariantCulture);
                var kbs = int.Parse(durationMatch.Groups["bitrate"].Value);

                var encoder = videoMatch.Groups["encoder"].Value;
                var width = int.Parse(videoMatch.Groups["width"].Value);
                var height = int.Parse(videoMatch.Groups["height"].Value);
                var fps = float.Parse(videoMatch.Groups["fps"].Value, CultureInfo.InvariantCulture);

                // Only a start offset from 0 to 1 second is accepted.
                if (startRate > 1 || startRate < 0)
                {
                    throw new FormatException($"start is {startRate}, which is not supported");
                }

                return new VideoInfo(duration, kbs, encoder, width, height, fps);
            }
            catch (Exception e)
            {
                throw new FormatException("Ambiguous format.", e);
            }
        }
        #endregion
    }

    public interface IExtractService
    {
        Task ExtractFrames(Action<double>? onProgress, DirectoryInfo targetDir, GranularityEnum detailLevel, FileInfo workFile, FileInfo? logFilePath, ImageOutputParameter[] outputParameters);
        Task ExtractGif(string filePath, float start, float end, float fps, int width, string gifPath);
        Task ExtractVideo(string filePath, float start, float end, string videoPath, string encodeType);
        Task<VideoInfo> ExtractVideoInfo(string filePath);
    }
}
