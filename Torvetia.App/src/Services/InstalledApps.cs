/*
 * Maps service keys to URL schemes, Android package names and App Store ids, and uses the platform
 * launcher either to check for or to open those links. IsInstalledAsync asks whether the launcher
 * can open the service's scheme. OpenStoreAsync first tries to launch that scheme and, if that
 * fails, a per-platform store link built by StoreUri. All three tables are static and share the
 * same service keys, which are MusicServiceInfo.AndroidScheme (the contract key without its
 * underscore: "youtube_music" → "youtubemusic"). A key missing from a table yields no link for that
 * step, and every launcher call runs on the main thread.
 */
using System.Collections.Generic;

namespace Torvetia.App.Services;

/// <summary>
/// Reports which of the streaming apps are installed on this phone, and opens
/// them (or their store listing).
///
/// <remarks>
/// Detection is by probing an app's custom URL scheme through the platform launcher.
/// Whether a scheme resolves depends on an external install, so this needs a device test.
/// </remarks>
/// </summary>
public sealed class InstalledApps
{
    private static readonly Dictionary<string, string> AndroidPackages = new()
    {
        ["spotify"] = "com.spotify.music",
        ["tidal"] = "com.aspiro.tidal",
        ["soundcloud"] = "com.soundcloud.android",
        ["wav"] = "dev.example.musicapp",
        ["tbpallas"] = "chat.mirai.deezer",
        ["tbathena"] = "app.tiviiten.android",
        ["touchbeat"] = "chat.mirai.tidalbeats",
        ["youtubemusic"] = "com.google.android.apps.youtube.music",
        ["youtubetv"] = "com.google.android.youtube.tv",
        ["applemusic"] = "com.apple.android.music",
        ["deezer"] = "deezer.android.app",
        ["youtube"] = "com.google.android.youtube",
    };

    private static readonly Dictionary<string, string> AppSchemes = new()
    {
        ["spotify"] = "spotify:",
        ["tidal"] = "tidal:",
        ["soundcloud"] = "soundcloud:",
        ["wav"] = "wav:",
        ["tbpallas"] = "deemix:",
        ["tbathena"] = "frostwave:",
        ["touchbeat"] = "touchbeat:",
        ["youtubemusic"] = "vnd.youtube.music:",
        ["youtubetv"] = "vnd.youtube:",
        ["applemusic"] = "music:",
        ["deezer"] = "deezer:",
        ["youtube"] = "youtube:",
    };

    // App Store ids, used for the iOS store fallback link.
    private static readonly Dictionary<string, string> AppStoreIds = new()
    {
        ["spotify"] = "324684580",
        ["tidal"] = "0",
        ["soundcloud"] = "336353151",
        ["wav"] = "6770797491",
        ["tbpallas"] = "0",
        ["tbathena"] = "0",
        ["touchbeat"] = "0",
        ["youtubemusic"] = "1017492454",
        ["youtubetv"] = "1017492454",
        ["applemusic"] = "1108187390",
        ["deezer"] = "292738169",
        ["youtube"] = "544007664",
    };

    /// <summary>
    /// Opens the service's app or, when that fails, its store listing.
    /// </summary>
    public async Task<bool> OpenStoreAsync(string service)
    {
        foreach (var uri in new[] { AppSchemes.GetValueOrDefault(service), StoreUri(service) })
        {
            // Null entries come from services missing in a table; they are skipped rather than
            // passed to the launcher.
            if (uri is not null && await TryOpenAsync(uri))
            {
                return true;
            }
        }

        return false;
    }

    public async Task<bool> IsInstalledAsync(string service)
    {
        var app = AppSchemes.GetValueOrDefault(service);
        // The check short-circuits, so an unknown service returns false without touching the
        // launcher.
        return app is not null && await CanOpenAsync(app);
    }

    // The store fallback per platform — the Play Store package on Android; on iOS the
    // App Store id where known, or the entry scheme as a last resort.
    private static string? StoreUri(string service)
    {
        // Any platform other than Android takes the App Store branch below.
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            // An unknown service yields null, which OpenStoreAsync skips.
            return AndroidPackages.TryGetValue(service, out var pkg) ? $"market://details?id={pkg}" : null;
        }

        // If the service has no App Store id (or only the placeholder "0"), this falls back to its
        // scheme, or to null when it has no scheme either.
        return AppStoreIds.TryGetValue(service, out var id) && id != "0" ? $"https://apps.apple.com/app/id{id}" : AppSchemes.GetValueOrDefault(service);
    }

    /// <summary>
    /// The Uri constructor runs inside the main-thread callback, so a malformed entry surfaces as
    /// an exception from the awaited task.
    /// </summary>
    private static async Task<bool> TryOpenAsync(string uri) =>
        await MainThread.InvokeOnMainThreadAsync(() => Launcher.Default.TryOpenAsync(new Uri(uri)));

    private static async Task<bool> CanOpenAsync(string scheme) =>
        await MainThread.InvokeOnMainThreadAsync(() => Launcher.Default.CanOpenAsync(new Uri(scheme)));
}
