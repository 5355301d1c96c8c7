/*
 * Stand-in for the game's server, which is not part of this project: a minimal API on 127.0.0.1
 * answering every call TorvetiaApi makes from data.json, covers/ and the request. Lookups per
 * code, reports and enrolled photos are kept in memory. Tests call ServerApp.Create with
 * `--urls http://127.0.0.1:0`, then StartAsync, and read the bound address from Urls.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Torvetia.Core.Ads;
using Torvetia.Core.Contracts;

namespace Torvetia.Server;

/// <summary>Builds and runs the stand-in server.</summary>
public static class ServerApp
{
    public static void Main(string[] args) => Create(args).Run();

    /// <summary>The app with its own state, on <c>--urls</c> or else http://127.0.0.1:5180.</summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls("http://127.0.0.1:5180");
        builder.Services.ConfigureHttpJsonOptions(o =>
            o.SerializerOptions.Converters.Add(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase)));
        var app = builder.Build();

        var data = JsonSerializer.Deserialize<DataFile>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")), WireJson.Options)!;
        var songs = data.Songs;
        var byId = songs.ToDictionary(s => s.Id);
        var resolving = data.Resolving.Select(Normalize).ToHashSet();
        var covers = data.Cds.ToDictionary(
            cd => Hash(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "covers", cd.Cover))));
        var lookups = new ConcurrentDictionary<string, int>();
        var reports = new ConcurrentDictionary<(Guid, string, string), ConcurrentDictionary<string, byte>>();
        var enrolled = new ConcurrentBag<(string Hash, Guid SongId)>();

        // Library and mode among the listed ones; the search text (when any) in the artist or title.
        IEnumerable<SongEntry> Matching(string? libraries, string? modes, string? search) =>
            songs.Where(s => Csv(libraries).Contains(s.Library) && Csv(modes).Contains(s.Mode)
                && (string.IsNullOrWhiteSpace(search)
                    || s.Artist.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase)
                    || s.Title.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase)));

        // UploadPerformance: no photo was enrolled for the song yet.
        PhotoScanResponse Locked(SongEntry s) => new()
        {
            Decision = ScanDecision.Locked, Title = $"{s.Artist} – {s.Title}", MasterSongId = s.Id,
            UploadPerformance = !enrolled.Any(e => e.SongId == s.Id),
        };

        app.MapGet("/v1/config", () => new AppConfig { Ads = data.Ads });

        // A card code or a song's link. A "resolving" code answers Resolving on its first lookup.
        // The path arrives decoded but for %2F, a pasted link's slashes.
        app.MapGet(CardLookup.Path + "/{code}", (string code) =>
        {
            if (string.IsNullOrWhiteSpace(code))
                return Results.BadRequest();
            var norm = Normalize(code.Replace("%2F", "/", StringComparison.OrdinalIgnoreCase));
            var key = Hash(Encoding.UTF8.GetBytes(norm));
            var seen = lookups.AddOrUpdate(key, 1, (_, n) => n + 1);
            var song = songs.FirstOrDefault(s => s.Codes.Concat(s.Links.Values).Any(c => Normalize(c) == norm));
            if (song is null)
                return Results.Ok(new ScanResponse
                    { Status = ScanStatus.Unresolved, NormalizedKey = key, Message = "No song is known for this code." });
            if (seen == 1 && resolving.Contains(norm))
                return Results.Ok(new ScanResponse
                    { Status = ScanStatus.Resolving, NormalizedKey = key, Message = "Still resolving — try again" });
            var links = MusicServices.All.Where(m => song.Links.ContainsKey(m.Key))
                .Select(m => new PlaybackLinkDto
                    { Service = m.Key, Url = song.Links[m.Key], ExternalId = song.Links[m.Key].Split('/', '=')[^1] })
                .ToList();
            return Results.Ok(new ScanResponse
            {
                Status = ScanStatus.Found, NormalizedKey = key, Song = song.Dto,
                Play = links.FirstOrDefault(), Alternatives = links.Skip(1).ToList(),
            });
        });

        // The song by id or ISRC; its snippet audio is the preview, none when it is not music.
        app.MapGet("/v1/preview", (HttpRequest req, string? isrc, Guid? songId) =>
            songs.FirstOrDefault(s => s.Id == songId || s.Isrc == isrc) is not { } s
                ? Results.NotFound()
                : Results.Ok(new PreviewResponse
                {
                    PreviewUrl = s.Music
                        ? $"{req.Scheme}://{req.Host}/v1/deck/audio/{s.Id}?cd={Uri.EscapeDataString(s.Cd)}" : null,
                }));

        // Counted once per link per fingerprint (X-App-Key or "anonymous"). With n reports on the
        // link: Accuracy = 1 / (1 + n); flagged from the first report on.
        app.MapPost("/v1/report", (ReportRequest r, HttpRequest req) =>
        {
            if (!byId.ContainsKey(r.SongId))
                return Results.NotFound();
            var who = req.Headers["X-App-Key"].ToString() is { Length: > 0 } k ? k : "anonymous";
            var fingerprints = reports.GetOrAdd((r.SongId, r.Service, r.Url), _ => new());
            var counted = fingerprints.TryAdd(who, 0);
            return Results.Ok(new ReportResponse
            {
                Outcome = counted ? ReportOutcome.Counted : ReportOutcome.AlreadyReported,
                Accuracy = 1.0 / (1 + fingerprints.Count), LinkFlagged = fingerprints.Count >= 1,
            });
        });

        app.MapGet("/v1/deck/options", () => new DeckOptionsResponse
        {
            Libraries = songs.Select(s => s.Library).Distinct().Order().ToList(),
            Modes = songs.Select(s => s.Mode).Distinct().Order().ToList(),
        });

        app.MapGet("/v1/deck/count", (string? libraries, string? modes, string? search) =>
            Matching(libraries, modes, search).Count());

        // Matching minus excluded, in id order, shuffled by the seed; the first `limit`.
        // Exhausted: none is left after this page.
        app.MapGet("/v1/deck", (string? libraries, string? modes, string? search, string? exclude, int limit, int seed) =>
        {
            var excluded = Csv(exclude).Select(x => Guid.TryParse(x, out var g) ? g : Guid.Empty).ToHashSet();
            var left = Matching(libraries, modes, search).Where(s => !excluded.Contains(s.Id)).OrderBy(s => s.Id).ToArray();
            new Random(seed).Shuffle(left);
            return new DeckPage
            {
                Items = left.Take(limit).Select(s => new DeckCardDto
                {
                    MasterSongId = s.Id, CdId = s.Cd, Artist = s.Artist, Title = s.Title, Year = s.Year,
                    Library = s.Library, Mode = s.Mode,
                }).ToList(),
                Exhausted = left.Length <= limit,
            };
        });

        // A 2 s tone whose pitch rises with the song's year: 220 Hz + 10 Hz per year after 1950.
        app.MapGet("/v1/deck/audio/{id:guid}", (Guid id, string? cd) =>
            !byId.TryGetValue(id, out var s) || (cd is not null && cd != s.Cd) ? Results.NotFound()
            : !s.Music ? Results.StatusCode(StatusCodes.Status415UnsupportedMediaType)
            : Results.File(Tone(220 + (s.Year - 1950) * 10), "audio/wav"));

        // The photo's hash against the enrolled photos and the CD covers.
        app.MapPost("/v1/deck/scan", async (HttpRequest req) =>
        {
            if (await PhotoHash(req) is not { } hash)
                return Results.BadRequest();
            var cover = covers.GetValueOrDefault(hash);
            if (cover is { InCollection: false })
                return Results.Ok(new PhotoScanResponse { Decision = ScanDecision.NotInCollection });
            var candidates = enrolled.Where(e => e.Hash == hash).Select(e => e.SongId)
                .Concat(songs.Where(s => s.Cd == cover?.Id).Select(s => s.Id)).ToHashSet();
            return Results.Ok(candidates.Count switch
            {
                0 => new PhotoScanResponse { Decision = ScanDecision.Unrecognized },
                1 => Locked(byId[candidates.Single()]),
                _ => new PhotoScanResponse { Decision = ScanDecision.Ambiguous },
            });
        });

        app.MapPost("/v1/deck/enroll", async (HttpRequest req, Guid masterSongId) =>
        {
            if (!byId.TryGetValue(masterSongId, out var s))
                return Results.NotFound();
            if (await PhotoHash(req) is not { } hash)
                return Results.BadRequest();
            enrolled.Add((hash, s.Id));
            return Results.Ok(Locked(s));
        });

        return app;
    }

    private static string Normalize(string code) => code.Trim().ToLowerInvariant();

    private static string Hash(byte[] bytes) => Convert.ToHexStringLower(SHA256.HashData(bytes));

    private static string[] Csv(string? csv) =>
        (csv ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>The hex SHA-256 of the form's "photo" file, or null when there is none.</summary>
    private static async Task<string?> PhotoHash(HttpRequest req)
    {
        if (!req.HasFormContentType || (await req.ReadFormAsync()).Files["photo"] is not { } file)
            return null;
        await using var stream = file.OpenReadStream();
        return Convert.ToHexStringLower(await SHA256.HashDataAsync(stream));
    }

    /// <summary>A mono 8 kHz 16-bit WAV of a 2 s sine tone.</summary>
    private static byte[] Tone(double hz)
    {
        const int rate = 8000, samples = rate * 2;
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write("RIFF"u8); w.Write(36 + samples * 2); w.Write("WAVEfmt "u8);
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
        w.Write("data"u8); w.Write(samples * 2);
        for (var i = 0; i < samples; i++)
            w.Write((short)(Math.Sin(2 * Math.PI * hz * i / rate) * 8000));
        w.Flush();
        return ms.ToArray();
    }
}

/// <summary>data.json: the ad settings, the card codes still resolving, the CDs and the songs.</summary>
internal sealed record DataFile(AdSettings Ads, string[] Resolving, CdEntry[] Cds, SongEntry[] Songs);

/// <summary>A CD: its cover file under covers/ and whether it is in the collection.</summary>
internal sealed record CdEntry(string Id, string Cover, bool InCollection);

/// <summary>A song (or, with Music false, a spoken-word entry) with its card codes and its link per service key.</summary>
internal sealed record SongEntry(Guid Id, string Isrc, int Year, string Artist, string Title, string Library, string Mode,
    string Cd, string[] Codes, Dictionary<string, string> Links, bool Music = true)
{
    public SongDto Dto => new() { Id = Id, Artist = Artist, Title = Title, Year = Year, Isrc = Isrc };
}
