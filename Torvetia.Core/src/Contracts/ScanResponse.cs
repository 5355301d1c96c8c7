/*
 * Plain records for the scan, play, link-add and report endpoints, with no logic of their own. A
 * ScanResponse carries a status, the dedupe key and, optionally, the song, one chosen playback
 * link and its alternatives. The request records carry a song id plus a service key and URL.
 * Init-only properties marked required make the mandatory fields a compile-time rule wherever an
 * instance is built with an object initializer.
 */
namespace Torvetia.Core.Contracts;

/// <summary>
/// GET /v1/scan?isrc=… response. The shape of a real Torvetia card's back —
/// song, one best playback link and alternatives.
/// </summary>
public sealed record ScanResponse
{
    /// <summary>
    /// Status is the only required member, so any other member of a response may be left null and
    /// readers check before using Song or Play.
    /// </summary>
    public required ScanStatus Status { get; init; }

    /// <summary>The SHA256 dedupe key (per contract). Null only for the unrecognized-link
    /// shape, which carries no identity.</summary>
    public string? NormalizedKey { get; init; }

    public SongDto? Song { get; init; }

    public PlaybackLinkDto? Play { get; init; }

    /// <summary>
    /// Null here and an empty list are distinct states, so callers need a null check before
    /// enumerating.
    /// </summary>
    public IReadOnlyList<PlaybackLinkDto>? Alternatives { get; init; }

    public string? Message { get; init; }

    /// <summary>
    /// Defaults to false whenever an initializer leaves it out.
    /// </summary>
    public bool ResolvedForYou { get; init; }
}

public sealed record SongDto
{
    public required Guid Id { get; init; }
    public required string Artist { get; init; }
    public required string Title { get; init; }
    public int? Year { get; init; }
    public required string Isrc { get; init; }
}

public sealed record PlaybackLinkDto
{
    /// <summary>
    /// A plain string key such as MusicServices.Spotify ("spotify").
    /// </summary>
    public required string Service { get; init; }
    public required string Url { get; init; }
    public required string ExternalId { get; init; }

    /// <summary>
    /// True ONLY for the derived global Odesli/SongLink "search this song on that service"
    /// fallback-search URL — no real per-track link was stored for the service, so a
    /// search-by-ISRC link was synthesized for the buttons' best effort. False for real
    /// per-track links. (Upstream Odesli's entityUniqueId prefix is never relied on.)
    /// </summary>
    public bool IsSearch { get; init; }
}

public sealed record AddLinkRequest
{
    public required string Service { get; init; }
    public required string Url { get; init; }
}

/// <summary>
/// GET /v1/play?songId=…&amp;service=… → HTTP 302 to <see cref="Url"/> (the
/// authoritative URL for the pair, or a derived fallback-search URL).
/// </summary>
public sealed record PlayRequest
{
    /// <summary>
    /// All three members are required, so a PlayRequest never exists without the URL the redirect
    /// goes to.
    /// </summary>
    public required Guid SongId { get; init; }
    public required string Service { get; init; }
    public required string Url { get; init; }
}

/// <summary>
/// The bounded community-report funnel body.
/// </summary>
public sealed record ReportRequest
{
    /// <summary>The card code that was scanned. It scopes the resolving-muting firewall:
    /// only a report against the code's OWN current resolution is vetoed (a report
    /// against a stale resolution this code served is still counted). Absent from a
    /// Direct-link share (no code), in which case the firewall never applies — there's
    /// no code mid-resolution to protect.</summary>
    public string? Qr { get; init; }

    public Guid SongId { get; init; }
    /// <summary>
    /// Service and Url default to empty strings and SongId to Guid.Empty, so a ReportRequest built
    /// without them holds empty values, never null.
    /// </summary>
    public string Service { get; init; } = "";
    public string Url { get; init; } = "";
}

public sealed record ReportResponse
{
    public required ReportOutcome Outcome { get; init; }
    /// <summary>
    /// Stays 0.0 unless set.
    /// </summary>
    public double Accuracy { get; init; }
    public bool LinkFlagged { get; init; }
}
