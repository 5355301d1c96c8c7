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
    private PlayerState _player = PlayerState.Idle;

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
        await Browser.OpenAsync(InstalledApps.AppStoreLink(service));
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
            : _sources.FirstOrDefault(o => o.ServiceDomain == _selectedService)?.Service;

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
}
