/*
 * Granularity levels numbered from 1; each Description attribute gives a display label such as
 * Rough.
 */
using System.ComponentModel;

namespace Caltavio.VidSeg.Contracts.Reciprocity;

public enum GranularityEnum
{
    [Description("Rough")]
    KeyframeOnly = 1,
    [Description("Medium")]
    AtMost1s,
    [Description("Detailed")]
    AtMost300ms,
    [Description("Subtle")]
    EveryFrame,
}
