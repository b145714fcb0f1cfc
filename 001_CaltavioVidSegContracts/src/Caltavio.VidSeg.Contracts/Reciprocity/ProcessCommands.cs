/*
 * Defines command names for processing requests; each value equals its constant's identifier
 * through nameof.
 */
namespace Caltavio.VidSeg.Contracts.Reciprocity;

/// <summary>
/// Command names for processing
/// </summary>
public static class ProcessCommands
{
    public const string Process = nameof(Process);
    public const string ApplyParameters = nameof(ApplyParameters);
    public const string Return = nameof(Return);
    public const string Authorize = nameof(Authorize);
}
