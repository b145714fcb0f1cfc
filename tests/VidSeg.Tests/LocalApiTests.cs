using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static VidSeg.Tests.ClientProgram;

namespace VidSeg.Tests
{
    [Collection("program")]
    public class LocalApiTests
    {
        private readonly ClientProgram program;

        public LocalApiTests(ClientProgram program) => this.program = program;

        [Fact]
        public async Task UploadVideoMakesAProjectWithItsInfo()
        {
            var (status, body) = await Upload(Media.Video);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("video", (string)body["Video"]["Name"]);
            var id = (string)body["Video"]["Id"];
            var saved = JObject.Parse(File.ReadAllText(Path.Combine(program.Storage, "activity.json")));
            var info = saved["Projects"].Single(a => (string)a["Id"] == id)["VideoInfo"];
            Assert.Equal(320, (int)info["Width"]);
            Assert.Equal(25f, (float)info["Fps"]);

            var text = Path.Combine(Media.NewDirectory(), "notes.txt");
            File.WriteAllText(text, "not a video");
            (status, body) = await Upload(text);
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal(113, (int)body["ErrorCode"]);

            var count = (await Post("ListVideos", new { })).body["Videos"].Count();
            using (var client = new TcpClient("localhost", 16661))
            {
                var cut = Encoding.ASCII.GetBytes("POST /api/UploadVideo HTTP/1.1\r\nHost: localhost\r\nContent-Type: multipart/form-data; boundary=b\r\nContent-Length: 100000\r\n\r\n"
                    + "--b\r\nContent-Disposition: form-data; name=\"File\"; filename=\"cut.mp4\"\r\n\r\n" + new string('x', 1000));
                client.GetStream().Write(cut, 0, cut.Length);
            }
            await Task.Delay(1000);
            Assert.Equal(count, (await Post("ListVideos", new { })).body["Videos"].Count());
        }

        [Fact]
        public async Task UploadVideoRefusesPastAHundredVideos()
        {
            var home = Media.NewDirectory();
            var storage = Path.Combine(home, ".local", "share", @"Caltavio\Editool\Storage");
            Directory.CreateDirectory(storage);
            File.WriteAllText(Path.Combine(storage, "activity.json"),
                new JObject { ["Projects"] = new JArray(Enumerable.Range(0, 100).Select(i => new JObject { ["Id"] = $"p{i}" })) }.ToString());
            program.Start(home, "editool://profile/local");
            try
            {
                var (status, body) = await Upload(Media.Video);
                Assert.Equal(HttpStatusCode.BadRequest, status);
                Assert.Equal(114, (int)body["ErrorCode"]);
            }
            finally
            {
                program.Start(Media.NewDirectory(), "editool://profile/local");
            }
        }

        [Fact]
        public async Task VideosAreListedUpdatedAndDeleted()
        {
            var id = await UploadVideo();
            var (status, body) = await Post("UpdateVideo", new { Videos = new[] { new { Id = id, Name = "renamed", Parameters = new { DifferentTypeMinDifference = 300 } } } });
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(300, (int)body["Videos"][0]["Parameters"]["DifferentTypeMinDifference"]);

            (status, body) = await Post("UpdateVideo", new { Videos = new[] { new { Id = id, Parameters = new { SmoothTypeMinValue = 101 } } } });
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal(110, (int)body["ErrorCode"]);

            (_, body) = await Post("ListVideos", new { });
            Assert.Equal("renamed", (string)body["Videos"].Single(a => (string)a["Id"] == id)["Name"]);

            (status, _) = await Post("DeleteVideo", new { Videos = new[] { new { Id = id } } });
            Assert.Equal(HttpStatusCode.NoContent, status);
            (_, body) = await Post("ListVideos", new { });
            Assert.DoesNotContain(body["Videos"], a => (string)a["Id"] == id);
            (status, body) = await Post("DeleteVideo", new { Videos = new[] { new { Id = id } } });
            Assert.Equal(HttpStatusCode.NotFound, status);
            Assert.Equal(130, (int)body["ErrorCode"]);
        }

        [Fact]
        public async Task SubtitlesAreUploadedAndDeleted()
        {
            var id = await UploadVideo();
            var (status, body) = await Post("UploadSubtitle", new { Id = id, Type = "srt", Text = "1\n00:00:00,500 --> 00:00:01,800\nHello\n" });
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.True((bool)body["Video"]["HasSubtitle"]);
            (status, _) = await Post("UploadSubtitle", new { Id = id, Type = "vtt", Text = "WEBVTT\n\n00:00:00.500 --> 00:00:01.800\nHello\n" });
            Assert.Equal(HttpStatusCode.OK, status);

            (status, body) = await Post("DeleteSubtitle", new { Videos = new[] { new { Id = id } } });
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.False((bool)body["Videos"][0]["HasSubtitle"]);

            (status, body) = await Post("UploadSubtitle", new { Id = id, Type = "ass", Text = "x" });
            Assert.Equal(112, (int)body["ErrorCode"]);
            (status, body) = await Post("UploadSubtitle", new { Id = id, Type = "srt", Text = "1\n00:00:xx,500 --> 00:00:01,800\nHello\n" });
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal(100, (int)body["ErrorCode"]);
        }

        [Fact]
        public async Task PresetsNeedALanguageAndVideoInfoIsGone()
        {
            var (status, body) = await Post("ListPresets", new { Language = "zh" });
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(5, body["Presets"].Count());
            Assert.Equal(1, (int)body["Presets"][0]["Parameters"]["Granularity"]);

            (status, body) = await Post("ListPresets", new { Language = "" });
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal(111, (int)body["ErrorCode"]);

            (status, _) = await Post("VideoInfo", new { Id = await UploadVideo() });
            Assert.Equal(HttpStatusCode.NotFound, status);
        }

        [Fact]
        public async Task SavedEditorDataIsLoaded()
        {
            var id = await UploadVideo();
            var data = JArray.Parse("[{\"fromUser\":{\"isHidden\":false,\"content\":{\"plainText\":\"hi\"}}}]");
            var (status, _) = await Post("Save", new { Id = id, Data = data });
            Assert.Equal(HttpStatusCode.NoContent, status);
            (status, _) = await Post("Save", new { Id = id });
            Assert.Equal(HttpStatusCode.BadRequest, status);

            var (_, body) = await Post("LoadData", new { Id = id });
            Assert.Equal(id, (string)body["data"]["Id"]);
            Assert.True(JToken.DeepEquals(data, body["data"]["WorkingData"]));
        }

        [Fact]
        public async Task GifsAreMadeWithOrWithoutComputedFpsAndWidth()
        {
            var (status, plain) = await Post("Gif", new { Id = await UploadVideo(), Start = 0, End = 1000 });
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(25f, (float)plain["Fps"]);

            var (_, byFps) = await Post("Gif", new { Id = await UploadVideo(), Start = 0, End = 1000, FileSize = 80000 });
            Assert.InRange((int)byFps["FileSize"], 1, Math.Min(80000, (int)plain["FileSize"] - 1));
            Assert.InRange((float)byFps["Fps"], 1, 24.99f);

            var id = await UploadVideo();
            var (_, byWidth) = await Post("Gif", new { Id = id, Start = 0, End = 1000, Fps = 10, FileSize = 15000 });
            Assert.InRange((int)byWidth["FileSize"], 1, 15000);
            var gif = File.ReadAllBytes(Path.Combine(program.Storage, id, (string)byWidth["Uri"]));
            Assert.InRange(BitConverter.ToUInt16(gif, 6), 80, 319);
            Assert.Equal(BitConverter.ToUInt16(gif, 6), (int)byWidth["Width"]);

            var (_, error) = await Post("Gif", new { Id = id, Start = 0, End = 1000, Fps = 10, Width = 320, FileSize = 1000 });
            Assert.Equal(111, (int)error["ErrorCode"]);
            (status, error) = await Post("Gif", new { Id = id, Start = 0, End = 1000, Fps = 0 });
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal(110, (int)error["ErrorCode"]);
        }

        [Fact]
        public async Task EstimateAddsUpTheAssets()
        {
            var id = await UploadVideo();
            var (_, gif) = await Post("Gif", new { Id = id, Start = 0, End = 1000 });
            var (status, body) = await Post("Estimate", new { Id = id, Assets = new[] { (string)gif["Uri"], "video.mp4" } });
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal((int)gif["FileSize"] + new FileInfo(Media.Video).Length, (long)body["FileSize"]);
        }

        [Fact]
        public async Task VersionIsAnswered()
        {
            var (status, body) = await Post("Version", new { FrontendVersion = "1.0.0.0" });
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.True((bool)body["Compatible"]);
            Assert.Matches(@"^\d+\.\d+\.\d+\.\d+$", (string)body["Version"]);
        }

        [Fact]
        public async Task ProjectFilesAreServedAndNothingOutside()
        {
            var id = await UploadVideo();
            var response = await Get($"file/{id}/video.mp4");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("video/mp4", response.Content.Headers.ContentType.MediaType);
            Assert.Equal(new FileInfo(Media.Video).Length, (await response.Content.ReadAsByteArrayAsync()).Length);

            foreach (var path in new[] { $"file/{id}/..%2Factivity.json", $"file/{id}/sub/video.mp4", $"file/{id}/missing.gif", "file/unknown/video.mp4" })
                Assert.Equal(HttpStatusCode.NotFound, (await Get(path)).StatusCode);
        }

        [Fact]
        public async Task UnknownCommandIsNotFound()
        {
            var (status, body) = await Post("NoSuchCommand", new { });
            Assert.Equal(HttpStatusCode.NotFound, status);
            Assert.Equal(103, (int)body["ErrorCode"]);
        }

        [Fact]
        public async Task CommandsAreServedOverTheWebSocket()
        {
            var id = await UploadVideo();
            using (var socket = await Connect())
            {
                using (var closed = await Connect())
                    await closed.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                await Task.Delay(500);
                await Send(socket, new { Command = "ListVideosRequest", Id = 7, Request = new { } });
                var response = await Receive(socket, "ListVideosResponse");
                Assert.Equal(7, (int)response["Id"]);
                Assert.Equal(200, (int)response["StatusCode"]);
                Assert.Contains(response["Response"]["Videos"], a => (string)a["Id"] == id);
                await Send(socket, new { Command = "VersionRequest", Id = 8, Request = new { } });
                Assert.Equal(8, (int)(await Receive(socket, "VersionResponse"))["Id"]);
            }
        }
    }
}
