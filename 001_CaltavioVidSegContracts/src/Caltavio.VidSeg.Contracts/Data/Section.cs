/*
 * Describes one typed time span of the video with its start, duration, text and the frames it
 * covers.
 */
using System;
using System.Diagnostics;

namespace Caltavio.VidSeg.Contracts.Data;

[DebuggerDisplay("{Type}: {Timing}-{Duration} ({Text})")]
public class Section
{
    public Section() { }

    /// <summary>
    /// The copy shares the source's Files array instead of cloning it, so changing an element shows
    /// through both sections.
    /// </summary>
    public Section(Section section)
    {
        Type = section.Type;
        Timing = section.Timing;
        Duration = section.Duration;
        Text = section.Text;
        Files = section.Files;
    }

    public SlidesType Type { get; set; }
    public TimeSpan Timing { get; set; }
    public TimeSpan Duration { get; set; }
    public string Text { get; set; }
    public FrameAnalyzeEntity[] Files { get; set; }
}
