/*
 * Holds one analyzed frame: its image file, index, timestamp and key-frame flag, plus pixel and
 * hash difference scores.
 */
using System;
using System.Diagnostics;

namespace Caltavio.VidSeg.Contracts.Data;

[DebuggerDisplay("{Index}: {FileName, nq} ({PixelDiff}, {HashDiff})")]
public class FrameAnalyzeEntity
{
    public int PixelDiff { get; set; }
    public int HashDiff { get; set; }
    public string FileName { get; set; }
    public int Index { get; set; }
    public TimeSpan Timing { get; set; }
    public bool IsKeyFrame { get; set; }

    /// <summary>
    /// Both difference scores default to -1, so an entity built without them carries -1 in each.
    /// </summary>
    public FrameAnalyzeEntity(string fileName, int index, TimeSpan timing, bool isKeyFrame, int pixelDiff = -1, int hashDiff = -1)
    {
        FileName = fileName;
        Index = index;
        Timing = timing;
        IsKeyFrame = isKeyFrame;
        PixelDiff = pixelDiff;
        HashDiff = hashDiff;
    }
}
