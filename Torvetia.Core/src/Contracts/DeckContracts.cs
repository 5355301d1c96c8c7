/*
 * Plain records for the party deck endpoints and the app config: what a deck request asks for,
 * the cards and pages it returns, the setup options, the CD photo scan's answer, and the config
 * and preview answers.
 */
using Torvetia.Core.Ads;

namespace Torvetia.Core.Contracts;

/// <summary>
/// GET /v1/deck: which cards a game draws from. Libraries and modes are the server's tags; Search
/// narrows by artist or title; Exclude is the comma-joined ids of cards already played; Seed keeps
/// successive pages in one shuffle.
/// </summary>
public sealed record DeckQuery(IReadOnlyList<string> Libraries, IReadOnlyList<string> Modes)
{
    public string? Search { get; init; }
    public string? Exclude { get; init; }
    public int Limit { get; init; }
    public int Seed { get; init; }
}

/// <summary>One card of the deck: a song on one CD of a library, tagged with its mode.</summary>
public sealed record DeckCardDto
{
    public required Guid MasterSongId { get; init; }
    public required string CdId { get; init; }
    public required string Artist { get; init; }
    public required string Title { get; init; }
    public int? Year { get; init; }
    public required string Library { get; init; }
    public required string Mode { get; init; }
}

/// <summary>One page of the deck. Exhausted: no card matching the query is left after it.</summary>
public sealed record DeckPage
{
    public required IReadOnlyList<DeckCardDto> Items { get; init; }
    public bool Exhausted { get; init; }
}

/// <summary>GET /v1/deck/options: the libraries and modes a game can draw from.</summary>
public sealed record DeckOptionsResponse
{
    public required IReadOnlyList<string> Libraries { get; init; }
    public required IReadOnlyList<string> Modes { get; init; }
}

public enum ScanDecision
{
    Locked,
    NotInCollection,
    Ambiguous,
    Unrecognized,
}

/// <summary>
/// POST /v1/deck/scan: what a CD photo was matched to. Title and MasterSongId are set when Locked;
/// UploadPerformance asks the app to keep the photo as the song's reference.
/// </summary>
public sealed record PhotoScanResponse
{
    public required ScanDecision Decision { get; init; }
    public string? Title { get; init; }
    public Guid MasterSongId { get; init; }
    public bool UploadPerformance { get; init; }
}

/// <summary>GET /v1/config: the app's remote settings.</summary>
public sealed record AppConfig
{
    public required AdSettings Ads { get; init; }
}

/// <summary>GET /v1/preview: a short preview's address, or null when there is none.</summary>
public sealed record PreviewResponse
{
    public string? PreviewUrl { get; init; }
}

/// <summary>How the app and the server write these records: camelCase, enums as camelCase strings.</summary>
public static class WireJson
{
    public static readonly System.Text.Json.JsonSerializerOptions Options = new(System.Text.Json.JsonSerializerDefaults.Web)
    {
        Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter(System.Text.Json.JsonNamingPolicy.CamelCase) },
    };
}
