/*
 * Process request carrying the frame file list alongside the subtitles, parameters and token held
 * by the base ProcessEntity.
 */
using Caltavio.VidSeg.Contracts.Data;

namespace Caltavio.VidSeg.Contracts.Reciprocity;

public class InitialProcessEntity : ProcessEntity
{
    public FrameFileEntity[] Files { get; }

    public InitialProcessEntity(FrameFileEntity[] files, SubtitleEntity[] subtitles, ImageProcessParameters parameters, string combinedToken)
        : base(subtitles, parameters, combinedToken)
    {
        Files = files;
    }
}
