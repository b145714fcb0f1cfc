using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Caltavio.VidSeg.Client.Native.Profile;
using Caltavio.VidSeg.Client.Native.SharedEntity;
using Caltavio.VidSeg.Client.Native.Storage;
using Caltavio.VidSeg.Contracts.Data;
using Caltavio.VidSeg.Contracts.Reciprocity;
using Caltavio.VidSeg.VideoProcessor.Model;
using Caltavio.VidSeg.VideoProcessor.Video;
using Serilog.Core;
using Xunit;
using static VidSeg.Tests.ClientProgram;

namespace VidSeg.Tests
{
    /// <summary>VideoTask against the algorithm server's stand-in (stubs/start-servers.sh).</summary>
    [Collection("program")]
    public class AlgorithmTests
    {
        private readonly ClientProgram program;
        private readonly VideoTask task = new VideoTask(new VideoConfigure { AlgoServerUrl = "wss://localhost:44316/imgmanalgo", CombinedToken = "token|machine" });

        public AlgorithmTests(ClientProgram program) => this.program = program;

        private static ImageProcessParameters Parameters(int differentTypeMinDifference)
            => new ImageProcessParameters(GranularityEnum.AtMost1s, differentTypeMinDifference, 10, 100, 80, false, 5000);

        [Fact]
        public async Task ProcessingIsRefusedByTheLicenceCheck()
        {
            Assert.False(await task.AuthorizeAsync("token|machine"));
            var frames = new DirectoryInfo(Media.NewDirectory());
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => task.ProcessVideoFileAsync(new FileInfo(Media.Video), frames, new SubtitleEntity[0], Parameters(0), null));
            Assert.Empty(frames.GetFiles());
        }

        [Fact]
        public async Task BehindTheCheckFramesAreAnalysedAndWrittenForTheEditor()
        {
            var id = await UploadVideo();
            await Post("UploadSubtitle", new { Id = id, Type = "srt", Text = "1\n00:00:00,500 --> 00:00:00,800\nHello\n" });
            var project = new ActivityStorage(new FileSystem(), Logger.None, new ServerSettings { BaseDirectory = program.Storage }).GetProject(id);
            var directory = new DirectoryInfo(project.FramePath.FullName);

            var frames = await task.ExtractKeyframes(new FileInfo(project.VideoFile.FullName), directory, GranularityEnum.AtMost1s, null);
            var progress = new List<double>();
            var result = await task.ProcessImages(directory, Parameters(0), project.GetSubtitles(), frames.Files, progress.Add);

            Assert.Equal(frames.Files.Select(a => a.FileName), result.Frames.Select(a => a.FileName));
            Assert.All(result.Frames.Skip(1), a => Assert.InRange(a.HashDiff, 0, 64));
            Assert.Contains(result.Frames.Skip(1), a => a.PixelDiff > 0);
            Assert.Equal(1.0, progress.Last());
            Assert.Equal(result.Frames.Length, result.Sections.Length);
            var missing = task.ProcessImages(directory, Parameters(0), null, new[] { new FrameFileEntity { FileName = "missing.jpg" } }, null);
            Assert.Same(missing, await Task.WhenAny(missing, Task.Delay(30000)));
            await Assert.ThrowsAnyAsync<Exception>(() => missing);
            Assert.Equal("Hello", result.Sections[0].Text);

            frames.Write(project);
            result.Write(project);
            result.Sections.CombineToInitialEditorData().Write(project);
            var (_, body) = await Post("LoadData", new { Id = id });
            var first = (string)body["data"]["WorkingData"]["extracted"][0]["frames"][0]["objectKey"];
            Assert.Equal("pic-01.jpg", first);
            Assert.Equal(HttpStatusCode.OK, (await Get($"file/{id}/{first}")).StatusCode);
            Assert.True(File.Exists(project.FrameInfoFile.FullName) && File.Exists(project.AnalyzedDataFile.FullName));

            Assert.Single(await task.ApplyParameterAsync(Parameters(int.MaxValue), project.GetSubtitles(), result.Frames));
            Assert.Equal(result.Frames.Length, (await task.ApplyParameterAsync(Parameters(0), project.GetSubtitles(), result.Frames)).Length);
            await Assert.ThrowsAsync<ArgumentException>(() => task.ApplyParameterAsync(Parameters(0), null, null));
        }
    }
}
