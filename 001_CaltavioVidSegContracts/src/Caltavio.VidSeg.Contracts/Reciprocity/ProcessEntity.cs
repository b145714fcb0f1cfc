/*
 * Base request holding parameters, subtitles and a combined token, all get-only and set only by
 * the constructor.
 */
using Caltavio.VidSeg.Contracts.Data;

namespace Caltavio.VidSeg.Contracts.Reciprocity;

public class ProcessEntity
{
    public ImageProcessParameters Parameters { get; }
    public SubtitleEntity[] Subtitles { get; }
    public string CombinedToken { get; }

    /// <summary>
    /// Leaves Subtitles and CombinedToken null and Parameters at its default, with every member
    /// null.
    /// </summary>
    public ProcessEntity()
    {
    }

    public ProcessEntity(SubtitleEntity[] subtitles, ImageProcessParameters parameters, string combinedToken)
    {
        Parameters = parameters;
        CombinedToken = combinedToken;
        Subtitles = subtitles;
    }
}
