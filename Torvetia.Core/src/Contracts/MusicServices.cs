/*
 * Service keys are plain string constants. All pairs five of them with short and long display
 * names in a fixed order. Preview gets its own info object, so it can be described without
 * appearing in All. Enumerating All yields Spotify first and never yields Preview.
 */
namespace Torvetia.Core.Contracts;

/// <summary>A music service a real Torvetia card can link to. There is no Tidal and no
/// Amazon card service, so neither exists here.</summary>
public static class MusicServices
{
    /// <summary>Spotify normally resolves through Odesli, whose service key is the
    /// lowercase "spotify" — the same key the contract's service tables use.</summary>
    public const string Spotify = "spotify";
    public const string YouTubeMusic = "youtube_music";

    /// <summary>
    /// Contract-only service key. YouTube remains outside the phone UI's visible
    /// target set, but a resolver may return it as a direct per-track result.
    /// </summary>
    public const string YouTube = "youtube";
    public const string AppleMusic = "apple_music";

    /// <summary>DEV/INTERNAL ONLY — NEVER a shipping card service. The key must stay
    /// out of All.</summary>
    public const string Preview = "preview";

    public const string Deezer = "deezer";

    /// <summary>
    /// Named arguments here; the All entries pass the same three values positionally as key, short
    /// name, long name.
    /// </summary>
    public static readonly MusicServiceInfo PreviewInfo = new(
        key: Preview,
        shortDisplayName: "Preview",
        longDisplayName: "Torvetia Preview Player");

    /// <summary>
    /// An array exposed as IReadOnlyList, in the order Spotify, YouTube Music, YouTube, Apple
    /// Music, Deezer. YouTube is listed even though its key stays out of the visible phone UI set.
    /// </summary>
    public static readonly IReadOnlyList<MusicServiceInfo> All = new[]
    {
        new MusicServiceInfo(Spotify, "Spotify", "Spotify"),
        new MusicServiceInfo(YouTubeMusic, "YouTube Music", "YouTube Music"),
        new MusicServiceInfo(YouTube, "YouTube", "YouTube"),
        new MusicServiceInfo(AppleMusic, "Apple Music", "Apple Music"),
        new MusicServiceInfo(Deezer, "Deezer", "Deezer"),
    };
}

/// <summary>
/// One music service: its contract key and how the app names it. AndroidScheme is the key under
/// which the app's installed-apps tables know the service's app: the contract key without its
/// underscore ("youtube_music" → "youtubemusic").
/// </summary>
public sealed class MusicServiceInfo(string key, string shortDisplayName, string longDisplayName)
{
    public string Key { get; } = key;
    public string ShortDisplayName { get; } = shortDisplayName;
    public string LongDisplayName { get; } = longDisplayName;

    /// <summary>The name the screens show.</summary>
    public string DisplayName => ShortDisplayName;

    public string AndroidScheme => Key.Replace("_", "");
}
