/*
 * Starts playback of one song card, either through a streaming service's engine or as a short
 * preview played in the app. PlaybackService remembers the current song and link, picks an engine
 * by the link's primary service, and plays a preview instead when the link's kind is "preview".
 * Failures come back as a failed PlaybackStart rather than as exceptions. The interfaces let each
 * platform supply its own preview player and its own way of drawing the answer over the music app.
 */
using Torvetia.Core;
using Torvetia.Core.Contracts;

namespace Torvetia.App.Services.Playback;

/// <summary>
/// A playback engine opens a streaming service for one song. Keeps us from hardcoding Spotify.
/// </summary>
public interface IPlaybackEngine
{
    string Service { get; }
    bool IsConnected { get; }

    /// <summary>Explains what to do when this service isn't connected. Null once it works.</summary>
    string? SetupNote { get; }

    /// <summary>
    /// Opens the song. Apple Music goes via iTunes (no login), Spotify via its app (login, Premium) —
    /// either way the user only has to set themselves up once. Every other service plays a 30s preview
    /// — so we never sell a service we can't actually play to.
    /// </summary>
    Task<PlaybackStart> StartAsync(SongDto song, PlaybackLinkDto link, CancellationToken ct);
}

public interface IPreviewPlayer
{
    Task PlayAsync(string url, CancellationToken ct);
    void Stop();
}

public interface IStayInFront
{
    bool IsSupported { get; }

    /// Whether the user has let the Music app appear on top (always true on iOS before 16).
    bool IsAllowed { get; }

    void OpenSetting();

    /// Opens the service with the answer drawn over the player.
    Task<bool> OpenCoveredAsync(string service, Func<Task<bool>> open, CancellationToken ct);

    void Uncover();
}

/// <summary>
/// Turns the catalog into something playable. For each item it asks for playback links and keeps
/// the first connected service.
/// </summary>
public sealed class PlaybackService
{
    private AppSettings _settings;
    private TorvetiaApi _api;
    private IPreviewPlayer _preview;
    /// <summary>
    /// Engines are keyed by service name, ignoring case, so "Spotify" and "spotify" in a link pick
    /// the same engine.
    /// </summary>
    private readonly Dictionary<string, IPlaybackEngine> _engines = new(StringComparer.OrdinalIgnoreCase);

    public IReadOnlyCollection<IPlaybackEngine> Engines => _engines.Values;
    public PlaybackLinkDto? CurrentLink { get; private set; }
    public SongDto? CurrentSong { get; private set; }

    /// The service it recommends, e.g. "spotify" — drives the attribution footer.
    public string SelectedService => CurrentLink?.Primary?.Service ?? "songlink";

    /// <summary>
    /// True only when a link is set and its kind is exactly "preview"; with no link yet it is
    /// false.
    /// </summary>
    public bool PreviewMode => CurrentLink?.Kind == "preview";

    public async Task<PlaybackStart> StartAsync(SongDto song, PlaybackLinkDto link, CancellationToken ct)
    {
        // The song and link are stored before anything can fail, so SelectedService, PreviewMode
        // and a wrong-song report all refer to this card even when starting it fails.
        CurrentSong = song;
        CurrentLink = link;
        // Silences any preview still playing from the previous card before the new one starts.
        _preview.Stop();

        try
        {
            // A null primary or a service with no registered engine throws here, and the catch
            // below turns that into a failed result carrying the message.
            return !PreviewMode
                ? await _engines[link.Primary!.Service].StartAsync(song, link, ct)
                : await StartPreviewAsync(song, ct);
        }
        catch (Exception ex)
        {
            return new PlaybackStart(false, null, $"Couldn't start playback ({ex.Message}).");
        }
    }

    public async Task<PlaybackStart> StartPreviewAsync(SongDto song, CancellationToken ct)
    {
        try
        {
            // Asks the API for a preview by ISRC and track id; a null or empty URL means there is
            // nothing to play, so no sound is started.
            var preview = await _api.PreviewAsync(song.Isrc, song.TrackId, ct);
            if (string.IsNullOrEmpty(preview.PreviewUrl))
                return PreviewStart.Nothing();

            await _preview.PlayAsync(preview.PreviewUrl, ct);
            // Reports success as soon as playback has begun; it does not wait for the preview to
            // end.
            return new PlaybackStart(true, null, null, PreviewMode: true);
        }
        catch (Exception ex)
        {
            return new PlaybackStart(false, null, $"No preview ({ex.Message}).");
        }
    }

    public async Task<ReportResponse> ReportWrongSongAsync(string? qr, CancellationToken ct)
    {
        // Throws when no song has been started yet; afterwards it reports the last card, even if
        // its playback failed.
        var song = CurrentSong ?? throw new InvalidOperationException("Nothing is playing.");
        return await _api.ReportWrongSongAsync(
            new ReportRequest(qr, song.TrackId, song.Isrc, song.Title, song.Artist), ct);
    }
}

/// <summary>30-second preview via AVPlayer, with the audio session switched to playback.</summary>
public sealed partial class PreviewPlayer : IPreviewPlayer
{
    private global::AVFoundation.AVPlayer? _player;

    public Task PlayAsync(string url, CancellationToken ct)
    {
        // Stopping first keeps two previews from ever sounding at once; the shared audio session
        // is then set to the playback category and activated before the new player starts.
        Stop();

        var session = global::AVFoundation.AVAudioSession.SharedInstance();
        session.SetCategory(global::AVFoundation.AVAudioSessionCategory.Playback);
        session.SetActive(true);

        _player = new global::AVFoundation.AVPlayer(global::Foundation.NSUrl.FromString(url));
        _player.Play();
        // Completes at once, so callers cannot use this task to learn when the preview finishes.
        return Task.CompletedTask;
    }
}

/// <summary>No cover available (Android, where the answer screen shows on top already, or pre-iOS-16).</summary>
public sealed partial class NoStayInFront : IStayInFront
{
    public bool IsSupported => false;
    public bool IsAllowed => true;
    /// <summary>
    /// Nothing is covered: the open delegate just runs and its result is passed back.
    /// </summary>
    public Task<bool> OpenCoveredAsync(string service, Func<Task<bool>> open, CancellationToken ct) => open();
}
