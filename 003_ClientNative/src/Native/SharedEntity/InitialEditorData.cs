/*
 * Turns analysed sections into the editor's starting JSON, with one entry per section holding its
 * frames and caption. The JSON names differ from the property names.
 */
using Caltavio.VidSeg.Contracts.Data;
using Newtonsoft.Json;
using System.Linq;

namespace Caltavio.VidSeg.Client.Native.SharedEntity
{
    public static class InitialEditorDataExtension
    {
        /// <summary>
        /// Keeps the input order of sections and files. A null array or null Files throws.
        /// </summary>
        public static InitialEditorData CombineToInitialEditorData(this Section[] sections) => new InitialEditorData
        {
            OriginalSections = (from grp in sections
                select new InitialEditorSection
                {
                    Frames = (from a in grp.Files
                              select new InitialEditorFrame
                              {
                                  // Every "mdpic" in the name becomes "pic", so "x/mdpic_03.jpg"
                                  // becomes "x/pic_03.jpg".
                                  FilePath = a.FileName.Replace("mdpic", "pic"),
                                  TimeInMs = (int)a.Timing.TotalMilliseconds
                              }).ToArray(),
                    Subtitle = grp.Text
                }).ToArray()
        };
    }

    public class InitialEditorData
    {
        [JsonProperty("extracted")]
        public InitialEditorSection[] OriginalSections { get; set; }
    }

    public class InitialEditorSection
    {

        [JsonProperty("frames")]
        public InitialEditorFrame[] Frames { get; set; }

        [JsonProperty("caption")]
        public string Subtitle { get; set; }
    }

    public class InitialEditorFrame
    {
        [JsonProperty("objectKey")]
        public string FilePath { get; set; }

        [JsonProperty("time")]
        public int TimeInMs { get; set; }
    }
}
