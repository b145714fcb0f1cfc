/*
 * Describes frame image files with their timestamp and key-frame flag; FrameInfoFile wraps an
 * array of them.
 */
using System;
using System.Diagnostics;

namespace Caltavio.VidSeg.Contracts.Data;

[DebuggerDisplay("{Timing}: {FileName, nq} ({IsKeyFrame})")]
public class FrameFileEntity
{
    public string FileName { get; set; }
    public TimeSpan Timing { get; set; }
    public bool IsKeyFrame { get; set; }
}

public class FrameInfoFile
{
    public FrameFileEntity[] Files { get; set; }
}
