/*
 * Immutable set of optional tuning values for segmentation; every member is nullable, so null
 * stands for a value the caller did not give.
 */
namespace Caltavio.VidSeg.Contracts.Reciprocity;

/// <summary>
/// As a struct its default value has every member null, which is what ProcessEntity's parameterless
/// constructor leaves in Parameters.
/// </summary>
public readonly struct ImageProcessParameters
{
    public GranularityEnum? Granularity { get; }
    public int? DifferentTypeMinDifference { get; }
    public int? SameTypeMaxDifference { get; }
    public int? SimilarTypeMaxDifference { get; }
    public int? SmoothTypeMinValue { get; }
    public bool? IsSameCombined { get; }
    public int? ShortNoneCombiningMaxDurationInMs { get; }

    /// <summary>
    /// Arguments are positional and five of them are int?, so swapping two thresholds still
    /// compiles without any error.
    /// </summary>
    public ImageProcessParameters(GranularityEnum? granularity, int? differentTypeMinDifference, int? sameTypeMaxDifference, int? similarTypeMaxDifference, int? smoothTypeMinValue, bool? isSameCombined, int? shortNoneCombiningMaxDurationInMs)
    {
        Granularity = granularity;
        DifferentTypeMinDifference = differentTypeMinDifference;
        SameTypeMaxDifference = sameTypeMaxDifference;
        SimilarTypeMaxDifference = similarTypeMaxDifference;
        SmoothTypeMinValue = smoothTypeMinValue;
        IsSameCombined = isSameCombined;
        ShortNoneCombiningMaxDurationInMs = shortNoneCombiningMaxDurationInMs;
    }
}
