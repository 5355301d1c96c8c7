/*
 * Code-behind for the game page, which holds the state of a screen flow running from Sources
 * through Modes, Scanner, Lookup and Player. On start it registers a location-changing handler so
 * Back moves one screen back inside the game before it leaves the page, and it listens for the
 * party being collected. A mode passed in the query string skips the source and mode screens and
 * goes straight to scanning. Otherwise the page builds the list of music services, each flagged as
 * installed or not.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.ApplicationModel;
using MudBlazor;
using Torvetia.App.Services;
using Torvetia.App.Services.Ads;
using Torvetia.App.Services.Party;
using Torvetia.App.Services.Playback;
using Torvetia.UI.Models;
using Torvetia.Core.Contracts;

namespace Torvetia.App.Components.Pages;

public partial class Game : IDisposable
{
    /// Game mode picked beforehand and passed in through the query string.
    [SupplyParameterFromQuery(Name = "modes")]
    public int? OpenModes { get; set; }

    private GameScreen _screen = GameScreen.Sources;
    private IReadOnlyList<MusicSourceOption> _sources = [];
    private string? _selectedService;
    private GameMode _mode = GameMode.SimplePlay;
    private int _cardsThisRound;
    private bool _offerResume;
    private bool _navigating;
    private bool _pushedEntry;
    private IDisposable? _backHandler;

    private string? _qr;       // last scanned card code
    private string? _cardLink; // link typed in by hand

    private LookupStep _lookupStep = LookupStep.Looking;
    private CancellationTokenSource? _lookupCts;
    private SongDto? _song;
    private PlaybackLinkDto? _link; // the link the player starts
    private PlayerState _player = PlayerState.Idle;
    private ReportOutcome? _reported;
    private bool _cameraDenied;

    private bool _notOnService;
    private PlaybackLinkDto? _alternative;
    private MusicServiceInfo? _alternativeInfo;

    private bool _askStayInFront;
    private bool _stayInFrontSkipped;
    private bool _waitingForSetting;

    private string _message = "";
    private string? _error;
    /// Cancelled on dispose — a QR scan or lookup arriving after the user
    /// has left must not navigate.
    private readonly CancellationTokenSource _disposed = new();

    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private PartySession Party { get; set; } = null!;
    [Inject] private GameMemory Memory { get; set; } = null!;
    [Inject] private IStayInFront StayInFront { get; set; } = null!;
    [Inject] private IAdService Ads { get; set; } = null!;
    [Inject] private InstalledApps InstalledApps { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private PlaybackService Playback { get; set; } = null!;
    [Inject] private IScannerService Scanner { get; set; } = null!;
    [Inject] private TorvetiaApi Api { get; set; } = null!;
    [Inject] private AppSettings Settings { get; set; } = null!;

    protected override async Task OnInitializedAsync()
    {
        // The registration is kept in a field so it outlives this method, and every navigation
        // away from the page is routed through OnLocationChanging.
        _backHandler = Nav.RegisterLocationChangingHandler(OnLocationChanging);
        // The game behind the dialog can end — the server closing the party.
        Party.Collected += OnCollected;

        // The party dialog sends browsers here with a pick already made.
        if (OpenModes is { } bits)
        {
            // The query integer is cast straight to GameMode. RefreshInstalledAsync never runs on
            // this path, so _sources stays empty, SelectedInfo is null and CurrentServiceName
            // reads "your music".
            _mode = (GameMode)bits;
            await StartScanning();
            return;
        }

        await RefreshInstalledAsync();
    }

    private ValueTask OnLocationChanging(Microsoft.AspNetCore.Components.Routing.LocationChangingContext context)
    {
        // Link clicks report IsNavigationIntercepted and pass through untouched. A true
        // _navigating lets exactly one navigation through, and resetting it means the next Back is
        // handled as a game step again.
        if (_navigating || context.IsNavigationIntercepted)
        {
            _navigating = false;
            return ValueTask.CompletedTask;
        }

        // Back first goes one step back in the game.
        if (StepBack())
        {
            // Navigation is cancelled only when StepBack reports it moved a screen.
            // StateHasChanged is called because this handler does not trigger a re-render on its
            // own. When StepBack returns false, the navigation goes ahead and the page is left.
            context.PreventNavigation();
            StateHasChanged();
        }

        return ValueTask.CompletedTask;
    }

    /// Builds the list of music services, each marked as installed or not.
    private async Task RefreshInstalledAsync()
    {
        // When Party.Info is null, the list is empty and no sources are shown.
        var services = Party.Info?.Services ?? [];

        var options = new List<MusicSourceOption>();
        foreach (var service in services)
        {
            // Each check is awaited in turn, so the options keep the order of the services.
            var installed = await InstalledApps.IsInstalledAsync(service.AndroidScheme);
            options.Add(new MusicSourceOption(service, service.DisplayName, installed));
        }

        // The list is assigned only once it is complete, so the page never sees a partly built
        // list.
        _sources = options;
    }

    /// Opens the store page of a service's app.
    private async Task GetAppAsync(string service)
    {
        // The message is set before the browser opens and stays in place afterwards.
        _message = "Getting it…";
        if (!await InstalledApps.OpenStoreAsync(service))
            _error = "There is no store link for this app.";
    }

    private Task PickModeAsync(GameMode mode)
    {
        _mode = mode;
        return StartScanning();
    }

    private Task CardLinkKeyUp(KeyboardEventArgs e)
    {
        // Every key other than Enter is ignored, so the link is submitted only on Enter.
        if (e.Key != "Enter")
            return Task.CompletedTask;

        return UseCardLinkAsync();
    }

    private Task RetryAsync()
    {
        // Retrying needs a scanned code. With only a typed card link, this does nothing.
        if (_qr is not null)
            return LookupAsync(true);

        return Task.CompletedTask;
    }

    /// Opens the card's own link directly — for music that only exists in
    /// the user's own app.
    private static bool ShowCardLinkInput { get; }

    /// The picked music service, if it is one of the listed sources.
    private MusicServiceInfo? SelectedInfo =>
        _selectedService is null
            ? null
            : _sources.FirstOrDefault(o => o.ServiceKey == _selectedService)?.Service;

    /// How the screens name the music being played.
    private string CurrentServiceName =>
        _mode == GameMode.SimplePlay ? "your music"
        : SelectedInfo is { } info ? $"music on {info.DisplayName}"
        : "your music";

    private enum GameScreen
    {
        Sources,
        Modes,
        Scanner,
        Lookup,
        Player,
        Unknown,
    }

    /// <summary>A music service as the Sources screen lists it. ServiceKey is its contract key.</summary>
    private sealed record MusicSourceOption(MusicServiceInfo Service, string DisplayName, bool Installed)
    {
        public string ServiceKey => Service.Key;
    }

    /// <summary>Where the server's lookup of the card stands.</summary>
    private enum LookupStep { Looking, Resolving, NotFound }

    /// <summary>Where the song's start stands.</summary>
    private enum PlayerState { Idle, Starting, Playing, Failed }

    /// <summary>Shows <paramref name="screen"/>, keeps it and the mode in GameMemory and tells the ads
    /// whether the scan screen is open. A new screen starts without the last one's error.</summary>
    private void SetScreen(GameScreen screen)
    {
        _screen = screen;
        _error = null;
        _message = "";
        Memory.Screen = screen.ToString();
        Memory.Mode = _mode;
        Ads.SetOnScanScreen(screen == GameScreen.Scanner);
    }

    private void PickSource(MusicSourceOption option)
    {
        _selectedService = option.ServiceKey;
        SetScreen(GameScreen.Modes);
    }

    /// <summary>Opens the scanner screen (after an interstitial when one is due) and scans a card.</summary>
    private async Task StartScanning()
    {
        await Ads.ShowInterstitialIfDueAsync();
        SetScreen(GameScreen.Scanner);
        // Once per session; it can wait out the ads' cancellation delay, so the page does not wait.
        _ = Ads.StartAsync(Api, _disposed.Token);
        await ScanAsync();
    }

    /// <summary>Scans a card with the camera and looks it up. A denied camera shows an error and
    /// keeps the scanner screen.</summary>
    private async Task ScanAsync()
    {
        _error = null;
        _cameraDenied = false;
        var outcome = await Scanner.ScanAsync();
        if (_disposed.IsCancellationRequested)
            return;
        if (outcome.Kind == ScanOutcomeKind.PermissionDenied)
        {
            _cameraDenied = true;
            _error = "Camera access is off. Allow it in the app's settings to scan cards.";
        }
        else if (outcome.Kind == ScanOutcomeKind.Scanned)
        {
            _qr = outcome.Value;
            await LookupAsync(false);
        }
    }

    /// <summary>Looks up the scanned code, or else the typed card link, and opens the player once the
    /// server finds the song. A retry keeps showing the resolving step while it asks again.</summary>
    private async Task LookupAsync(bool retry)
    {
        _lookupCts?.Cancel();
        _lookupCts = CancellationTokenSource.CreateLinkedTokenSource(_disposed.Token);
        var ct = _lookupCts.Token;
        SetScreen(GameScreen.Lookup);
        _lookupStep = retry ? LookupStep.Resolving : LookupStep.Looking;

        ScanResponse response;
        try
        {
            response = await Api.LookupAsync(_qr ?? _cardLink ?? "", ct);
        }
        catch (ApiException e)
        {
            _error = e.Message;
            return;
        }
        catch (OperationCanceledException)
        {
            return;
        }

        if (response is not { Status: ScanStatus.Found, Song: { } song })
        {
            _lookupStep = response.Status == ScanStatus.Resolving ? LookupStep.Resolving : LookupStep.NotFound;
            return;
        }

        // The picked service's own link; without a pick, the server's choice. When the song is not
        // on the picked service, the server's best link is offered instead.
        var links = new[] { response.Play }.Concat(response.Alternatives ?? []).OfType<PlaybackLinkDto>().ToList();
        _song = song;
        _link = _selectedService is null ? response.Play : links.FirstOrDefault(l => l.Service == _selectedService);
        _notOnService = _link is null;
        _alternative = _notOnService ? links.FirstOrDefault() : null;
        _alternativeInfo = MusicServices.All.FirstOrDefault(s => s.Key == _alternative?.Service);
        _player = PlayerState.Idle;
        _reported = null;
        _askStayInFront = false;
        SetScreen(GameScreen.Player);
        Ads.SongOpened();
        await PlayAsync();
    }

    /// <summary>Starts _link through PlaybackService, with the answer drawn over the music app. Where
    /// that is supported but not allowed yet, it first asks, until the user plays without it.</summary>
    private async Task PlayAsync()
    {
        if (_song is not { } song || _link is not { } link)
            return;
        _askStayInFront = StayInFront.IsSupported && !StayInFront.IsAllowed && !_stayInFrontSkipped;
        if (_askStayInFront)
            return;

        _player = PlayerState.Starting;
        PlaybackStart? start = null;
        await StayInFront.OpenCoveredAsync(link.Service,
            async () => (start = await Playback.StartAsync(song, link, _disposed.Token)).Started, _disposed.Token);
        _player = start is { Started: true } ? PlayerState.Playing : PlayerState.Failed;
        _message = start?.SetupNote ?? "";
        _error = start?.Error;
    }

    private void OpenStayInFrontSetting()
    {
        StayInFront.OpenSetting();
        _waitingForSetting = true;
    }

    private Task PlayWithoutStayInFrontAsync()
    {
        _stayInFrontSkipped = true;
        return PlayAsync();
    }

    /// <summary>Reports the card as the wrong song and shows the server's outcome.</summary>
    private async Task ReportWrongSongAsync()
    {
        try
        {
            _reported = (await Playback.ReportWrongSongAsync(_qr, _disposed.Token)).Outcome;
        }
        catch (ApiException e)
        {
            _error = e.Message;
        }
    }

    /// <summary>Looks up the link typed into the card-link input, as no scanned code.</summary>
    private Task UseCardLinkAsync()
    {
        if (string.IsNullOrWhiteSpace(_cardLink))
            return Task.CompletedTask;
        _qr = null;
        return LookupAsync(false);
    }

    /// <summary>Moves one screen back. False on the first screen, where Back leaves the page.</summary>
    private bool StepBack()
    {
        switch (_screen)
        {
            case GameScreen.Lookup or GameScreen.Player:
                _lookupCts?.Cancel();
                _ = Playback.StopAsync();
                StayInFront.Uncover();
                SetScreen(GameScreen.Scanner);
                return true;
            case GameScreen.Scanner:
                SetScreen(GameScreen.Modes);
                return true;
            case GameScreen.Modes:
                SetScreen(GameScreen.Sources);
                return true;
            default:
                return false;
        }
    }

    /// <summary>The party was put away: the game starts again from its first screen.</summary>
    private void OnCollected(object? sender, EventArgs e) => _ = InvokeAsync(async () =>
    {
        _lookupCts?.Cancel();
        SetScreen(GameScreen.Sources);
        await RefreshInstalledAsync();
        StateHasChanged();
    });

    public void Dispose()
    {
        _disposed.Cancel();
        _lookupCts?.Cancel();
        _backHandler?.Dispose();
        Party.Collected -= OnCollected;
        Ads.SetOnScanScreen(false);
    }
}
