using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Caltavio.VidSeg.Client;
using Newtonsoft.Json.Linq;
using Serilog.Core;
using Xunit;
using static VidSeg.Tests.ClientProgram;

namespace VidSeg.Tests
{
    /// <summary>Jobs that go through the stand-ins of the maker's servers (stubs/start-servers.sh).</summary>
    [Collection("program")]
    public class ServerStandInTests
    {
        private readonly ClientProgram program;

        public ServerStandInTests(ClientProgram program) => this.program = program;

        [Fact]
        public async Task SignInKeepsTheSessionAndTheLicenceIsRefused()
        {
            await Post("LogOut", new { });
            var (status, body) = await Post("GetUserInfo", new { });
            Assert.Equal(147, (int)body["ErrorCode"]);
            (status, body) = await Post("ActivateKey", new { Key = "any" });
            Assert.Equal(147, (int)body["ErrorCode"]);
            (status, body) = await Post("GetLoginStatus", new { AuthToken = "unknown" });
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal(141, (int)body["ErrorCode"]);

            await SignIn();
            program.Start(program.Home, "");
            (status, body) = await Post("GetUserInfo", new { });
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.False(string.IsNullOrEmpty((string)body["NickName"]));
            (status, body) = await Post("GetPoster", new { });
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.False(string.IsNullOrEmpty((string)body["Poster"]));
            (status, body) = await Post("ActivateKey", new { Key = "any" });
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal(144, (int)body["ErrorCode"]);

            (status, _) = await Post("LogOut", new { });
            Assert.Equal(HttpStatusCode.OK, status);
            (status, body) = await Post("GetUserInfo", new { });
            Assert.Equal(147, (int)body["ErrorCode"]);
        }

        [Fact]
        public async Task AuthManagerReadsTheUserAndLogsOut()
        {
            await SignIn();
            var manager = new AuthManager(Logger.None, Origin + "api/");
            Assert.False(string.IsNullOrEmpty((await manager.GetUserInfo()).NickName));
            await manager.LogOut();
            Assert.Null(await manager.GetUserInfo());
        }

        [Fact]
        public async Task ExportUploadsTheHtmlAndAssetsToTheDaemon()
        {
            var id = await UploadVideo();
            var (_, gif) = await Post("Gif", new { Id = id, Start = 0, End = 1000 });
            var asset = (string)gif["Uri"];
            var data = JArray.Parse("[{\"fromSegment\":{\"isHidden\":false,\"content\":{\"displayMode\":\"GIF\",\"gif\":{\"localObjectKey\":[\"" + asset + "\"]}}}},"
                + "{\"fromUser\":{\"isHidden\":false,\"content\":{\"plainText\":\"exported words\"}}}]");
            await Post("Save", new { Id = id, Data = data });
            await Post("LogOut", new { });
            var (status, body) = await Post("Export", new { Id = id, Assets = new[] { asset } });
            Assert.Equal(HttpStatusCode.Unauthorized, status);
            Assert.Equal(147, (int)body["ErrorCode"]);

            await SignIn();
            (status, body) = await Post("Export", new { Id = id, Assets = new[] { asset } });
            Assert.Equal(HttpStatusCode.OK, status);
            var uri = (string)body["Uri"];
            Assert.Contains(uri + "/index.html", (string)body["Info"]);
            Assert.Equal((int)gif["FileSize"], (long)body["FileSize"]);
            using (var http = new HttpClient())
            {
                var html = await http.GetStringAsync(uri + "/index.html");
                Assert.Contains("exported words", html);
                Assert.Contains($"src=\"{asset}\"", html);
                Assert.Equal(File.ReadAllBytes(Path.Combine(program.Storage, id, asset)), await http.GetByteArrayAsync(uri + "/" + asset));

                (_, body) = await Post("Export", new { Id = id, Html = "<p>given</p>", Assets = new string[0] });
                Assert.Equal("<p>given</p>", await http.GetStringAsync((string)body["Uri"] + "/index.html"));
            }
        }

        [Fact]
        public async Task ProcessIsRefusedByTheLicenceCheckAndReportsReady()
        {
            var id = await UploadVideo();
            using (var socket = await Connect())
            {
                await Send(socket, new { Command = "ProcessRequest", Id = 3, Request = new { Videos = new[] { new { Id = id } } } });
                Assert.Equal(202, (int)(await Receive(socket, "ProcessResponse"))["StatusCode"]);
                var progress = await Receive(socket, "ProcessProgressEvent");
                Assert.Equal(id, (string)progress["Parameter"]["Id"]);
            }
            var status = 0;
            for (int i = 0; i < 50 && status != 1; i++, await Task.Delay(100))
                status = (int)(await Post("LoadData", new { Id = id })).body["data"]["Status"];
            Assert.Equal(1, status);
            Assert.False(File.Exists(Path.Combine(program.Storage, id, "frames.json")));
        }
    }
}
