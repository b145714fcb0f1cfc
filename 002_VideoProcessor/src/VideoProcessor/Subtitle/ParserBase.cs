/*
 * Turns SRT or WebVTT text into timed cues for both concrete parsers. The loop keeps one pending
 * cue and appends text lines to it. Each timecode line closes the pending cue and starts the next
 * one, and a final flush after the loop adds the last cue.
 */
using Caltavio.VidSeg.Contracts.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;


namespace Caltavio.VidSeg.VideoProcessor.Subtitle
{
    public abstract class ParserBase : ISubtitleParser
    {
        /// <summary>
        /// "c" reads hh:mm:ss.fff once commas become dots, and the second format takes VTT times
        /// without hours.
        /// </summary>
        private static readonly string[] TimecodeFormats = { "c", @"mm\:ss\.fff" };

        public abstract SubtitleEntity[] Parse(string content);

        protected SubtitleEntity[] SrtParserBase(string content)
        {
            string[] lines = content.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            var subtitleArr = new List<SubtitleEntity>();
            var pST = TimeSpan.FromSeconds(0);
            var pET = TimeSpan.FromSeconds(0);
            var pText = new StringBuilder();
            var lastStr = "";
            foreach (string l in lines)
            {
                // A number at the very start or right after a blank line counts as a cue index and
                // is dropped. A number inside cue text, such as 42, is kept.
                if (IsNumber(l) && string.IsNullOrEmpty(lastStr))
                {
                    continue;
                }
                else
                {
                    lastStr = l;
                }

                if (IsTimecode(l))
                {
                    subtitleArr.Add(new SubtitleEntity { StartTime = pST, EndTime = pET, Text = pText.ToString().Trim() });
                    pText = new StringBuilder();
                    // From "00:01:02,500 --> 00:01:04,000 align:start" the start is 00:01:02.500
                    // and the end is 00:01:04.000.
                    var sp = l.Substring(0, l.IndexOf('-')).Replace(',', '.');
                    // cue settings may follow the end time, and hours may be left out (vtt)
                    var ep = l.Substring(l.IndexOf('>') + 1).Trim().Split()[0].Replace(',', '.');
                    pST = TimeSpan.ParseExact(sp.Trim(), TimecodeFormats, CultureInfo.InvariantCulture);
                    pET = TimeSpan.ParseExact(ep.Trim(), TimecodeFormats, CultureInfo.InvariantCulture);
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(l))
                    {
                        pText.Append(l + "\n");
                    }
                }
            }
            subtitleArr.Add(new SubtitleEntity { StartTime = pST, EndTime = pET, Text = pText.ToString().Trim() });
            // The first flush carries zero times and any text before the first timecode, such as a
            // header, so it is skipped; input without timecodes yields an empty array.
            return subtitleArr.Skip(1).ToArray();
        }

        bool IsTimecode(string line)
        {
            return line.Contains("-->");
        }

        bool IsNumber(string line)
        {
            Regex pattern = new Regex(@"^[+-]?\d*[.]?\d*$");
            return pattern.IsMatch(line);
        }
    }
}
