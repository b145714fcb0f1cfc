using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VidSeg.Tests
{
    /// <summary>
    /// VidSeg.Client.exe run as a user runs it (under Mono; the display comes from xvfb-run), with its own HOME.
    /// </summary>
    public sealed class ClientProgram : IDisposable
    {
        public const string Origin = "http://localhost:16661/";
        private static readonly HttpClient http = new HttpClient();
        private Process process;

        public ClientProgram() => Start(Media.NewDirectory(), "editool://profile/local");

        public string Home { get; private set; }

        public string Storage => Path.Combine(Home, ".local", "share", @"Caltavio\Editool\Storage");

        public static Process Run(string home, string arguments)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VidSeg.Client.exe");
            var info = new ProcessStartInfo("mono", $"\"{exe}\" {arguments}") { UseShellExecute = false };
            info.EnvironmentVariables["HOME"] = home;
            info.EnvironmentVariables.Remove("XDG_DATA_HOME");
            info.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            return Process.Start(info);
        }

        public void Start(string home, string arguments)
        {
            Stop();
            Home = home;
            process = Run(home, arguments);
            for (int i = 0; i < 300 && !Listening(16661) | !Listening(16699); i++)
                Thread.Sleep(100);
        }

        public void Stop()
        {
            if (process == null) return;
            process.Kill();
            process.WaitForExit();
            for (int i = 0; i < 100 && Listening(16661); i++)
                Thread.Sleep(100);
            process = null;
        }

        public void Dispose() => Stop();

        private static bool Listening(int port)
        {
            try
            {
                using (new TcpClient("localhost", port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public static async Task<(HttpStatusCode status, JToken body)> Post(string command, object request)
        {
            var response = await http.PostAsync(Origin + "api/" + command, new StringContent(JToken.FromObject(request).ToString(), Encoding.UTF8, "application/json"));
            var text = await response.Content.ReadAsStringAsync();
            return (response.StatusCode, text.Length == 0 ? null : JToken.Parse(text));
        }

        public static async Task<(HttpStatusCode status, JToken body)> Upload(string path)
        {
            var form = new MultipartFormDataContent { { new ByteArrayContent(File.ReadAllBytes(path)), "File", Path.GetFileName(path) } };
            var response = await http.PostAsync(Origin + "api/UploadVideo", form);
            return (response.StatusCode, JToken.Parse(await response.Content.ReadAsStringAsync()));
        }

        public static async Task<string> UploadVideo()
        {
            var (status, body) = await Upload(Media.Video);
            Assert.Equal(HttpStatusCode.OK, status);
            return (string)body["Video"]["Id"];
        }

        public static async Task<HttpResponseMessage> Get(string path) => await http.GetAsync(Origin + path);

        public static async Task SignIn()
        {
            var (_, qr) = await Post("GetQrCode", new { });
            var (status, login) = await Post("GetLoginStatus", new { AuthToken = (string)qr["AuthToken"] });
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.True((bool)login["IsLoggedIn"]);
        }

        public static async Task<ClientWebSocket> Connect()
        {
            var socket = new ClientWebSocket();
            await socket.ConnectAsync(new Uri("ws://localhost:16699"), CancellationToken.None);
            return socket;
        }

        public static async Task Send(ClientWebSocket socket, object message)
            => await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(JToken.FromObject(message).ToString())), WebSocketMessageType.Text, true, CancellationToken.None);

        /// <summary>The next message whose Command is the one named.</summary>
        public static async Task<JToken> Receive(ClientWebSocket socket, string command)
        {
            using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
                while (true)
                {
                    var message = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        var buffer = new ArraySegment<byte>(new byte[8192]);
                        result = await socket.ReceiveAsync(buffer, timeout.Token);
                        message.Write(buffer.Array, 0, result.Count);
                    } while (!result.EndOfMessage);
                    var token = JToken.Parse(Encoding.UTF8.GetString(message.ToArray()));
                    if ((string)token["Command"] == command) return token;
                }
        }
    }

    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ClientProgram>
    {
    }
}
