/*
 * Describes one scanned string after classification: the untouched raw text, its CodeKind, a
 * normalized dedupe key, and only those parsed parts that apply to that kind. The record declares
 * the Codes namespace, the same one that holds CodeKind.
 */
namespace Torvetia.Core.Codes;

public sealed record ScannedCode
{
    /// <summary>The exact bytes scanned, untouched — for diagnostics and a QR's ?c= id.</summary>
    public required string RawValue { get; init; }

    /// <summary>
    /// Kind decides which of the optional parsed members below carry values; the rest stay null.
    /// </summary>
    public required CodeKind Kind { get; init; }

    /// <summary>The dedupe key (the SHA256 of this, the stable "given the link is known"
    /// address).</summary>
    public required string NormalizedKey { get; init; }

    // --- Parsed parts (only the ones relevant to Kind are set) ---
    public string? Host { get; init; }          // SongLink / Odesli host variant, e.g. "md", "open", "songlink"

    public string? Region { get; init; }        // SongLink /<region>/ path segment, e.g. "kr", "us"

    public string? Edition { get; init; }       // SongLink identifier, e.g. "bamboo"

    /// <summary>
    /// Parsed into an int, so only card numbers that fit in 32 bits can be held.
    /// </summary>
    public int? CardNumber { get; init; }       // ?c or the tt?id numeric block

    public string? ExternalId { get; init; }    // Spotify id, YouTube id, AMCS id, or the normalized tt?id value
}
