/*
 * Tests the subtitle parser, the ffmpeg-backed extract service, keyframe extraction at three
 * granularities and the image-command handler against a sample video and small generated inputs.
 * Each test that writes files first gets a fresh directory from Media.NewDirectory, and two tests
 * switch to a comma-decimal culture before calling into ffmpeg code.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Caltavio.VidSeg.Contracts.Reciprocity;
using Caltavio.VidSeg.VideoProcessor.Ffmpeg;
using Caltavio.VidSeg.VideoProcessor.Model;
using Caltavio.VidSeg.VideoProcessor.Subtitle;
using Caltavio.VidSeg.VideoProcessor.Video;
using Xunit;

namespace VidSeg.Tests
{
    public class VideoProcessorTests
    {
        /// <summary>
        /// The second cue spans two text lines, so the parser must keep the inner newline when it
        /// joins them.
        /// </summary>
        private const string Srt = "1\n00:00:00,500 --> 00:00:01,800\nHello\n\n2\n00:00:02,000 --> 00:00:03,250\nSecond line\ncontinued\n";
        /// <summary>
        /// The second cue uses the short minutes:seconds form plus cue settings, so "00:02.000" has
        /// to parse as 2 s and the trailing settings must be ignored.
        /// </summary>
        private const string Vtt = "WEBVTT\n\n00:00:00.500 --> 00:00:01.800\nHello\n\n00:02.000 --> 00:03.250 align:start position:10%\nWorld\n";

        [Fact]
        public void SubtitlesParseByExtensionAndByType()
        {
            var dir = Media.NewDirectory();
            var srt = new FileInfo(Path.Combine(dir, "a.srt"));
            File.WriteAllText(srt.FullName, Srt);

            var bySrt = SubtitleParser.GetSubtitle(srt);
            Assert.Equal(2, bySrt.Length);
            Assert.Equal(TimeSpan.FromMilliseconds(500), bySrt[0].StartTime);
            // "00:00:03,250" becomes 3 s + 250 ms = 3250 ms.
            Assert.Equal(TimeSpan.FromMilliseconds(3250), bySrt[1].EndTime);
            Assert.Equal("Second line\ncontinued", bySrt[1].Text);

            var byVtt = SubtitleParser.GetSubtitle(Vtt, SubtitleTypeEnum.Vtt);
            Assert.Equal(new[] { "Hello", "World" }, byVtt.Select(a => a.Text));
            Assert.Equal(TimeSpan.FromSeconds(2), byVtt[1].StartTime);
            Assert.Equal(TimeSpan.FromMilliseconds(3250), byVtt[1].EndTime);

            // SRT content under an .ass extension shows that the file extension, not the content,
            // chooses the parser.
            var ass = new FileInfo(Path.Combine(dir, "a.ass"));
            File.WriteAllText(ass.FullName, Srt);
            Assert.Throws<NotSupportedException>(() => SubtitleParser.GetSubtitle(ass));
            Assert.Throws<NotSupportedException>(() => SubtitleParser.GetSubtitle(Srt, SubtitleTypeEnum.None));
        }

        /// <summary>A machine whose culture writes decimals with a comma.</summary>
        private static void UseCommaDecimalCulture() => CultureInfo.CurrentCulture = new CultureInfo("de-DE");

        [Fact]
        public async Task ExtractServiceReadsInfoAndCutsGifAndClip()
        {
            // Under de-DE, 12.5 prints as "12,5", so the fps and seek values below check that
            // numbers survive the comma culture.
            UseCommaDecimalCulture();
            var service = new ExtractService();
            var info = await service.ExtractVideoInfo(Media.Video);
            Assert.Equal(320, info.Width);
            Assert.Equal(240, info.Height);
            Assert.Equal(25f, info.Fps);
            // The sample video is expected to be about 4 s long, so the range allows ±0.1 s.
            Assert.InRange(info.Duration.TotalSeconds, 3.9, 4.1);

            var dir = Media.NewDirectory();
            var text = Path.Combine(dir, "notes.txt");
            File.WriteAllText(text, "not a video");
            await Assert.ThrowsAsync<FormatException>(() => service.ExtractVideoInfo(text));
            var slow = Path.Combine(dir, "slow.mp4");
            // A fractional rate of 12.5 fps must come back exactly as 12.5, not truncated to 12 or
            // misread under the comma culture.
            Media.Ffmpeg($"-f lavfi -i testsrc=duration=1:size=160x120:rate=12.5 -c:v mpeg4 \"{slow}\"");
            Assert.Equal(12.5f, (await service.ExtractVideoInfo(slow)).Fps);

            // The "gifs" subdirectory does not exist yet, so a non-empty output file means
            // ExtractGif created the directory itself.
            var gif = Path.Combine(dir, "gifs", "a.gif");
            await service.ExtractGif(Media.Video, 1, 2, 5.5f, 160, gif);
            Assert.True(new FileInfo(gif).Length > 0);

            var clip = Path.Combine(dir, "clips", "a.mp4");
            // Cutting from 0.5 s to 2.5 s should give a 2 s clip, checked within ±0.1 s because
            // cuts can shift slightly.
            await service.ExtractVideo(Media.Video, 0.5f, 2.5f, clip, "mpeg4");
            Assert.InRange((await service.ExtractVideoInfo(clip)).Duration.TotalSeconds, 1.9, 2.1);
        }

        [Fact]
        public async Task FramesAreExtractedWithTimingsPerGranularity()
        {
            UseCommaDecimalCulture();
            var counts = new int[3];
            var levels = new[] { GranularityEnum.KeyframeOnly, GranularityEnum.AtMost1s, GranularityEnum.AtMost300ms };
            for (int i = 0; i < levels.Length; i++)
            {
                var dir = new DirectoryInfo(Media.NewDirectory());
                var task = new VideoTask(new VideoConfigure());
                // Each level gets its own directory, so the file counts below cannot mix output
                // from different runs.
                var frames = await task.ExtractKeyframes(new FileInfo(Media.Video), dir, levels[i], null);

                Assert.NotEmpty(frames.Files);
                Assert.All(frames.Files, f => Assert.True(File.Exists(Path.Combine(dir.FullName, f.FileName)), f.FileName));
                Assert.All(frames.Files, f => Assert.StartsWith("mdpic-", f.FileName));
                // Each returned entry names an "mdpic-" file, and the directory must also hold
                // exactly one "pic-*.jpg" per entry.
                Assert.Equal(frames.Files.Length, dir.GetFiles("pic-*.jpg").Length);
                Assert.Equal(TimeSpan.Zero, frames.Files[0].Timing);
                Assert.True(frames.Files[0].IsKeyFrame);
                Assert.Equal(frames.Files.Select(f => f.Timing).OrderBy(t => t), frames.Files.Select(f => f.Timing));
                Assert.InRange(frames.Files.Last().Timing.TotalSeconds, 0.1, 4);
                counts[i] = frames.Files.Length;
            }
            // Finer granularity must yield strictly more frames: keyframes only, then at most 1 s
            // apart, then at most 300 ms apart.
            Assert.True(counts[0] < counts[1] && counts[1] < counts[2], string.Join(",", counts));
        }

        [Fact]
        public async Task SlaveHandlerRunsImageCommandsOnFrames()
        {
            var dir = Media.NewDirectory();
            // Selecting frames 0 and 60 (2.4 s at 25 fps) with vsync 0 writes exactly f-1.jpg and
            // f-2.jpg, and the comma in the filter is escaped.
            Media.Ffmpeg($"-i \"{Media.Video}\" -vf select='eq(n\\,0)+eq(n\\,60)' -vsync 0 \"{Path.Combine(dir, "f-%d.jpg")}\"");
            var handler = new SlaveProcessHandler();
            handler.SetBasePath(new DirectoryInfo(dir));

            var a = await handler.LoadFile("f-1.jpg", "a");
            var b = await handler.LoadFile("f-2.jpg", "b");
            var same = await handler.MakeDifference(a, a, "same");
            var diff = await handler.MakeDifference(a, b, "diff");
            // An image subtracted from itself leaves no white pixels, while two distinct frames
            // must leave more than 100.
            Assert.Equal(0, await handler.CountWhite(same));
            Assert.True(await handler.CountWhite(diff) > 100);
            Assert.Equal(1.0, await handler.PHashSimilarity(a, a));
            Assert.True(await handler.PHashSimilarity(a, b) < 1.0);

            var c = new RefVar<RBitmap>("c");
            // After c is assigned from b, comparing c with a must behave like comparing b with a.
            await handler.Assign(c, b);
            Assert.True(await handler.PHashSimilarity(c, a) < 1.0);
            await handler.Dispose(a);
            // Once a is disposed, any further use of it must fail.
            await Assert.ThrowsAnyAsync<Exception>(() => handler.PHashSimilarity(a, b));

            // A relative path that climbs out of the base directory must be refused.
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => handler.LoadFile("../outside.jpg", "x"));
        }

        [Fact]
        public void QuickDryRunPasses()
        {
            // The test passes only if the dry run completes without throwing.
            VideoTask.QuickDryRun();
        }
    }
}
