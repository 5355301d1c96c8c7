/*
 * Job 2, Settings, and the server client it configures: the page tests a typed address and saves
 * it for the client; the client's lookup, report and failure paths against the server stand-in.
 */
using System.Net;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Torvetia.App.Components.Pages;
using Torvetia.App.Services;
using Torvetia.Core.Contracts;
using Xunit;

namespace Torvetia.Tests;

public class SettingsTests
{
    [Fact]
    public async Task Settings_tests_the_typed_address_and_saves_it_for_the_client()
    {
        // The context writes the server's address into device preferences, which is why the input
        // starts with that value.
        await using var context = await TestApp.ContextAsync();
        var api = context.Services.GetRequiredService<TorvetiaApi>();
        var page = context.Render<SettingsPage>();
        var server = await TestApp.ServerUrlAsync();
        Assert.Equal(server, page.Find(".server-url input").GetAttribute("value"));

        // Nothing is expected to answer on port 1 of the loopback address, so the test reports
        // that the server can't be reached.
        page.Act(() => page.Find(".server-url input").Change("http://127.0.0.1:1"));
        page.Act(() => page.Find("button.test").Click());
        // The test handler runs asynchronously, so WaitForAssertion retries until the result text
        // appears.
        page.WaitForAssertion(() => Assert.Contains("Can't reach the server", page.Find(".result").TextContent));
        // Saving the unreachable address makes the client's next call throw, which proves the
        // client reads the saved value.
        page.Act(() => page.Find("button.save").Click());
        await Assert.ThrowsAsync<ApiException>(() => api.AppConfigAsync(CancellationToken.None));

        // An empty address gets its own message, separate from the unreachable case.
        page.Act(() => page.Find(".server-url input").Change(""));
        page.Act(() => page.Find("button.test").Click());
        page.WaitForAssertion(() => Assert.Contains("No server address", page.Find(".result").TextContent));

        page.Act(() => page.Find(".server-url input").Change(server));
        page.Act(() => page.Find("button.test").Click());
        page.WaitForAssertion(() => Assert.Contains("The server answers", page.Find(".result").TextContent));
        // Once the working address is saved again, the client reads the server's app config, whose
        // ads setting is 3.
        page.Act(() => page.Find("button.save").Click());
        Assert.Equal(3, (await api.AppConfigAsync(CancellationToken.None)).Ads.InterstitialEverySongs);
    }

    [Fact]
    public async Task Client_looks_up_cards_reports_once_per_link_and_fails_with_the_status()
    {
        await using var context = await TestApp.ContextAsync();
        var api = context.Services.GetRequiredService<TorvetiaApi>();
        // A key of its own: the server counts a report once per link for each key.
        context.Services.GetRequiredService<AppSettings>().AppKey = Guid.NewGuid().ToString("N");

        var found = await api.LookupAsync("TV-0001", CancellationToken.None);
        Assert.Equal(ScanStatus.Found, found.Status);
        Assert.NotNull(found.Song);
        // An unknown code returns a status of Unresolved instead of throwing.
        Assert.Equal(ScanStatus.Unresolved, (await api.LookupAsync("no-such-card", CancellationToken.None)).Status);

        // The report reuses the found song's play link. Play! asserts that a found card comes with
        // one.
        var report = new ReportRequest { Qr = "TV-0001", SongId = found.Song.Id, Service = found.Play!.Service, Url = found.Play.Url };
        Assert.Equal(ReportOutcome.Counted, (await api.ReportWrongSongAsync(report, CancellationToken.None)).Outcome);
        // The same report sent twice with the same key is counted only once.
        Assert.Equal(ReportOutcome.AlreadyReported, (await api.ReportWrongSongAsync(report, CancellationToken.None)).Outcome);

        // A random SongId matches no song, so the server answers 404 and the client throws an
        // ApiException that carries that status.
        var failed = await Assert.ThrowsAsync<ApiException>(
            () => api.ReportWrongSongAsync(report with { SongId = Guid.NewGuid() }, CancellationToken.None));
        Assert.Equal(HttpStatusCode.NotFound, failed.Status);
    }
}
