/*
 * Reads the ffmpeg report from a frame-extraction pass and pairs each written analysis image with
 * the timestamp and keyframe flag of the frame the select filter last passed. Results are produced
 * lazily, so the log is read on first enumeration.
 */
using Caltavio.VidSeg.Contracts.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Caltavio.VidSeg.VideoProcessor.Ffmpeg
{
    class VideoOperation
    {
        public static IEnumerable<FrameFileEntity> AnalyzeLog(FileInfo logPath, DirectoryInfo exportPath, string picPrefix)
        {
            // For example, "n:3.000000 pts:12800 t:12.500000 key:1" followed by "Opening
            // '…/mdpic-03.jpg' for writing" yields mdpic-03.jpg at 12.5 s as a keyframe.
            var regSelect = new Regex(@"n:[0-9.]+ pts:[0-9.]+ t:(?<time>[0-9.]+) key:(?<key>[01]?)");
            // Only files directly inside exportPath whose names start with picPrefix match.
            var regWriting = new Regex(@"\[image2 .*\] Opening '" + Regex.Escape(exportPath.FullName + Path.DirectorySeparatorChar) + @"(?<filename>" + picPrefix + @".*\.jpg)' for writing");
            var log = File.ReadAllLines(logPath.FullName);
            double lastSelect = 0;
            bool lastIsKey = false;
            foreach (var line in log)
            {
                var mSelect = regSelect.Match(line);
                if (mSelect.Success)
                {
                    lastSelect = double.Parse(mSelect.Groups["time"].Value, CultureInfo.InvariantCulture);
                    lastIsKey = mSelect.Groups["key"].Value == "1";
                }
                else
                {
                    var mWriting = regWriting.Match(line);
                    if (mWriting.Success)
                    {
                        yield return new FrameFileEntity
                        {
                            FileName = mWriting.Groups["filename"].Value,
                            Timing = TimeSpan.FromSeconds(lastSelect),
                            IsKeyFrame = lastIsKey
                        };
                    }
                }
            }
        }
    }
}
