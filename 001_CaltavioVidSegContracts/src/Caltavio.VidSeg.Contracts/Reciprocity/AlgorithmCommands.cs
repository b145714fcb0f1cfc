/*
 * Defines command-name strings; each value equals its own identifier through nameof, so renaming a
 * constant changes its value.
 */
namespace Caltavio.VidSeg.Contracts.Reciprocity;

/// <summary>
/// Command names for algorithm operations
/// </summary>
public static class AlgorithmCommands
{
    /// <summary>
    /// These four names, together with Dispose and Assign, match the method names declared in
    /// IProcessHandler.
    /// </summary>
    public const string LoadFile = nameof(LoadFile);
    public const string MakeDifference = nameof(MakeDifference);
    public const string CountWhite = nameof(CountWhite);
    public const string PHashSimilarity = nameof(PHashSimilarity);

    public const string Dispose = nameof(Dispose);

    public const string Assign = nameof(Assign);

    public const string Result = nameof(Result);
    public const string Progress = nameof(Progress);
    public const string Failure = nameof(Failure);
    public const string AuthorizeResult = nameof(AuthorizeResult);
}
