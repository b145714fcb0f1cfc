/*
 * Describes one JPEG output of the frame-extraction pass, made of a file-name prefix and an
 * optional bounding size. GetArguments renders it as the ffmpeg output options that follow the
 * shared input.
 */
using Caltavio.VidSeg.Contracts.Reciprocity;
using System;
using System.Globalization;
using System.IO;

namespace Caltavio.VidSeg.VideoProcessor.Ffmpeg
{
    public class ImageOutputParameter
    {
        public int? ScaleWidth { get; }
        public int? ScaleHeight { get; }
        public string OutputPrefix { get; }



        public ImageOutputParameter(string outputPrefix, int? scaleWidth = null, int? scaleHeight = null)
        {
            OutputPrefix = outputPrefix;
            ScaleWidth = scaleWidth;
            ScaleHeight = scaleHeight;
        }

        public string GetArguments(DirectoryInfo targetDir, GranularityEnum detailLevel)
        {
            // The select terms are added, so a frame passes if it is the first one, lies at least
            // t seconds after the last selected frame, or is a keyframe.
            string GetFirstFrameReserved(double t) => $"select='" +
                        $"isnan(prev_selected_t)" +
                        $"+gte(t-prev_selected_t\\,{t.ToString(CultureInfo.InvariantCulture)})" +
                        $"+eq(key\\,1)" +
                        $"'";

            //frame settle
            var select = detailLevel switch
            {
                GranularityEnum.AtMost300ms => GetFirstFrameReserved(.3),
                GranularityEnum.AtMost1s => GetFirstFrameReserved(1),
                GranularityEnum.KeyframeOnly => "select=key",
                _ => throw new ArgumentOutOfRangeException(),
            };

            // Scales down to fit the box while keeping the aspect ratio, so a 320x240 box turns
            // 1920x1080 into 320x180.
            var v = select +
                (ScaleWidth == null && ScaleHeight == null ? string.Empty : $",scale={ScaleWidth}:{ScaleHeight}:force_original_aspect_ratio=decrease");

            // Files are numbered prefix-01.jpg, prefix-02.jpg and onward.
            return $" -vf \"{v}\" -an -q:v 1 -vsync 0 -threads 1 \"{Path.Combine(targetDir.FullName, $"{OutputPrefix}-%02d.jpg")}\"";
        }
    }
}
