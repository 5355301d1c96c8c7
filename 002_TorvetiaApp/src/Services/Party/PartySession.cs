/*
 * Runs one party game and keeps its deck fed from the server. StartAsync builds a PartyGame and
 * fetches the first page, and only after that does it make this game the current one. TopUpAsync
 * refills the bag between turns. Every fetch excludes the tracks already played, so no card
 * repeats within a session. PlayerRoster stores player photos as small JPEG files, and SavedPlayer
 * and SavedPartySettings carry what is kept between games.
 */
using MudBlazor;
using Torvetia.Core.Contracts;
using Torvetia.Core.Party;

namespace Torvetia.App.Services.Party;

/// <summary>
/// Drives a party game. The card stream is paged, so we keep a bag of unplayed cards
/// topped up ahead of play and never show the same card twice in a session.
/// </summary>
public sealed class PartySession
{
    private TorvetiaApi _api;
    private DeckQuery _query = null!;
    /// <summary>
    /// Sent with every deck request so that successive pages come from one shuffle; _seedsLeft
    /// counts how long the seed is kept before it is replaced.
    /// </summary>
    private int _seed;
    private int _seedsLeft;

    public PartyGame Game { get; private set; } = new();

    public bool Exhausted { get; private set; }

    public async Task<string> StartAsync(PartyMode mode, IReadOnlyList<PartyPlayer> players,
        DeckQuery query, int targetCards, int lives, CancellationToken ct)
    {
        _query = query;
        _seed = Random.Shared.Next();
        _seedsLeft = GameSpec.For(mode).MinSeeds;
        var game = PartyGame.Start(mode, players, targetCards, lives);
        Exhausted = false;
        OutOfCards = false;

        await FetchAsync(game, ct);
        // Game changes only after the first fetch succeeds, so an exception leaves the previous
        // game as Game.
        Game = game;
        return game.StartTurn();
    }

    private async Task FetchAsync(PartyGame game, CancellationToken ct)
    {
        // The comma-joined ids of every played track go out as Exclude, which keeps pages from
        // repeating cards; the page size is the mode's TopUpLimit.
        var response = await _api.PartyDeckAsync(_query with
        {
            Exclude = string.Join(',', game.PlayedTrackIds),
            Limit = game.Spec.TopUpLimit, Seed = _seed
        }, ct);

        // The count is checked before it drops and the new seed applies to the next request. With
        // MinSeeds of 2, the first three requests share the starting seed, and every request from
        // the fourth on gets a fresh one.
        if (_seedsLeft-- <= 0)
            _seed = Random.Shared.Next();

        // Exhausted is only ever switched on here and stays set until the next StartAsync, which
        // stops further top-ups.
        if (response.Exhausted)
            Exhausted = true;

        game.AddCards(response.Items.Select(DeckProvider.ToCard));
    }

    /// <summary>
    /// Whether the band the deck draws from has run out. A party stops here, so this is true when
    /// the band is run out — not when one chart's segment is empty, since a deck mixes several charts.
    /// A deck that truly holds fewer rows than its limit already reports exhausted itself.
    /// </summary>
    public bool OutOfCards { get; set; }

    /// Keeps the bag topped up between turns. Cheap when there's plenty left.
    public async Task TopUpAsync(CancellationToken ct)
    {
        // A request is made only when fewer than three cards remain and the server has not
        // reported the deck exhausted.
        if (Game.Bag.Count >= 3 || Exhausted)
            return;

        await FetchAsync(Game, ct);
    }

    public bool InProgress => !Game.IsOver;

    public bool Paused { get; set; }
}

public sealed record SavedPlayer(string Id, string Name, string? PhotoFile);

/// <summary>Last setup's choices — what the Solo (more cards?) and Couple (keep going) screens reuse.</summary>
public sealed record SavedPartySettings
{
    public int? FromYear { get; init; }
    public int? ToYear { get; init; }
    public IReadOnlyList<string>? Genres { get; init; }
    public int TargetCards { get; init; }
    public int SoloMistakes { get; init; }
}

/// <summary>
/// Keeps the players between games. A photo is taken once and follows its player on every game,
/// so a group doesn't have to be photographed again for each mode.
/// </summary>
public sealed class PlayerRoster
{
    private IPreferences _prefs;
    private const string PlayersKey = "party.players";
    private const string SoloKey = "party.solo";
    private const string SettingsKey = "party.settings.v2";
    private const int PhotoSize = 320;

    public static SavedPartySettings Defaults { get; } = new()
    {
        TargetCards = PartyDefaults.TargetCards,
        SoloMistakes = PartyDefaults.SoloMistakes
    };

    private static string PhotoFolder => Path.Combine(FileSystem.AppDataDirectory, "player-photos");

    private readonly Dictionary<string, string?> _photoUrls = new();

    public async Task<string?> AddPhotoAsync(bool camera)
    {
        // Uses a camera capture or the first picked photo; a cancelled pick gives null, and no
        // file is written.
        var file = camera
            ? await MediaPicker.Default.CapturePhotoAsync()
            : (await MediaPicker.Default.PickPhotosAsync())?.FirstOrDefault();

        if (file is null)
            return null;

        // Phone photos are large. Only one small picture is needed, so it is downsized before it is stored.
        var name = $"{Guid.NewGuid():N}.jpg";
        using (var source = await file.OpenReadAsync())
        using (var image = global::Microsoft.Maui.Graphics.Platform.PlatformImage.FromStream(source)!)
        {
            // The scale never exceeds 1, so small pictures are not enlarged. A 4000×3000 photo
            // gets 320/4000 = 0.08 and becomes 320×240, while a 200×100 photo keeps its size.
            var scale = Math.Min(1f, (float)PhotoSize / Math.Max(image.Width, image.Height));
            using var smaller = image.Resize((int)(image.Width * scale), (int)(image.Height * scale))!;
            await using var output = File.Create(Path.Combine(PhotoFolder, name));
            await smaller.SaveAsync(output, global::Microsoft.Maui.Graphics.ImageFormat.Jpeg);
        }

        // Only the file name is returned, not the full path; the file itself sits in PhotoFolder.
        return name;
    }
}
