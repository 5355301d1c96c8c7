/*
 * Job 3's playback through the app's registration: the link's service picks the engine, the
 * preview path, a start that fails, and the party page's snippets.
 */
using Microsoft.Extensions.DependencyInjection;
using Torvetia.App.Services;
using Torvetia.App.Services.Playback;
using Torvetia.Core.Contracts;
using Torvetia.Host;
using Xunit;

namespace Torvetia.Tests;

/// <summary>
/// Each test builds its own context from TestApp and resolves PlaybackService from the app's
/// registration, so the engine chosen for a link is the one the app would use. HostDevice's lists
/// are static and shared between tests.
/// </summary>
public class PlaybackTests
{
    private static readonly Guid Music = Guid.Parse("a1000000-0000-4000-8000-000000000001");
    private static readonly Guid Podcast = Guid.Parse("a1000000-0000-4000-8000-000000000012");
    /// <summary>
    /// SongDto is a record, so the preview test copies it with `with` and only its Id and Isrc
    /// change.
    /// </summary>
    private static readonly SongDto Song = new() { Id = Music, Artist = "Neon Harbor", Title = "Paper Satellites", Isrc = "XTV018400001" };

    /// <summary>
    /// The default Url is the one that the Deezer start is expected to open, so that check compares
    /// with this literal.
    /// </summary>
    private static PlaybackLinkDto Link(string service, string url = "https://www.deezer.com/track/tvd0001") =>
        new() { Service = service, Url = url, ExternalId = "x" };

    [Fact]
    public async Task The_links_service_picks_the_engine_which_opens_the_link_only_in_an_installed_app()
    {
        // The installed set is changed before the context is built, which makes the Deezer app
        // present and the "music" entry absent for the starts below.
        HostDevice.Installed.Add("deezer");
        HostDevice.Installed.Remove("music");
        await using var context = await TestApp.ContextAsync();
        var playback = context.Services.GetRequiredService<PlaybackService>();

        Assert.True((await playback.StartAsync(Song, Link(MusicServices.Deezer), default)).Started);
        // Opened[^1] is the last URL the device opened, so only the Deezer start is checked, not
        // earlier tests' entries.
        Assert.Equal("https://www.deezer.com/track/tvd0001", HostDevice.Opened[^1]);

        var apple = await playback.StartAsync(Song, Link(MusicServices.AppleMusic, "https://music.apple.com/song/tva0001"), default);
        Assert.False(apple.Started);
        Assert.Contains("Install the Apple Music app", apple.SetupNote);
        // A start refused for a missing app must not open the link anywhere.
        Assert.DoesNotContain("https://music.apple.com/song/tva0001", HostDevice.Opened);
    }

    [Fact]
    public async Task The_preview_path_plays_the_servers_preview_and_nothing_when_there_is_none()
    {
        await using var context = await TestApp.ContextAsync();
        var playback = context.Services.GetRequiredService<PlaybackService>();

        // The property pattern checks both flags on the returned result at once.
        Assert.True(await playback.StartAsync(Song, Link(MusicServices.Preview), default) is { Started: true, PreviewMode: true });
        Assert.True(playback.PreviewMode);
        // For this id and Isrc no preview comes back from the server, so the preview start reports
        // Started false instead of playing.
        Assert.False((await playback.StartAsync(Song with { Id = Podcast, Isrc = "XTV012100012" }, Link(MusicServices.Preview), default)).Started);
    }

    [Fact]
    public async Task A_start_that_throws_becomes_a_failed_start()
    {
        await using var context = await TestApp.ContextAsync();
        // "tidal" is a plain string, not a MusicServices constant. The exception that this start
        // throws is expected back as a result with Started false and an Error text, not as a
        // thrown exception.
        var start = await context.Services.GetRequiredService<PlaybackService>().StartAsync(Song, Link("tidal"), default);

        Assert.False(start.Started);
        Assert.StartsWith("Couldn't start playback", start.Error);
    }

    [Fact]
    public async Task A_snippet_finishes_is_not_music_or_is_stopped()
    {
        await using var context = await TestApp.ContextAsync();
        var playback = context.Services.GetRequiredService<PlaybackService>();
        var api = context.Services.GetRequiredService<TorvetiaApi>();

        Assert.Equal(PlaybackOutcome.Finished, await playback.StartSnippet(api.DeckClient.AudioUrl(Music, "CD-01"), 10).Ended);
        var podcast = playback.StartSnippet(api.DeckClient.AudioUrl(Podcast, "CD-11"), 10);
        Assert.Equal(PlaybackOutcome.Error, await podcast.Ended);
        Assert.Equal(PlaybackService.ErrorNotMusicStatus, podcast.Status);
        // The 60_000 snippet is still running when StopAsync is called, so it ends as Stopped
        // rather than Finished.
        var stopped = playback.StartSnippet(api.DeckClient.AudioUrl(Music, "CD-01"), 60_000);
        await playback.StopAsync();
        Assert.Equal(PlaybackOutcome.Stopped, await stopped.Ended);
    }
}
