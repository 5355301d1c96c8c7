/*
 * Job 3, scan and play: the Game page from Sources to Player over the server stand-in, with a
 * scanner that reads a given outcome; a denied or missing camera; Back one screen at a time.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Torvetia.App.Components.Pages;
using Torvetia.App.Services;
using Torvetia.Host;
using Xunit;

namespace Torvetia.Tests;

public class GameTests
{
    private sealed class ReadingScanner(ScanOutcome outcome) : IScannerService
    {
        public Task<ScanOutcome> ScanAsync() => Task.FromResult(outcome);
        public void OpenAppSettings() { }
    }

    /// <summary>The page with Spotify (listed first) and a mode picked, so it has scanned.</summary>
    private static IRenderedComponent<Game> Scan(BunitContext context, ScanOutcome? outcome)
    {
        if (outcome is not null)
            context.Services.AddSingleton<IScannerService>(new ReadingScanner(outcome));
        var page = context.Render<Game>();
        Click(page, "Pick");
        Click(page, "SimplePlay");
        return page;
    }

    private static void Click(IRenderedComponent<Game> page, string text) =>
        page.FindAll("button").First(b => b.TextContent.Trim() == text).Click();

    [Fact]
    public async Task A_known_card_plays_on_the_picked_service_and_a_wrong_song_report_shows_the_outcome()
    {
        HostDevice.Installed.Add("spotify");
        await using var context = await TestApp.ContextAsync();
        var page = Scan(context, new(ScanOutcomeKind.Scanned, "TV-0007"));

        page.WaitForAssertion(() => Assert.Contains("https://open.spotify.com/track/tvs0007", HostDevice.Opened));
        Assert.Contains("Midnight Ferry Waltz", page.Markup);
        Click(page, "Wrong song");
        page.WaitForAssertion(() => Assert.Contains("the report was counted", page.Markup));
    }

    [Fact]
    public async Task A_code_the_server_does_not_know_is_not_found()
    {
        await using var context = await TestApp.ContextAsync();
        var page = Scan(context, new(ScanOutcomeKind.Scanned, "TV-9999"));
        page.WaitForAssertion(() => Assert.Contains("song was not found", page.Markup));
    }

    [Theory]
    [InlineData(true, "Camera access is off")]
    [InlineData(false, "The camera can't be used here")] // the app's own scanner: no camera here
    public async Task A_denied_or_missing_camera_shows_an_error_on_the_scanner_screen(bool denied, string error)
    {
        await using var context = await TestApp.ContextAsync();
        var page = Scan(context, denied ? new(ScanOutcomeKind.PermissionDenied) : null);
        page.WaitForAssertion(() => Assert.Contains(error, page.Markup));
        Assert.Contains("Scan a card", page.Markup);
    }

    [Fact]
    public async Task Back_steps_one_screen_at_a_time_then_leaves_the_page()
    {
        HostDevice.Installed.Remove("spotify");
        await using var context = await TestApp.ContextAsync();
        var page = Scan(context, new(ScanOutcomeKind.Scanned, "TV-0001"));
        page.WaitForAssertion(() => Assert.Contains("Install the Spotify app", page.Markup));
        var nav = context.Services.GetRequiredService<NavigationManager>();
        var memory = context.Services.GetRequiredService<GameMemory>();

        foreach (var (screen, text) in new[] { ("Scanner", "Scan a card"), ("Modes", "How do you want"), ("Sources", "Where do you") })
        {
            await page.InvokeAsync(() => nav.NavigateTo("/settings"));
            Assert.Contains(text, page.Markup);
            Assert.Equal(screen, memory.Screen);
        }
        Assert.DoesNotContain("/settings", nav.Uri);
        await page.InvokeAsync(() => nav.NavigateTo("/settings"));
        Assert.EndsWith("/settings", nav.Uri);
    }
}
