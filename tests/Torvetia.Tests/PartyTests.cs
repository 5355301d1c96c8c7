/*
 * Jobs 4 and 5, the party and solo games: PartyPage over the server stand-in from setup to its end,
 * the auto-skip of the entry that is not music, the swap, the CD photo scan, and the session's
 * paged deck.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Torvetia.App.Components.Pages;
using Torvetia.App.Services;
using Torvetia.App.Services.Party;
using Torvetia.Core.Contracts;
using Torvetia.Core.Party;
using Torvetia.Host;
using Xunit;

namespace Torvetia.Tests;

public class PartyTests
{
    /// <summary>The page on its route once the server's options are counted, with one-second snippets.</summary>
    private static async Task<(BunitContext, IRenderedComponent<PartyPage>)> SetupAsync(string mode, int limit)
    {
        // The caller owns the returned context and disposes it with await using.
        var context = await TestApp.ContextAsync();
        var page = context.Render<PartyPage>(p => p.Add(x => x.ModeName, mode));
        // The count text appears only once the server's options and the matching count have
        // loaded.
        page.WaitForAssertion(() => Assert.Contains("matching cards", page.Find("#count").TextContent));
        // One-second snippets keep each turn short.
        page.Act(() => page.Find("#snippet").Change("1"));
        page.Act(() => page.Find("#limit").Change(limit.ToString()));
        return (context, page);
    }

    /// <summary>Leaves only one library and one mode checked.</summary>
    private static void Only(IRenderedComponent<PartyPage> page, string library, string mode)
    {
        // Looks for a checked checkbox that is neither the kept library nor the kept mode. It is
        // searched again on every pass because each change re-renders the list.
        AngleSharp.Dom.IElement? Other() => page.FindAll("label.mud-checkbox").FirstOrDefault(l =>
            l.QuerySelector("input")!.HasAttribute("checked") && l.TextContent.Trim() != library && l.TextContent.Trim() != mode);
        while (Other() is not null)
            page.Act(() => Other()!.QuerySelector("input")!.Change(false));
    }

    /// <summary>Plays turns, each revealed and judged, until the victory screen; returns the revealed cards.</summary>
    private static List<string> PlayToTheEnd(IRenderedComponent<PartyPage> page, bool right)
    {
        // Each turn waits up to 10 s for either the pass screen or the winner, then clicks Next
        // and Reveal, records the card and judges it right or missed.
        var cards = new List<string>();
        page.Act(() => page.Find("#start").Click());
        while (true)
        {
            page.WaitForAssertion(() => Assert.True(page.FindAll("#pass, #winner").Count > 0), TimeSpan.FromSeconds(10));
            if (page.FindAll("#winner").Count > 0)
                return cards;
            page.Act(() => page.Find("#next").Click());
            // The click sits inside WaitForAssertion so it is retried until Reveal appears after
            // the snippet.
            page.WaitForAssertion(() => page.Find("#reveal").Click(), TimeSpan.FromSeconds(10));
            cards.Add(page.Find("#card").TextContent);
            page.Act(() => page.Find(right ? "#right" : "#missed").Click());
        }
    }

    /// <summary>
    /// The messages of every snackbar shown so far in this context.
    /// </summary>
    private static IEnumerable<string?> Notices(BunitContext context) =>
        context.Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(s => s.Message);

    [Fact]
    public async Task A_party_of_three_plays_to_a_winner_at_the_card_limit_and_no_card_comes_twice()
    {
        var (context, page) = await SetupAsync("party", limit: 2);
        await using var _ = context;
        // Renames the first of the three default players to Ann.
        page.Act(() => page.FindAll("div.gap-2 input")[0].Change("Ann"));

        var cards = PlayToTheEnd(page, right: true);

        // With a limit of 2 and every card right, the game goes Ann 1, Player 2 1, Player 3 1, Ann
        // 2. Ann reaches the limit first, after four turns.
        Assert.Equal(4, cards.Count); // Ann, Player 2, Player 3, Ann
        Assert.Equal(cards.Count, cards.Distinct().Count());
        Assert.Contains("Ann wins!", page.Find("#winner").TextContent);
        // Playing again starts a new game that hands the phone to Ann first.
        page.Act(() => page.Find("#again").Click());
        page.WaitForAssertion(() => Assert.Contains("Pass the phone to Ann", page.Find("#pass").TextContent));
    }

    [Fact]
    public async Task A_solo_game_ends_when_its_mistakes_run_out()
    {
        var (context, page) = await SetupAsync("solo", limit: 5);
        await using var _ = context;
        // Two mistakes and every card missed end the solo game after two cards.
        page.Act(() => page.Find("#mistakes").Change("2"));

        var cards = PlayToTheEnd(page, right: false);

        Assert.Equal(2, cards.Count);
        Assert.Contains("Out of mistakes", page.Find("#winner").TextContent);
    }

    [Fact]
    public async Task A_handed_over_launch_starts_on_its_own_folders_page_and_a_failed_options_load_shows()
    {
        await using var context = await TestApp.ContextAsync();
        // Writes to the Preferences.Default the app's client reads, so the page rendered next
        // talks to port 1, where nothing listens.
        var settings = new AppSettings(Microsoft.Maui.Storage.Preferences.Default);
        settings.ApiUrl = "http://127.0.0.1:1";
        // PartyModes.PendingLaunch is static; a page that takes it starts straight from it.
        PartyModes.PendingLaunch = new PartyLaunch("solo", "hits", 1, null);
        var offline = context.Render<PartyPage>(p => p.Add(x => x.ModeName, "solo"));
        offline.WaitForAssertion(() => Assert.Contains("Retry", offline.Find(".mud-alert").TextContent));

        settings.ApiUrl = await TestApp.ServerUrlAsync();
        // This launch, which has a player named Ann, is for the solo route. The party page handed
        // it sends navigation to /party/solo instead of starting.
        PartyModes.PendingLaunch = new PartyLaunch("solo", "hits", 1, [("Ann", null)]);
        var party = context.Render<PartyPage>(p => p.Add(x => x.ModeName, "party"));
        Assert.EndsWith("/party/solo", context.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().Uri);
        // The router makes a new page for the solo route: that page takes the launch and starts.
        var solo = context.Render<PartyPage>(p => p.Add(x => x.ModeName, "solo"));
        solo.WaitForAssertion(() => Assert.Equal("Ready?", solo.Find("#pass").TextContent));
        Assert.Equal("Ann", context.Services.GetRequiredService<PartySession>().Game.Player?.Name);
        // The party page that redirected shows neither the card count nor a pass screen.
        Assert.Empty(party.FindAll("#count, #pass"));
    }

    [Fact]
    public async Task The_entry_that_is_not_music_is_skipped_and_never_revealed()
    {
        var (context, page) = await SetupAsync("party", limit: 5);
        await using var _ = context;
        // Only the classics library and deep-cuts mode remain, which leaves two cards: a waltz and
        // the spoken-word entry.
        Only(page, "classics", "deep-cuts"); // a waltz and the spoken-word entry
        page.WaitForAssertion(() => Assert.Equal("2 matching cards", page.Find("#count").TextContent));

        page.Act(() => page.Find("#start").Click());
        page.WaitForAssertion(() => page.Find("#next").Click());
        page.WaitForAssertion(() => page.Find("#reveal").Click(), TimeSpan.FromSeconds(10));
        Assert.Contains("Midnight Ferry Waltz", page.Find("#card").TextContent);
        page.Act(() => page.Find("#right").Click());
        page.WaitForAssertion(() => page.Find("#next").Click());

        // The second card is not music, so it is skipped with a notice and the round ends out of
        // cards, never revealing it.
        page.WaitForAssertion(() => Assert.Contains("out of cards", page.Find("#overview").TextContent), TimeSpan.FromSeconds(10));
        Assert.Contains("That card isn't music.", Notices(context));
    }

    [Fact]
    public async Task A_swap_plays_the_next_card_in_place_of_the_playing_one()
    {
        var (context, page) = await SetupAsync("party", limit: 5);
        await using var _ = context;
        // Three-second snippets leave time to press Swap while the card plays.
        page.Act(() => page.Find("#snippet").Change("3"));
        Only(page, "rock", "deep-cuts");
        page.WaitForAssertion(() => Assert.Equal("2 matching cards", page.Find("#count").TextContent));
        var session = context.Services.GetRequiredService<PartySession>();

        page.Act(() => page.Find("#start").Click());
        page.WaitForAssertion(() => page.Find("#next").Click());
        page.WaitForAssertion(() => page.Find("#swap").Click());
        page.WaitForAssertion(() => page.Find("#reveal").Click(), TimeSpan.FromSeconds(10));

        // The swap leaves two cards on the turn, and the revealed one is the second, Card(1).
        Assert.Equal(2, session.CurrentCardCount);
        Assert.Contains(session.Card(1).Title, page.Find("#card").TextContent);
    }

    [Fact]
    public async Task The_deck_pages_exclude_played_cards_until_the_server_says_exhausted()
    {
        await using var context = await TestApp.ContextAsync();
        // Drives the session directly against the API, with no page.
        var session = new PartySession(context.Services.GetRequiredService<TorvetiaApi>());
        // Every library and mode the server offers, so all 12 songs match.
        var query = new DeckQuery(["pop", "rock", "classics"], ["hits", "deep-cuts"]);
        await session.StartAsync(PartyMode.Party, [new("A", null)], query, 20, 0, default);
        Assert.False(session.Exhausted);

        var seen = new List<Guid>();
        // Each skipped card is excluded from the next page request; 12 distinct ids in 12 plays
        // shows none came back twice.
        while (session.PickPlay() == PlayOutcome.Playable)
        {
            seen.Add(session.CurrentCard!.MasterSongId);
            await session.SkipCardAsync();
        }

        Assert.Equal(12, seen.Distinct().Count());
        Assert.Equal(12, seen.Count);
        Assert.True(session.Exhausted && session.OutOfCards);
        // Once the server reports the deck exhausted and no card is left, picking ends the round.
        Assert.Equal(PlayOutcome.RoundOver, session.PickPlay());
    }

    [Fact]
    public async Task The_solo_CD_scan_locks_a_known_cover_and_tells_one_not_in_the_collection()
    {
        var (context, page) = await SetupAsync("solo", limit: 5);
        await using var _ = context;
        var photos = Directory.CreateTempSubdirectory().FullName;
        // HostDevice.PhotoFolder is where the media picker takes its photo from.
        HostDevice.PhotoFolder = photos;
        var covers = Path.Combine(AppContext.BaseDirectory, "covers");

        // The server compares the photo's SHA-256 with each cover file's, so an exact copy of
        // cd-01 matches its cover and locks its one song.
        File.Copy(Path.Combine(covers, "cd-01.png"), Path.Combine(photos, "a.png"));
        page.Act(() => page.Find("#scan").Click());
        page.WaitForAssertion(() => Assert.Equal("Neon Harbor – Paper Satellites", page.Find("#locked").TextContent));

        File.Copy(Path.Combine(covers, "cd-09.png"), Path.Combine(photos, "b.png"));
        // Dated a minute ahead, b.png is the newest file in the folder, the one this scan is
        // expected to send. The server marks cd-09 as not in the collection.
        File.SetLastWriteTimeUtc(Path.Combine(photos, "b.png"), DateTime.UtcNow.AddMinutes(1));
        page.Act(() => page.Find("#scan").Click());
        page.WaitForAssertion(() => Assert.Contains("That CD isn't in the collection.", Notices(context)));

        // A player's own photo can't be taken off the phone: a notice, not a crash.
        page.Act(() => page.Find("button[aria-label=Photo]").Click());
        page.WaitForAssertion(() => Assert.Contains("The photo couldn't be taken here.", Notices(context)));
    }
}
