/*
 * Runs one party game and keeps its deck fed from the server. StartAsync builds a PartyGame and
 * fetches the first page, and only after that does it make this game the current one. TopUpAsync
 * refills the bag between turns. Every fetch excludes the tracks already played, so no card
 * repeats within a session. Between the fetches, the session plays the turns: the card drawn for
 * the turn, its snippet, the visible swap, the once-per-turn "wrong song" redraw, the verdict.
 * PlayerRoster stores player photos as small JPEG files, and SavedPlayer and SavedPartySettings
 * carry what is kept between games.
 */
using MudBlazor;
using Torvetia.App.Services.Playback;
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
    /// <summary>The turn's card: drawn, and not judged or skipped yet.</summary>
    private PartyCard? _current;
    /// <summary>The snippet whose end WaitPlaybackAsync reports.</summary>
    private PlaybackSnippet? _snippet;
    /// <summary>Whether the turn's "wrong song" redraw is spent.</summary>
    private bool _redrawn;

    public PartySession(TorvetiaApi api)
    {
        _api = api;
        Info = new PartyInfo(MusicServices.All);
    }

    /// <summary>What the game page reads of the party: the services a party can play on.</summary>
    public PartyInfo? Info { get; }

    /// <summary>Raised when the party is put away (ResetToSetup).</summary>
    public event EventHandler? Collected;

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
        EndTurn();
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

    /// <summary>How many cards this game has drawn: the counter the next card gets.</summary>
    public int CurrentCardCount => Game.Drawn.Count;

    /// <summary>The turn's card, until its verdict or a skip.</summary>
    public DeckCardDto? CurrentCard => _current?.Song;

    /// <summary>The card this game drew at <paramref name="counter"/>.</summary>
    public DeckCardDto Card(int counter) => Game.Drawn[counter].Song;

    /// <summary>
    /// Draws the turn's card. Nothing is drawn once the game is over or its deck ran out. An empty
    /// bag gives NoMatching when the game never drew a card and Exhausted otherwise; when the
    /// server had no card left either, the deck has run out.
    /// </summary>
    public PlayOutcome PickPlay()
    {
        if (Game.IsOver || OutOfCards)
            return PlayOutcome.RoundOver;
        if (Game.Bag.Count == 0)
        {
            OutOfCards = Exhausted;
            return CurrentCardCount == 0 ? PlayOutcome.NoMatching : PlayOutcome.Exhausted;
        }
        TurnCardCounter = CurrentCardCount;
        RedrawReplacedCard = false;
        _current = Game.Draw();
        return PlayOutcome.Playable;
    }

    /// <summary>
    /// The snippet's outcome once it ends. A snippet that a swap or a redraw replaced, or that was
    /// stopped while its turn goes on (to replay the turn's card), never reports: the snippet that
    /// took its place does.
    /// </summary>
    public async Task<PlaybackOutcome> WaitPlaybackAsync(PlaybackSnippet snippet)
    {
        _snippet = snippet;
        var outcome = await snippet.Ended;
        if (snippet != _snippet || outcome == PlaybackOutcome.Stopped && IsTurnActive())
            await new TaskCompletionSource().Task;
        return outcome;
    }

    /// <summary>Leaves the turn's card with no verdict and tops the bag up for the next pick.</summary>
    public async Task SkipCardAsync()
    {
        _current = null;
        await TryTopUpAsync(CancellationToken.None);
    }

    /// <summary>The visible swap: the turn's card gives way to the next one of the bag.</summary>
    public async Task<PlayOutcome> SwapCurrentCardAsync()
    {
        await TryTopUpAsync(CancellationToken.None);
        return PickPlay();
    }

    /// <summary>Whether a card is out and waits for its verdict.</summary>
    public bool IsTurnActive() => _current is not null && !Game.IsOver;

    /// <summary>Whether the redraw gets a new card; with the bag empty, the turn's card plays again.</summary>
    public bool RedrawGetsNewCard => Game.Bag.Count > 0;

    /// <summary>Whether "wrong song, pick me another" can still redraw: once per turn.</summary>
    public bool CanRedraw => IsTurnActive() && !_redrawn;

    /// <summary>
    /// Spends the turn's redraw: the turn's own card gives way to the next card of the bag, which
    /// becomes the turn's card. With the bag empty, the turn's card stays.
    /// </summary>
    public DeckCardDto Redraw()
    {
        _redrawn = true;
        if (!RedrawGetsNewCard)
            return CurrentCard!;
        _current = Game.Draw();
        RedrawReplacedCard = true;
        return _current.Song;
    }

    /// <summary>The counter of the turn's own card, the one it drew before any redraw.</summary>
    public int? TurnCardCounter { get; private set; }

    public bool HasTurnCard => TurnCardCounter is not null;

    /// <summary>Whether the redraw replaced the turn's own card.</summary>
    public bool RedrawReplacedCard { get; private set; }

    /// <summary>Undoes the redraw: the turn's own card is the turn's card again.</summary>
    public void UndoRedraw()
    {
        _current = Game.Drawn[TurnCardCounter!.Value];
        RedrawReplacedCard = false;
    }

    /// <summary>
    /// The verdict on the turn's card: a right guess gives the player the card, a wrong one costs
    /// a mistake. Unless that ends the game, the next player's turn starts and the bag is topped up.
    /// </summary>
    public async Task JudgeAsync(bool correct, CancellationToken ct)
    {
        Game.Judge(_current!, correct);
        EndTurn();
        if (Game.IsOver)
            return;
        Game.StartTurn();
        await TryTopUpAsync(ct);
    }

    /// <summary>Puts the party away: no game and no turn left; Collected tells the pages.</summary>
    public void ResetToSetup()
    {
        Game = new();
        EndTurn();
        Exhausted = OutOfCards = false;
        Collected?.Invoke(this, EventArgs.Empty);
    }

    private void EndTurn()
    {
        _current = null;
        TurnCardCounter = null;
        RedrawReplacedCard = _redrawn = false;
    }

    /// <summary>
    /// TopUpAsync, where a failed or cancelled request leaves the bag as it is: the next pick tells.
    /// </summary>
    private async Task TryTopUpAsync(CancellationToken ct)
    {
        try { await TopUpAsync(ct); }
        catch (Exception e) when (e is ApiException or OperationCanceledException) { }
    }
}

/// <summary>The party as the game page sees it: the music services a party can play on.</summary>
public sealed record PartyInfo(IReadOnlyList<MusicServiceInfo> Services);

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
    /// <summary>The songs whose reference photo the server asked this device for.</summary>
    private readonly HashSet<Guid> _uploads = [];

    public PlayerRoster(IPreferences prefs)
    {
        _prefs = prefs;
        Directory.CreateDirectory(PhotoFolder);
    }

    /// <summary>Forgets what a visit of the setup screen kept: the photos' addresses and the claimed uploads.</summary>
    public void Clear()
    {
        _photoUrls.Clear();
        _uploads.Clear();
    }

    /// <summary>Records that the server asked this device for the song's reference photo.</summary>
    public void ClaimUpload(Guid masterSongId) => _uploads.Add(masterSongId);

    public bool UploadClaimed(Guid masterSongId) => _uploads.Contains(masterSongId);

    /// <summary>A stored photo as a data: address the web view can show; null when its file is gone.</summary>
    public string? PhotoUrl(string file)
    {
        var path = Path.Combine(PhotoFolder, file);
        return _photoUrls.TryGetValue(file, out var url) ? url
            : _photoUrls[file] = File.Exists(path) ? "data:image/jpeg;base64," + Convert.ToBase64String(File.ReadAllBytes(path)) : null;
    }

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
