/*
 * The plainest playback engine, one per music service: it opens a song's link in the service's own
 * app through the platform launcher, once InstalledApps reports that app installed. While the app
 * is missing, the start fails with a SetupNote that says to install it.
 */
using Torvetia.Core.Contracts;

namespace Torvetia.App.Services.Playback;

/// <summary>Plays a service's songs by opening their links in the service's app.</summary>
public sealed class ServiceAppEngine(MusicServiceInfo service, InstalledApps apps) : IPlaybackEngine
{
    private bool _installed;

    public string Service => service.Key;

    /// <summary>Whether the service's app was installed at the last check (each start checks again).</summary>
    public bool IsConnected => _installed;

    public string? SetupNote => _installed ? null : $"Install the {service.DisplayName} app to play its songs.";

    public async Task<PlaybackStart> StartAsync(SongDto song, PlaybackLinkDto link, CancellationToken ct)
    {
        _installed = await apps.IsInstalledAsync(service.AndroidScheme);
        if (!_installed)
            return new PlaybackStart(false, SetupNote, null);

        var opened = await MainThread.InvokeOnMainThreadAsync(() => Launcher.Default.TryOpenAsync(new Uri(link.Url)));
        return opened
            ? new PlaybackStart(true, null, null)
            : new PlaybackStart(false, null, $"{service.DisplayName} could not open the song.");
    }
}
