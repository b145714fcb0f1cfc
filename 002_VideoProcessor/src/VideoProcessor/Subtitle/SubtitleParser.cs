/*
 * Picks a subtitle parser by type and returns the parsed cues. The file overload reads the whole
 * file first. It then uses the given type or, when none is given, the extension without its dot,
 * matched ignoring case, so .VTT selects Vtt.
 */
using Caltavio.VidSeg.Contracts.Data;
using System;
using System.IO;

namespace Caltavio.VidSeg.VideoProcessor.Subtitle
{
    public enum SubtitleTypeEnum { None, Srt, Vtt }

    public static class SubtitleParser
    {
        public static SubtitleEntity[] GetSubtitle(FileInfo file, SubtitleTypeEnum? type = null)
        {
            var content = File.ReadAllText(file.FullName);
            if (type != null)
            {
                return GetSubtitle(content, type.Value);
            }
            else if (Enum.TryParse<SubtitleTypeEnum>(file.Extension.Substring(1), true, out var _type))
            {
                return GetSubtitle(content, _type);
            }
            else throw new NotSupportedException($"{file.Extension} is not supported");
        }

        public static SubtitleEntity[] GetSubtitle(string content, SubtitleTypeEnum type)
        {
            // None, like any other unlisted value, ends in NotSupportedException.
            var parser = type switch
            {
                SubtitleTypeEnum.Srt => new SrtParser() as ISubtitleParser,
                SubtitleTypeEnum.Vtt => new VttParser(),
                _ => throw new NotSupportedException($"{type} is not supported"),
            };
            return parser.Parse(content);
        }
    }
}
