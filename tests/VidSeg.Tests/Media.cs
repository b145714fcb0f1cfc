using System;
using System.Diagnostics;
using System.IO;

namespace VidSeg.Tests
{
    /// <summary>Small real media made with ffmpeg's lavfi test source, shared by the tests.</summary>
    public static class Media
    {
        private static readonly Lazy<string> video = new Lazy<string>(() =>
        {
            var path = Path.Combine(NewDirectory(), "video.mp4");
            Ffmpeg($"-f lavfi -i testsrc=duration=4:size=320x240:rate=25 -f lavfi -i sine=duration=4 -c:v mpeg4 -g 50 -c:a aac -shortest \"{path}\"");
            return path;
        });

        public static string Video => video.Value;

        public static string NewDirectory()
        {
            var dir = Path.Combine(Path.GetTempPath(), "vidseg-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static void Ffmpeg(string arguments)
        {
            using var p = Process.Start(new ProcessStartInfo("ffmpeg", "-hide_banner -loglevel error -y " + arguments) { UseShellExecute = false });
            p.WaitForExit();
            if (p.ExitCode != 0) throw new InvalidOperationException("ffmpeg failed: " + arguments);
        }
    }
}
