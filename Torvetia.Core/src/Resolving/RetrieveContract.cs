/*
 * Fixed string constants for the retrieve plugin seam: a version tag that names the wire contract,
 * and the three status strings a RetrieveResult may carry.
 */
namespace Torvetia.Core.Resolving;

/// <summary>
/// The wire contract the outer UI app's native retrieve plugin implements and this
/// package consumes. Versioned: if retrieve.v1 drifted from this, the seam changes.
/// </summary>
public static class RetrieveContract
{
    public const string Version = "torvetia.retrieve.v1";
}

/// <summary>Status of a RetrieveResult.</summary>
public static class RetrieveStatus
{
    /// <summary>
    /// Status values are lowercase strings, and the not-found case uses an underscore.
    /// </summary>
    public const string Found = "found";
    public const string NotFound = "not_found";
    public const string Error = "error";
}
