using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Caltavio.VidSeg.Client;
using Caltavio.VidSeg.Client.Properties;
using Serilog.Core;
using Xunit;

namespace VidSeg.Tests
{
    [Collection("program")]
    public class ProgramTests
    {
        private readonly ClientProgram program;

        public ProgramTests(ClientProgram program) => this.program = program;

        private static async Task<string> AllowedOrigin()
            => (await ClientProgram.Get("api/Version")).Headers.GetValues("Access-Control-Allow-Origin").Single();

        [Fact]
        public async Task StartsWithTheSavedOrAppliedProfile()
        {
            var home = Media.NewDirectory();
            try
            {
                program.Start(home, "");
                Assert.Equal("https://desk.vendor.example", await AllowedOrigin());
                program.Start(home, "editool://profile/local");
                Assert.Equal("*", await AllowedOrigin());
                program.Start(home, "editool://profile/nosuch");
                Assert.Equal("*", await AllowedOrigin());
                var (status, _) = await ClientProgram.Post("ListVideos", new { });
                Assert.Equal(HttpStatusCode.OK, status);
            }
            finally
            {
                program.Start(Media.NewDirectory(), "editool://profile/local");
            }
        }

        [Fact]
        public void DependenceCheckExitsTwoWhenACheckFails()
        {
            var local = program.Home;
            program.Stop();
            try
            {
                var run = ClientProgram.Run(local, "/depchk");
                run.WaitForExit();
                Assert.Equal(0, run.ExitCode);

                run = ClientProgram.Run(Media.NewDirectory(), "/depchk");
                run.WaitForExit();
                Assert.Equal(2, run.ExitCode);
            }
            finally
            {
                program.Start(local, "");
            }
        }

        [Fact]
        public void DebugManagerSelectsAndSavesTheProfile()
        {
            Settings.Default.Profile = "Debug";
            Settings.Default.Save();
            var manager = new DebugManager(Logger.None);
            Assert.Equal("Debug", manager.Profile.Name);

            manager.Profiles.Select("Local");
            manager.SaveSettings();
            Settings.Default.Reload();
            Assert.Equal("Local", Settings.Default.Profile);
        }
    }
}
