/*
 * Holds the metadata ExtractVideoInfo parses from ffmpeg: duration, bitrate in kb/s, codec name,
 * frame size and frame rate. The debugger shows it as, for example, 00:01:30.5000000, 1205 kb/s,
 * h264, 1920x1080, 25 fps.
 */
using System;
using System.Diagnostics;

namespace Caltavio.VidSeg.VideoProcessor.Model
{
    [DebuggerDisplay("{" + nameof(Duration) + "}, {" + nameof(Bitrate) + "} kb/s, {" + nameof(Encoder) + ",nq}, {" + nameof(Width) + "}x{" + nameof(Height) + "}, {" + nameof(Fps) + "} fps")]
    public readonly struct VideoInfo
    {
        public TimeSpan Duration { get; }
        public int Bitrate { get; }
        public string Encoder { get; }
        public int Width { get; }
        public int Height { get; }
        public float Fps { get; }

        public VideoInfo(TimeSpan duration, int bitrate, string encoder, int width, int height, float fps)
        {
            Duration = duration;
            Bitrate = bitrate;
            Encoder = encoder;
            Width = width;
            Height = height;
            Fps = fps;
        }
    }
}
