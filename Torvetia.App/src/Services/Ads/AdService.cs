using System.Text.Json;
using Torvetia.Core.Ads;

namespace Torvetia.App.Services.Ads;

/// <summary>Google's published test units, used in debug builds.</summary>
public static class AdMobTestUnits
{
    public const string Banner = "ca-app-pub-3940256099942544/2435281174";
    public const string Interstitial = "ca-app-pub-3940256099942544/4411468910";
}

public static class AdUnits
{
#if DEBUG
    public static string Banner => AdMobTestUnits.Banner;
    public static string Interstitial => AdMobTestUnits.Interstitial;
#else
    public static string Banner => "YOUR_ADMOB_BANNER_UNIT_ID";
    public static string Interstitial => "YOUR_ADMOB_INTERSTITIAL_UNIT_ID";
#endif
}

/// <summary>
/// Owns banners, the cancellation delay, interstitial presentation and the AdMob consent flow.
/// </summary>
public interface IAdService
{
    bool Supported { get; }
    AdSettings Settings { get; }

    bool BannerVisible { get; }
    event EventHandler? BannerChanged;

    /// Starts consent and loads remote settings; waits out the cancellation delay if the settings
    /// ask for one. Called once per session — the first scan screen.
    Task StartAsync(TorvetiaApi api, CancellationToken ct);

    /// The banner only shows while the scan screen is open.
    void SetOnScanScreen(bool onScanScreen);

    /// A song detail screen was opened (QR, link or shared URL), showing its external links.
    void SongOpened();

    /// Call on navigation to a scanner screen. Caps ad density without punishing single scans.
    Task ShowInterstitialIfDueAsync();

    bool PrivacyOptionsRequired { get; }
    void ShowPrivacyOptions();
}

public abstract class AdServiceBase : IAdService
{
    private readonly IPreferences _prefs;
    private const string RemoteKey = "ads_remote";

    private readonly InterstitialPacer _pacer = new();
    private bool _onScanScreen;
    private bool _started;

    protected AdServiceBase(IPreferences prefs) => _prefs = prefs;

    public abstract bool Supported { get; }
    protected abstract bool CanRequestAds { get; }
    protected abstract void StartConsent();
    protected abstract Task<bool> ShowInterstitialAsync();

    public AdSettings Settings { get; private set; } = new();
    public bool BannerVisible => Settings.BannerEnabled && !Settings.CancellationDelay.Active
                                 && _onScanScreen && !_pacer.OnSensitiveScreen && CanRequestAds;
    public virtual bool PrivacyOptionsRequired => false;

    public event EventHandler? BannerChanged;

    public async Task StartAsync(TorvetiaApi api, CancellationToken ct)
    {
        if (_started)
            return;
        _started = true;

        StartConsent();

        var remote = _prefs.Get<string?>(RemoteKey, null);
        if (remote is not null)
            Settings = JsonSerializer.Deserialize<AdSettings>(remote) ?? new();

        try
        {
            var config = await api.AppConfigAsync(ct);
            Settings = config.Ads;
            _prefs.Set(RemoteKey, JsonSerializer.Serialize(config.Ads));
        }
        catch
        {
            // Offline: the cached settings (or the defaults) apply.
        }

        if (Settings.CancellationDelay.Active)
        {
            await Task.Delay(TimeSpan.FromSeconds(Settings.CancellationDelay.Seconds), ct);
            // Waited out: the banner may show from now on.
            Settings = Settings with { CancellationDelay = new() };
            BannerChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public void SetOnScanScreen(bool onScanScreen)
    {
        if (_onScanScreen == onScanScreen)
            return;
        _onScanScreen = onScanScreen;
        BannerChanged?.Invoke(this, EventArgs.Empty);
    }

    public void SongOpened() => _pacer.OpenedSong();

    public async Task ShowInterstitialIfDueAsync()
    {
        if (!_pacer.TryTake(Settings, out _) || !CanRequestAds)
            return;
        // Any refusal still uses the slot.
        await ShowInterstitialAsync();
    }

    public virtual void ShowPrivacyOptions() { }
}

/// <summary>No-op on platforms without mobile ad SDKs (desktop, web).</summary>
public sealed partial class NoAdService(IPreferences prefs) : AdServiceBase(prefs)
{
    public override bool Supported => false;
    protected override void StartConsent() { }
    protected override bool CanRequestAds => false;
    protected override Task<bool> ShowInterstitialAsync() => Task.FromResult(false);
}
