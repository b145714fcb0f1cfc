/*
 * Lists the categories a Section's Type can take.
 */
namespace Caltavio.VidSeg.Contracts.Data;

public enum SlidesType
{
    None,
    Different,
    Same,
    Threshold,
    Smooth,
    Combine,
    Similar,
    Pure
}
