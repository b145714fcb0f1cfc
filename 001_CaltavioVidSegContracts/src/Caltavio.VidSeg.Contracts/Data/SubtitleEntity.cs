/*
 * One subtitle cue: its start time, end time and text.
 */
using System;
using System.Diagnostics;

namespace Caltavio.VidSeg.Contracts.Data;

[DebuggerDisplay("{StartTime}->{EndTime}: {Text, nq}")]
public class SubtitleEntity
{
    public TimeSpan StartTime { get; set; }
    public TimeSpan EndTime { get; set; }
    public string Text { get; set; }
}
