/*
 * AdSettings holds two on/off switches and the number of songs between interstitials, with Default
 * as one shared instance of all the defaults. InterstitialPacer keeps a running count of songs
 * since the last ad and the last card id it counted, which starts at -1.
 */
namespace Torvetia.Core.Ads;

/// <summary>
/// Ad-frequency settings. Defaults: banner off, interstitial off, frequency 10.
/// The frequency is a count of TRACK PLAYS (one completed card/party step) — which
/// is also the public-appeal hook: a real, specific, ownable promise ("an ad every
/// 10 songs").
/// </summary>
public sealed record AdSettings
{
    public bool BannerEnabled { get; init; } = false;
    public bool InterstitialEnabled { get; init; } = false;

    /// <summary>Show an interstitial after this many played songs. 3–100.</summary>
    public int InterstitialEverySongs { get; init; } = DefaultEverySongs;

    /// <summary>
    /// DefaultEverySongs matches the property's initial value of 10. MinEverySongs and
    /// MaxEverySongs are the 3–100 bounds named in its doc comment.
    /// </summary>
    public const int DefaultEverySongs = 10;
    public const int MinEverySongs = 3;
    public const int MaxEverySongs = 100;

    /// <summary>
    /// Created once and shared. Its members are init-only, so a changed setting comes from a copy
    /// made with a with-expression.
    /// </summary>
    public static AdSettings Default { get; } = new();

    /// <summary>True when any ad surface is switched on. Every surface still
    /// checks its own flag too.</summary>
    public bool AnyEnabled => BannerEnabled || InterstitialEnabled;

    /// <summary>Holds ads off for a number of seconds after the app starts.</summary>
    public AdCancellationDelay CancellationDelay { get; init; } = new();

    // The build's baked ad rules (BuildDefaults.AdDefaults).
    public bool Enabled { get; init; }
    public string? AdUnit { get; init; }
    public int FreeArrows { get; init; }
    public int AdModePoints { get; init; }
    public bool OnSplash { get; init; }
    public string? RewardedId { get; init; }
    public string? BannerId { get; init; }
    public string? InterstitialId { get; init; }
}

/// <summary>A wait before any banner shows. Active while it asks for any seconds.</summary>
public sealed record AdCancellationDelay
{
    public int Seconds { get; init; }
    public bool Active => Seconds > 0;
}

/// <summary>
/// Paces interstitials by counting songs played since the last ad.
/// </summary>
public sealed class InterstitialPacer
{
    /// <summary>
    /// Only the pacer itself can change this count; outside code can only read it.
    /// </summary>
    public int SongsSinceLastAd { get; private set; }

    private int _lastCountedCardId = -1;

    /// <summary>True while a screen is open on which no banner may show.</summary>
    public bool OnSensitiveScreen { get; set; }

    /// <summary>Counts one opened song.</summary>
    public void OpenedSong() => SongsSinceLastAd++;

    /// <summary>
    /// True when an interstitial is due: interstitials are on and at least InterstitialEverySongs
    /// (held to 3–100) songs were opened since the last one. Taking it starts the count again;
    /// <paramref name="songs"/> is the count it had.
    /// </summary>
    public bool TryTake(AdSettings settings, out int songs)
    {
        songs = SongsSinceLastAd;
        var every = Math.Clamp(settings.InterstitialEverySongs, AdSettings.MinEverySongs, AdSettings.MaxEverySongs);
        if (!settings.InterstitialEnabled || songs < every)
            return false;
        SongsSinceLastAd = 0;
        return true;
    }
}
