/*
 * Job 3, scan and play: the Game page from Sources to Player over the server stand-in, with the card
 * held to the host's camera stand-in; the lookup's other answers; a denied camera or no card; Back
 * one screen at a time.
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
    /// <summary>
    /// A scanner that reports a denied camera on every scan; its OpenAppSettings does nothing.
    /// </summary>
    private sealed class DeniedCamera : IScannerService
    {
        public Task<ScanOutcome> ScanAsync() => Task.FromResult(new ScanOutcome(ScanOutcomeKind.PermissionDenied));
        public void OpenAppSettings() { }
    }

    /// <summary>The page with Spotify (listed first) and a mode picked, so it has scanned the card
    /// held to the camera: a file with the code, or none.</summary>
    private static IRenderedComponent<Game> Scan(BunitContext context, string? code)
    {
        // HostCamera.CardFolder is static, so each call gives it a fresh empty folder; a card
        // written by an earlier test is never seen.
        HostCamera.CardFolder = Directory.CreateTempSubdirectory().FullName;
        // With no code the folder stays empty, which the camera treats as no card held up.
        if (code is not null)
            File.WriteAllText(Path.Combine(HostCamera.CardFolder, "card.txt"), code);
        var page = context.Render<Game>();
        // The doc comment names Spotify as the first source listed; the two clicks pick it and a
        // mode, which opens the scanner.
        Click(page, "Pick");
        Click(page, "SimplePlay");
        return page;
    }

    /// <summary>
    /// Matches the whole trimmed button text. First throws when no such button exists, which fails
    /// the test.
    /// </summary>
    private static void Click(IRenderedComponent<Game> page, string text) =>
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Trim() == text).Click());

    [Fact]
    public async Task A_known_card_plays_on_the_picked_service_and_a_wrong_song_report_shows_the_outcome()
    {
        // HostDevice.Installed is static; listing "spotify" makes the app open the track link
        // instead of asking for the app.
        HostDevice.Installed.Add("spotify");
        await using var context = await TestApp.ContextAsync();
        var page = Scan(context, "TV-0007");

        // WaitForAssertion retries because the lookup goes over HTTP and the page updates later.
        page.WaitForAssertion(() => Assert.Contains("https://open.spotify.com/track/tvs0007", HostDevice.Opened));
        Assert.Contains("Midnight Ferry Waltz", page.Markup);
        Click(page, "Wrong song");
        page.WaitForAssertion(() => Assert.Contains("the report was counted", page.Markup));
    }

    [Fact]
    public async Task A_card_still_resolving_plays_on_retry()
    {
        HostDevice.Installed.Add("spotify");
        await using var context = await TestApp.ContextAsync();
        // The server answers Resolving only on a code's first lookup, so pressing Retry, the
        // second lookup, finds the song.
        var page = Scan(context, "TV-0100");
        page.WaitForAssertion(() => Assert.Contains("still being matched", page.Markup));
        Click(page, "Retry");
        page.WaitForAssertion(() => Assert.Contains("Tin Can Thunder", page.Markup));
        Assert.Contains("https://open.spotify.com/track/tvs0008", HostDevice.Opened);
    }

    /// <summary>
    /// TV-9999 matches no song and comes back Unresolved; TV-0003 has a song but no Spotify link.
    /// </summary>
    [Theory]
    [InlineData("TV-9999", "song was not found")]
    [InlineData("TV-0003", "This song is not on Spotify")]
    public async Task A_card_with_no_song_or_none_on_the_picked_service_says_so(string code, string text)
    {
        await using var context = await TestApp.ContextAsync();
        var page = Scan(context, code);
        page.WaitForAssertion(() => Assert.Contains(text, page.Markup));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task A_denied_camera_shows_an_error_and_no_card_keeps_the_scanner_screen(bool denied)
    {
        await using var context = await TestApp.ContextAsync();
        // bUnit resolves the last registration, so this scanner replaces HostCamera for the page.
        if (denied)
            context.Services.AddSingleton<IScannerService>(new DeniedCamera());
        // No card is written, so only the denied case shows an error; both stay on the scanner
        // screen.
        var page = Scan(context, null);
        Assert.Contains("Scan a card", page.Markup);
        Assert.Equal(denied, page.Markup.Contains("Camera access is off"));
    }

    [Fact]
    public async Task Back_steps_one_screen_at_a_time_then_leaves_the_page()
    {
        // Removing Spotify from the installed list makes the found song show the install prompt
        // rather than open a link.
        HostDevice.Installed.Remove("spotify");
        await using var context = await TestApp.ContextAsync();
        var page = Scan(context, "TV-0001");
        page.WaitForAssertion(() => Assert.Contains("Install the Spotify app", page.Markup));
        var nav = context.Services.GetRequiredService<NavigationManager>();
        var memory = context.Services.GetRequiredService<GameMemory>();

        // Starting on the player, each navigation away is taken as Back: Scanner, then Modes, then
        // Sources, while the URI stays put.
        foreach (var (screen, text) in new[] { ("Scanner", "Scan a card"), ("Modes", "How do you want"), ("Sources", "Where do you") })
        {
            // InvokeAsync runs the navigation on the renderer's dispatcher.
            await page.InvokeAsync(() => nav.NavigateTo("/settings"));
            Assert.Contains(text, page.Markup);
            Assert.Equal(screen, memory.Screen);
        }
        Assert.DoesNotContain("/settings", nav.Uri);
        // On Sources there is no screen left to step back to, so the navigation goes through.
        await page.InvokeAsync(() => nav.NavigateTo("/settings"));
        Assert.EndsWith("/settings", nav.Uri);
    }
}
