/*
 * Bundles the outcome of one analysis run: the parameters it used, the sections it produced and,
 * optionally, the per-frame entities.
 */
using Caltavio.VidSeg.Contracts.Reciprocity;
using System.Diagnostics;

namespace Caltavio.VidSeg.Contracts.Data;

[DebuggerDisplay("{Parameters.Granularity}: {Sections.Length}, {Frames.Length}")]
public class FrameAnalyzeResult
{
    /// <summary>
    /// 분석에 사용되었던 설정을 반환합니다.
    /// </summary>
    public ImageProcessParameters Parameters { get; set; }
    public Section[] Sections { get; set; }
    public FrameAnalyzeEntity[] Frames { get; set; }

    public FrameAnalyzeResult() { }

    /// <summary>
    /// Frames defaults to null, so readers must handle a result that has sections but no frame
    /// list.
    /// </summary>
    public FrameAnalyzeResult(ImageProcessParameters parameters, Section[] sections, FrameAnalyzeEntity[] frames = null)
    {
        Parameters = parameters;
        Sections = sections;
        Frames = frames;
    }
}
