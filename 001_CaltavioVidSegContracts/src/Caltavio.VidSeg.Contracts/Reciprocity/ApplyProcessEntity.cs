/*
 * Process request carrying already analyzed frames alongside the subtitles, parameters and token
 * held by the base ProcessEntity.
 */
using Caltavio.VidSeg.Contracts.Data;

namespace Caltavio.VidSeg.Contracts.Reciprocity;

public class ApplyProcessEntity : ProcessEntity
{
    public FrameAnalyzeEntity[] Frames { get; }

    public ApplyProcessEntity(FrameAnalyzeEntity[] frames, SubtitleEntity[] subtitles, ImageProcessParameters parameters, string combinedToken)
        : base(subtitles, parameters, combinedToken)
    {
        Frames = frames;
    }
}
