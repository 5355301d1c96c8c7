/*
 * Starts playback of one song card, either through a streaming service's engine or as a short
 * preview played in the app. PlaybackService remembers the current song and link, picks an engine
 * by the link's service, and plays a preview instead when that service is MusicServices.Preview.
 * Failures come back as a failed PlaybackStart rather than as exceptions. For the party page it
 * also plays timed snippets (StartSnippet / StopAsync). The interfaces let each platform supply its
 * own preview player and its own way of drawing the answer over the music app.
 */
using System.Net;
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

    /// <summary>Lets go of the foreground so the page under the cover can leave.</summary>
    Task ReleaseForegroundAsync();
}

/// <summary>How a start went: Started, or what to do (SetupNote) or what failed (Error).</summary>
public sealed record PlaybackStart(bool Started, string? SetupNote, string? Error, bool PreviewMode = false);

/// <summary>The starts of the preview path.</summary>
public static class PreviewStart
{
    /// <summary>The server has no preview for the song: nothing plays.</summary>
    public static PlaybackStart Nothing() => new(false, null, "There is no preview of this song.");
}

/// <summary>How a party snippet ended.</summary>
public enum PlaybackOutcome { Finished, Error, Stopped }

/// <summary>
/// A snippet that StartSnippet plays. Status is set when it ends in Error (ErrorNotMusicStatus, or
/// the failure's message); Ended completes with the first outcome it gets.
/// </summary>
public sealed class PlaybackSnippet
{
    private readonly TaskCompletionSource<PlaybackOutcome> _ended = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public string? Status { get; private set; }
    public Task<PlaybackOutcome> Ended => _ended.Task;

    /// <summary>Cancelled by StopAsync, or by the next snippet's start.</summary>
    internal CancellationTokenSource Stopping { get; } = new();

    internal void End(PlaybackOutcome outcome, string? status = null)
    {
        if (_ended.Task.IsCompleted)
            return;
        Status = status;
        _ended.TrySetResult(outcome);
    }
}

/// <summary>
/// Turns the catalog into something playable. For each item it asks for playback links and keeps
/// the first connected service.
/// </summary>
public sealed class PlaybackService
{
    /// <summary>A snippet's Status when the server says its entry is not music (HTTP 415).</summary>
    public const string ErrorNotMusicStatus = "not-music";

    private AppSettings _settings;
    private TorvetiaApi _api;
    private IPreviewPlayer _preview;
    /// <summary>
    /// Engines are keyed by service name, ignoring case, so "Spotify" and "spotify" in a link pick
    /// the same engine.
    /// </summary>
    private readonly Dictionary<string, IPlaybackEngine> _engines = new(StringComparer.OrdinalIgnoreCase);

    private PlaybackSnippet? _snippet;

    public PlaybackService(AppSettings settings, TorvetiaApi api, IPreviewPlayer preview, IEnumerable<IPlaybackEngine> engines)
    {
        _settings = settings;
        _api = api;
        _preview = preview;
        foreach (var engine in engines)
            _engines[engine.Service] = engine;
    }

    public IReadOnlyCollection<IPlaybackEngine> Engines => _engines.Values;
    public PlaybackLinkDto? CurrentLink { get; private set; }
    public SongDto? CurrentSong { get; private set; }

    /// The service it recommends, e.g. "spotify" — drives the attribution footer.
    public string SelectedService => CurrentLink?.Service ?? "songlink";

    /// <summary>
    /// True only when a link is set and its service is MusicServices.Preview; with no link yet it
    /// is false.
    /// </summary>
    public bool PreviewMode => CurrentLink?.Service == MusicServices.Preview;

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
            // A service with no registered engine throws here, and the catch below turns that into
            // a failed result carrying the message.
            return !PreviewMode
                ? await _engines[link.Service].StartAsync(song, link, ct)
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
            // Asks the API for a preview by ISRC and song id; a null or empty URL means there is
            // nothing to play, so no sound is started.
            var preview = await _api.PreviewAsync(song.Isrc, song.Id, ct);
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
            new ReportRequest { Qr = qr, SongId = song.Id, Service = CurrentLink!.Service, Url = CurrentLink.Url }, ct);
    }

    /// <summary>
    /// Plays <paramref name="url"/> for <paramref name="milliseconds"/> through the preview player
    /// once the server has checked it, ending any snippet still running. Returns at once.
    /// </summary>
    public PlaybackSnippet StartSnippet(string url, int milliseconds)
    {
        _snippet?.End(PlaybackOutcome.Stopped);
        _snippet?.Stopping.Cancel();
        var snippet = _snippet = new PlaybackSnippet();
        _ = PlaySnippetAsync(snippet, url, milliseconds);
        return snippet;
    }

    /// <summary>Stops the preview and ends a running snippet as Stopped.</summary>
    public Task StopAsync()
    {
        _preview.Stop();
        _snippet?.End(PlaybackOutcome.Stopped);
        _snippet?.Stopping.Cancel();
        return Task.CompletedTask;
    }

    private async Task PlaySnippetAsync(PlaybackSnippet snippet, string url, int milliseconds)
    {
        var ct = snippet.Stopping.Token;
        try
        {
            await _api.CheckAudioAsync(url, ct);
            await _preview.PlayAsync(url, ct);
            await Task.Delay(milliseconds, ct);
            _preview.Stop();
            snippet.End(PlaybackOutcome.Finished);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            snippet.End(PlaybackOutcome.Stopped);
        }
        catch (ApiException e) when (e.Status == HttpStatusCode.UnsupportedMediaType)
        {
            snippet.End(PlaybackOutcome.Error, ErrorNotMusicStatus);
        }
        catch (Exception e)
        {
            snippet.End(PlaybackOutcome.Error, e.Message);
        }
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

    /// <summary>Silences the preview that is playing, if any.</summary>
    public void Stop()
    {
        _player?.Pause();
        _player = null;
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

    /// <summary>There is no setting to open.</summary>
    public void OpenSetting() { }

    /// <summary>Nothing was covered.</summary>
    public void Uncover() { }

    /// <summary>Nothing holds the foreground.</summary>
    public Task ReleaseForegroundAsync() => Task.CompletedTask;
}
