/*
 * Runs the party game from setup to victory screen. LoadOptionsAsync fetches the server's
 * libraries and modes into _setup, and CountAsync keeps a live count of matching cards. StartAsync
 * starts the Session and shows the pass screen; once the phone is passed, PlayTurnAsync has
 * StartTurnAsync ask the Session for a play, PlayCardAsync plays the snippet, and a snippet that
 * can't play auto-skips to the next card. VerdictAsync judges the revealed card and passes the
 * phone on, or ends the game on the victory screen. The
 * page's state lives in the fields _screen, _stage, _overview, _confirmQuit and _busy, which the
 * swap, wrong-song and back-navigation handlers check before acting. LoadOptionsAsync must finish
 * before a game starts, because the start reads the selection it seeds.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;
using Torvetia.App.Services;
using Torvetia.App.Services.Ads;
using Torvetia.App.Services.Party;
using Torvetia.App.Services.Playback;
using Torvetia.Core.Contracts;
using Torvetia.Core.Party;
using Torvetia.UI.Models;
using MudBlazor;

namespace Torvetia.App.Components.Pages;

/// <summary>
/// The Hot Seat — the game end-to-end. Setup (modes + tuning + players), then the
/// pass-around turn loop: draw a card → hear a snippet → round tallies → overall
/// winner → play again or pick another mode.
///
/// A turn that can't play quietly advances the pass (deck exhausted, no matching
/// songs ...). Nothing loud, nothing modal.
/// </summary>
[Route("/party/{ModeName}")]
public partial class PartyPage : ComponentBase, IDisposable
{

    /// <summary>
    /// Route value that Mode, Solo and NextLabel are computed from on every read, so they follow
    /// the current route.
    /// </summary>
    [Parameter] public string ModeName { get; set; } = "";

    [Inject] private GameMemory Memory { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IStayInFront StayInFront { get; set; } = default!;
    [Inject] private IAdService Ads { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private PlayerRoster Roster { get; set; } = default!;
    [Inject] private PartySession Session { get; set; } = default!;
    [Inject] private PlaybackService Playback { get; set; } = default!;
    [Inject] private TorvetiaApi Api { get; set; } = default!;

    private PartyMode Mode => PartyModes.ByRoute(ModeName);
    private bool Solo => PartyModes.IsSolo(ModeName);
    /// <summary>
    /// Only meaningful after Session.Start has run; the ! silences the null check but does not
    /// guarantee a value.
    /// </summary>
    private PartyGame Game => Session.Game!;

    /// <summary>The setup screen's server.</summary>
    private string ServiceName => _setup.ServiceName;
    /// <summary>
    /// Picks the label key from the screen and mode: the Over screen gives party.next-players, a
    /// solo route gives party.next-try, and anything else gives party.next-pass.
    /// </summary>
    private string NextLabel => _screen == PartyScreen.Over ? "party.next-players"
                                : PartyModes.IsSolo(ModeName) ? "party.next-try"
                                                              : "party.next-pass";

    /// <summary>
    /// StartAsync sets this to Pass; NextAsync and a stopped snippet put it back to Setup.
    /// </summary>
    private PartyScreen _screen = PartyScreen.Setup;
    private readonly PartySetupModel _setup = new PartySetupModel();
    /// <summary>
    /// Null until LoadOptionsAsync succeeds; when it fails, _optionsError holds the exception
    /// message instead.
    /// </summary>
    private DeckOptionsResponse _options;
    private string _optionsError;
    /// <summary>
    /// Null while a search waits out its pause or when the count request failed.
    /// </summary>
    private int? _matching;
    /// <summary>
    /// Set by StartAsync and SwapCardAsync; SwapCardAsync and WrongSongAsync return early while it
    /// is set.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Belongs to the newest count request; each new CountAsync cancels the previous one through
    /// it.
    /// </summary>
    private CancellationTokenSource _countCts;
    /// <summary>
    /// Moves Picking → Playing → Played during a turn, and goes to Inactive when the overview takes
    /// over.
    /// </summary>
    private TurnStage _stage;
    private int? _slot;
    /// <summary>
    /// Consecutive auto-skips in StartTurnAsync and AutoSkipAsync; once it passes 5 the turn gives
    /// up and shows the overview.
    /// </summary>
    private int _autoSkips;
    /// <summary>
    /// Back navigation closes these two overlays first: the overview, then the quit prompt.
    /// </summary>
    private bool _overview;
    private bool _confirmQuit;
    /// <summary>
    /// Set just before the page navigates itself away, so OnLocationChanging lets that navigation
    /// through.
    /// </summary>
    private bool _leaving;
    private IDisposable _backHandler;
    private readonly CancellationTokenSource _turnCts = new();
    /// <summary>Set by the turn screen's Reveal once the snippet has played; the verdict clears it.</summary>
    private bool _revealed;
    private readonly CancellationTokenSource _disposed = new();

    // ===================== lifecycle =====================

    protected override async Task OnInitializedAsync()
    {
        _backHandler = Nav.RegisterLocationChangingHandler(OnLocationChanging);
        // The setup screen is shared with other modes — reset our own roster copy
        // (its rows hold per-game state).
        Roster.Clear();

        // A launch handed over from another screen may belong to the other folder:
        // hop to the right folder's setup, whose new page loads the options and applies it.
        if (PartyModes.PendingLaunch is { } launch
            && PartyModes.IsSolo(launch.ModeName) != Solo)
        {
            Nav.NavigateTo(TorvetiaApi.LocalFolder + "/party/" + launch.ModeName, replace: true);
            return;
        }
        // Must run before the pending launch is applied, because the launch copies _options into
        // the setup.
        await LoadOptionsAsync();
        if (PartyModes.PendingLaunch is { } pending)
        {
            // Cleared at once so the same launch is not applied again on a later visit.
            PartyModes.PendingLaunch = null;
            // Without the server's options there is nothing to apply it to: the setup screen shows
            // the failure.
            if (_options is null) return;
            _setup.Options = _options;
            // The launch replaces the seeded selection: one preset mode and its own card limit.
            _setup.SelectedModes.Clear();
            _setup.SelectedModes.Add(pending.Preset);
            _setup.PointLimit = pending.CardLimit;
            _setup.Libraries.Clear();
            _setup.Libraries.UnionWith(_options.Libraries); // a handed-over game = everything the server plays
            // Named players are added after any blank rows LoadOptionsAsync already seeded, each
            // with a new Guid; solo plays its first row only, so there they take the blank row's place.
            if (pending.Players is { Count: > 0 } players)
            {
                if (Solo) _setup.Players.Clear();
                foreach (var (name, photo) in players)
                    _setup.Players.Add(new SetupPlayer(Guid.NewGuid(), name, photo));
            }
            // Starts the game at once, skipping the setup screen.
            await StartAsync();
        }
    }

    /// <summary>
    /// Copies the current libraries and modes into new lists on each read.
    /// </summary>
    private DeckQuery Query => new(_setup.Libraries.ToList(), _setup.SelectedModes.ToList()) { Search = _setup.SearchText };

    /// <summary>
    /// On failure it records the message and returns, leaving the selection untouched and making no
    /// count request.
    /// </summary>
    private async Task LoadOptionsAsync()
    {
        try
        {
            _options = await Api.DeckClient.OptionsAsync();
            _optionsError = null;
        }
        catch (Exception e)
        {
            _optionsError = e.Message;
            return;
        }

        // Seed the selection: everything on, at least 3 players.
        _setup.Options = _options;
        // Cleared before refilling so a reload from NextAsync does not pile up duplicates.
        _setup.Libraries.Clear();
        foreach (var l in _options.Libraries) _setup.Libraries.Add(l);
        _setup.SelectedModes.Clear();
        foreach (var m in _options.Modes) _setup.SelectedModes.Add(m);
        // Party mode pads the roster to three rows: with one player, two blank rows are added.
        // Solo pads it to its one row.
        while (_setup.Players.Count < (Solo ? 1 : 3)) _setup.Players.Add(new SetupPlayer(Guid.NewGuid(), null));

        await CountAsync();
    }

    private async Task SetupChangedAsync()
    {
        await CountAsync();
    }

    /// <summary>A library's or a mode's check box: the selection changes, and the count follows.</summary>
    private Task ToggleAsync(HashSet<string> set, string item, bool on)
    {
        if (on) set.Add(item); else set.Remove(item);
        return SetupChangedAsync();
    }

    /// <summary>Live count of cards matching the current setup.</summary>
    private async Task CountAsync()
    {
        // Cancels any count still running so only the newest request can write _matching.
        _countCts?.Cancel();
        _countCts = new CancellationTokenSource();
        // Kept in a local because _countCts may be replaced by a newer call while this one awaits.
        var cts = _countCts;

        // A search counts on the server only once typing pauses briefly.
        if (!Solo && _setup.SearchText.Length >= 2)
        {
            // Clears the stale number while the user is still typing.
            _matching = null;
            // Waits 250 ms; if a newer call cancels the token first, this call returns without
            // touching any state.
            try { await Task.Delay(250, cts.Token); } catch (OperationCanceledException) { return; }
        }
        int? result;
        // Any failure, including cancellation, becomes a null count.
        try { result = await Api.DeckClient.CountAsync(Query, cts.Token); }
        catch (Exception) { result = null; }
        // Drops the result if it was cancelled or a newer call has replaced _countCts.
        if (cts.Token.IsCancellationRequested || cts != _countCts) return;
        _matching = result;
        // InvokeAsync hands the re-render to the component's dispatcher.
        InvokeAsync(StateHasChanged);
    }

    // ===================== photo scan (solo camera start) =====================

    /// <summary>
    /// A CD scanned on the setup screen (solo): find the server's exact printing
    /// and (when asked) bank the photo as a reference.
    /// </summary>
    private async Task PhotoAsync((SetupPlayer Player, bool Enroll) request)
    {
        var (player, enroll) = request;
        // Marks the row as working; the finally block always clears it and re-renders.
        player.Busy = true;
        try
        {
            var photo = await player.ReadPhotoAsync();
            // No readable photo ends the scan with the same error message as a thrown exception.
            if (photo is null)
            {
                Notify("camera.something-wrong", Severity.Error);
                return;
            }
            var scan = await Api.DeckClient.ScanAsync(photo.Contents, photo.FileName, photo.ContentType);
            // Only a Locked decision binds the scan to the player; any other decision only shows a
            // message.
            if (scan.Decision == ScanDecision.Locked)
            {
                player.LockScan(scan);
                Notify("display." + NoticeText(scan.Title), Severity.Success);   // the locked song's name
                // The enrolment is not awaited, and its result or failure is never observed here.
                if (enroll)
                    // fire-and-forget: a slow connection must never stall the start flow below.
                    _ = Task.Run(() => Api.DeckClient.EnrollAsync(
                        photo.Contents, photo.FileName, photo.ContentType, scan.MasterSongId));
                if (scan.UploadPerformance) Roster.ClaimUpload(scan.MasterSongId);
            }
            else
            {
                // Maps the decision to a message: NotInCollection and Ambiguous have their own
                // keys, and any other decision shows camera.unrecognized.
                Notify(scan.Decision == ScanDecision.NotInCollection ? "camera.not-in-collection"
                       : scan.Decision == ScanDecision.Ambiguous ? "camera.ambiguous" : "camera.unrecognized",
                    Severity.Error);
            }
        }
        catch (Exception)
        {
            Notify("camera.something-wrong", Severity.Error);
        }
        finally
        {
            player.Busy = false;
            StateHasChanged();
        }
    }

    // ===================== start the game =====================

    private async Task StartAsync()
    {
        // The finally block clears _busy even if Session.StartAsync throws; a failed start stays
        // on the setup screen with a notice.
        _busy = true;
        try
        {
            // Earlier attempts that never reached a screen may have left an engine
            // running — start from silence.
            await Playback.StopAsync();
            // Solo games play one player with the mistakes allowed, while party games take every
            // player row and no mistake limit.
            if (Solo) await Session.StartAsync(Mode, [_setup.Players[0].ToPlayer(0)], Query,
                _setup.PointLimit, _setup.Mistakes, _disposed.Token);
            else await Session.StartAsync(Mode, _setup.Players.Select((p, i) => p.ToPlayer(i)).ToList(), Query,
                _setup.PointLimit, 0, _disposed.Token);
            // The pass screen waits for the player: PlayTurnAsync picks the first turn.
            _screen = PartyScreen.Pass;
        }
        catch (ApiException) { Notify("party.start-failed", Severity.Error); }
        finally { _busy = false; }
    }

    // ===================== the turn loop =====================

    /// <summary>
    /// Run one leg of the game: ask the engine for a play, hand it to the turn
    /// screen; if nothing playable comes back, auto-skip and ask again. A bounded
    /// number of consecutive skips falls back to the overview so the game always
    /// makes progress even in a pathological state.
    /// </summary>
    private async Task StartTurnAsync()
    {
        // Each call resets the stage before picking; the skip streak runs on through the calls
        // that AutoSkipAsync makes, until a card plays through.
        _stage = TurnStage.Picking;
        while (true)
        {
            // Read before PickPlay, so a count of 0 marks the state before this draw.
            var count = Session.CurrentCardCount;
            string skipMessage;
            switch (Session.PickPlay())
            {
                case PlayOutcome.Playable:
                    await PlayCardAsync(Session.CurrentCard!);
                    return;
                // A finished round opens the overview and ends the turn loop.
                case PlayOutcome.RoundOver:
                    _overview = true;
                    _stage = TurnStage.Inactive;
                    return;
                case PlayOutcome.NoMatching: skipMessage = "party.skip.no-match"; break;
                // Exhausted and any other unlisted outcome fall into this branch.
                default: skipMessage = "party.skip.could-not-draw"; break; // Exhausted
            }
            // The skip announces itself: a flavor line leads in on the first pass. The loop draws
            // again itself, so the skip does not start a turn of its own.
            Notify(count == 0 ? PartyModes.PickFlavor(skipMessage) : skipMessage);
            await Session.SkipCardAsync();
            // A sixth consecutive skip stops the loop and shows the overview, so the skipping
            // cannot go on without end.
            if (++_autoSkips > 5)
            {
                _overview = true;
                _stage = TurnStage.Inactive;
                return;
            }
        }
    }

    /// <summary>Hear the picked card, then wait for the playing pass.</summary>
    private async Task PlayCardAsync(DeckCardDto card)
    {
        _stage = TurnStage.Playing;

        // The snippet length is multiplied by 1000 before playback, so a SnippetSeconds of 20 passes
        // 20000.
        var session = Playback.StartSnippet(
            Api.DeckClient.AudioUrl(card.MasterSongId, card.CdId), _setup.SnippetSeconds * 1000);

        // Waits for the snippet to finish, fail or be stopped; the outcome decides the next step.
        switch (await Session.WaitPlaybackAsync(session))
        {
            case PlaybackOutcome.Finished:
                _autoSkips = 0; // a live turn resets the streak
                _slot = 1000;
                _stage = TurnStage.Played;
                break;
            // A failed snippet shows a notice, then auto-skips with a flavored line that matches
            // the cause: not music, or can't play.
            case PlaybackOutcome.Error:
                // A song that won't play is a dead end, not a "guess". When the file
                // is not music (podcasts/audiobooks), say so.
                if (session.Status ==
                    PlaybackService.ErrorNotMusicStatus)
                    Notify("party.not-music");
                else
                    Notify("party.snippet.error");
                await AutoSkipAsync(PartyModes.PickFlavor(
                    session.Status == PlaybackService.ErrorNotMusicStatus
                        ? "party.skip.not-music" : "party.skip.cant-play"));
                break;
            // A stop returns to setup at once, with no further state change or re-render here.
            default: // Stopped — the screen was pulled away (the music already stopped)
                _screen = PartyScreen.Setup;
                return;
        }
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Quietly leave a card with no verdict (nothing could play / no match).</summary>
    private async Task AutoSkipAsync(string message)
    {
        // Announces the skip, then calls StartTurnAsync again, so the two methods recurse until a
        // card plays or the streak passes 5 and the overview shows.
        Notify(message);
        await Session.SkipCardAsync();
        if (++_autoSkips > 5)
        {
            _overview = true;
            _stage = TurnStage.Inactive;
            return;
        }
        await StartTurnAsync();
    }

    /// <summary>
    /// The same skip as AutoSkipAsync, but without a notice.
    /// </summary>
    private async Task SkipAsync()
    {
        await Session.SkipCardAsync();
        await StartTurnAsync();
    }

    // ===================== swap =====================

    /// <summary>
    /// Use the visible swap: the playing card is replaced by a fresh draw.
    /// Dead slots pass quietly.
    /// </summary>
    private async Task SwapCardAsync()
    {
        // Acts only on the turn screen while a card is playing and nothing else is running.
        if (_screen != PartyScreen.Turn || _stage != TurnStage.Playing || _busy) return;
        _busy = true;
        try
        {
            switch (await Session.SwapCurrentCardAsync())
            {
                case PlayOutcome.Playable:
                    await PlayCardAsync(Session.CurrentCard!);
                    break;
                case PlayOutcome.RoundOver:
                    _overview = true;
                    _stage = TurnStage.Inactive;
                    break;
                // When no replacement is found, only a notice is shown and the stage stays
                // Playing.
                case PlayOutcome.NoMatching:
                    Notify("swap.skipped.no-match");
                    break;
                default: // Exhausted
                    Notify("swap.skipped.no-card");
                    break;
            }
        }
        finally { _busy = false; }
    }

    // In-app back navigation: first closes the overview or the quit prompt, and
    // asks before leaving a live game.
    private ValueTask OnLocationChanging(LocationChangingContext context)
    {
        // Lets the page's own departures and intercepted links through untouched.
        if (_leaving || context.IsNavigationIntercepted) return ValueTask.CompletedTask;
        // Each back press undoes one thing, in this order: close the overview, close the quit
        // prompt, or ask before leaving a live game. Anything else navigates normally.
        if (_overview) { _overview = false; }
        else if (_confirmQuit) { _confirmQuit = false; }
        else if (_screen is PartyScreen.Pass or PartyScreen.Turn) { _confirmQuit = true; }
        else { return ValueTask.CompletedTask; }
        context.PreventNavigation();
        StateHasChanged();
        return ValueTask.CompletedTask;
    }

    private Task BackToModesAsync()
    {
        // Set before navigating so OnLocationChanging does not block this navigation.
        _leaving = true;
        _backHandler?.Dispose();
        // From the victory screen the page goes home; from anywhere else it goes to the local
        // folder.
        Nav.NavigateTo(_screen == PartyScreen.Over ? "/" : TorvetiaApi.LocalFolder);
        return Task.CompletedTask;
    }

    /// <summary>The top-bar back arrow: one step back through the party's own pages,
    /// and leaving only through the confirm dialog once the game is live.</summary>
    private async Task PauseAsync()
    {
        // Open overlays close first, one per press, before any navigation.
        if (_overview) { _overview = false; StateHasChanged(); return; }
        if (_confirmQuit) { _confirmQuit = false; StateHasChanged(); return; }
        // Releases the foreground hold before the page leaves or asks to quit.
        await StayInFront.ReleaseForegroundAsync();
        if (_screen == PartyScreen.Over) Nav.NavigateTo("/");
        else if (Solo && Session.IsTurnActive()) _confirmQuit = true;   // a soloist has no overview to step back to
        else Nav.NavigateTo(TorvetiaApi.LocalFolder);
        StateHasChanged();
    }

    // ===================== victory =====================

    private async Task PlayAgainAsync()
    {
        // Stops the music, then restarts with the same setup and players.
        await Playback.StopAsync();
        StartFresh();
        await StartAsync();
    }

    /// <summary>A victory leaves no music on: the next game opens in silence.</summary>
    private async Task NextAsync()
    {
        await Playback.StopAsync();
        StartFresh();
        Session.ResetToSetup();
        // Clears the players so LoadOptionsAsync seeds fresh blank rows in party mode.
        _setup.Players.Clear();
        _screen = PartyScreen.Setup;
        await LoadOptionsAsync(); // fresh libraries/counts for the next round
    }

    /// <summary>
    /// "Wrong song, pick me another": the turn's card is redrawn at once while the turn
    /// allows it; outside that window the card is replayed or skipped.
    /// </summary>
    private async Task WrongSongAsync()
    {
        // Does nothing unless a redraw or the turn's own card is available, and never while the quit
        // prompt is open or work is running.
        if (!(Session.CanRedraw || Session.HasTurnCard) || _confirmQuit || _busy) return;
        if (Session.CanRedraw)
        {
            // The message key depends on whether the redraw gets a new card.
            NotifyFlavored(Session.RedrawGetsNewCard ? "redrawn" : "one.per.round");
            await PlayCardAsync(Session.Redraw());
        }
        else
        {
            // After a redraw, the music stops, the redraw is undone and the turn's own card
            // plays again.
            if (Session.HasTurnCard && Session.RedrawReplacedCard)
            {
                await Playback.StopAsync();
                Session.UndoRedraw();
                await PlayCardAsync(Session.Card(Session.TurnCardCounter!.Value));
                return;
            }
            await Playback.StopAsync();
            // Without a redraw, the page replays the turn's own card when there is one and
            // otherwise skips the card.
            if (Session.HasTurnCard && !Session.RedrawReplacedCard)
                await PlayCardAsync(Session.Card(Session.TurnCardCounter!.Value));
            else
                await SkipAsync();
        }
    }

    // ===================== turn, verdict, quit =====================

    /// <summary>The pass screen's button: the player has the phone, and the turn's card plays.</summary>
    private async Task PlayTurnAsync()
    {
        _screen = PartyScreen.Turn;
        await StartTurnAsync();
    }

    /// <summary>
    /// The verdict on the revealed card: the next player's pass follows, or the victory screen
    /// once the game is over.
    /// </summary>
    private async Task VerdictAsync(bool correct)
    {
        _revealed = false;
        await Session.JudgeAsync(correct, _turnCts.Token);
        _screen = Game.IsOver ? PartyScreen.Over : PartyScreen.Pass;
    }

    /// <summary>The quit prompt's Leave: the party is put away, its music stopped, the page left.</summary>
    private async Task QuitAsync()
    {
        Session.ResetToSetup();
        _screen = PartyScreen.Setup;
        await Playback.StopAsync();
        await BackToModesAsync();
    }

    /// <summary>A player's photo; where photos can't be taken (off the phone), a notice says so.</summary>
    private async Task AddPhotoAsync(SetupPlayer player)
    {
        try { player.Photo = await Roster.AddPhotoAsync(camera: true) ?? player.Photo; }
        catch (Exception) { Notify("party.photo-failed", Severity.Error); }
    }

    /// <summary>Clears what one game left on the page: overlays, reveal, stage and skip streak.</summary>
    private void StartFresh()
    {
        _overview = _confirmQuit = _revealed = false;
        _stage = TurnStage.Inactive;
        _autoSkips = 0;
        _slot = null;
    }

    public void Dispose()
    {
        _backHandler?.Dispose();
        _disposed.Cancel();
        _turnCts.Cancel();
        _countCts?.Cancel();
    }

    // ===================== notices =====================

    /// <summary>The English text of every key the page shows; "display." keys show their own rest.</summary>
    private static readonly Dictionary<string, string> Messages = new()
    {
        ["camera.something-wrong"] = "Something went wrong with the photo. Try again.",
        ["camera.not-in-collection"] = "That CD isn't in the collection.",
        ["camera.ambiguous"] = "That cover fits more than one song. Try a closer photo.",
        ["camera.unrecognized"] = "That CD wasn't recognized.",
        ["party.photo-failed"] = "The photo couldn't be taken here.",
        ["party.start-failed"] = "The game couldn't start: the server didn't answer.",
        ["party.skip.no-match"] = "No song matches this setup.",
        ["party.skip.no-match.flavor"] = "Silence! No song matches this setup.",
        ["party.skip.could-not-draw"] = "No card could be drawn.",
        ["party.skip.could-not-draw.flavor"] = "Empty-handed! No card could be drawn.",
        ["party.not-music"] = "That card isn't music.",
        ["party.snippet.error"] = "That song wouldn't play.",
        ["party.skip.not-music.flavor"] = "Talk radio? On to the next card.",
        ["party.skip.cant-play.flavor"] = "Dead air! On to the next card.",
        ["swap.skipped.no-match"] = "No other song matches: the card stays.",
        ["swap.skipped.no-card"] = "No card left to swap in.",
        ["party.wrong-song.redrawn.flavor"] = "Wrong song? Here's another one.",
        ["party.wrong-song.one.per.round.flavor"] = "No other card to draw: here it is again.",
        ["party.next-pass"] = "I have the phone: play",
        ["party.next-try"] = "Next song",
        ["party.next-players"] = "New players",
    };

    private static string Text(string key) => Messages.GetValueOrDefault(key, key);

    private void Notify(string key, Severity severity = Severity.Info) =>
        Snackbar.Add(key.StartsWith("display.") ? key["display.".Length..] : Text(key), severity);

    /// <summary>A "wrong song" notice, led in by a flavor line.</summary>
    private void NotifyFlavored(string key) => Notify(PartyModes.PickFlavor("party.wrong-song." + key));

    /// <summary>A server's text fit for a notice: trimmed, or "?" when there is none.</summary>
    private static string NoticeText(string? text) => string.IsNullOrWhiteSpace(text) ? "?" : text.Trim();

    /// <summary>
    /// The page's screens: Setup and Pass are set by the start and the stops, Turn by the pass
    /// screen's button, Over by the verdict that ends the game.
    /// </summary>
    private enum PartyScreen
    {
        Setup = 0,
        Pass = 1,
        Turn = 2,
        Over = 3,
    }
}
