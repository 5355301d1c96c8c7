/*
 * Job 6, ads: the pacer's rule, the banner rule, the remote settings with their offline cache,
 * and job 7's build defaults order.
 */
using Microsoft.Maui.Storage;
using Torvetia.App.Services;
using Torvetia.App.Services.Ads;
using Torvetia.Core.Ads;
using Xunit;

namespace Torvetia.Tests;

/// <summary>
/// Each test builds its own ad service and server client over the shared Preferences.Default.
/// Settings saved by one start can therefore be read back by another.
/// </summary>
public class AdsTests
{
    /// <summary>The app's ad service with ads allowed, as consent would give on a phone.</summary>
    private sealed class ConsentedAds() : AdServiceBase(Preferences.Default)
    {
        /// <summary>
        /// Counts the interstitials the base class asked this service to show, so a test can check
        /// how many were due.
        /// </summary>
        public int Shown { get; private set; }
        public override bool Supported => true;
        protected override bool CanRequestAds => true;
        protected override void StartConsent() { }
        /// <summary>
        /// The pre-increment makes the result true on every call: the first call sets Shown to 1
        /// and reports the ad as shown.
        /// </summary>
        protected override Task<bool> ShowInterstitialAsync() => Task.FromResult(++Shown > 0);
    }

    /// <summary>The server client over the device's settings, pointed at <paramref name="url"/>.</summary>
    private static async Task<TorvetiaApi> ApiAsync(string? url = null) =>
        new(new AppSettings(Preferences.Default) { ApiUrl = url ?? await TestApp.ServerUrlAsync() });

    /// <summary>
    /// The pacer is driven by hand: OpenedSong counts a song, and TryTake answers whether an
    /// interstitial is due under the given settings.
    /// </summary>
    [Fact]
    public void Pacer_takes_an_interstitial_every_n_songs_held_to_3_to_100_and_never_while_off()
    {
        var pacer = new InterstitialPacer();
        var every3 = new AdSettings { InterstitialEnabled = true, InterstitialEverySongs = 3 };
        pacer.OpenedSong();
        pacer.OpenedSong();
        Assert.False(pacer.TryTake(every3, out _));
        pacer.OpenedSong();
        // After the third song the ad is due and reports the 3 songs counted; taking it restarts
        // the count, so the immediate second TryTake fails.
        Assert.True(pacer.TryTake(every3, out var songs));
        Assert.Equal(3, songs);
        Assert.False(pacer.TryTake(every3, out _));

        // 1 is held to 3; 1000 to 100.
        for (var i = 0; i < 2; i++) pacer.OpenedSong();
        // A setting of 1 is raised to 3, so two songs after the last take are not enough, but a
        // third is.
        Assert.False(pacer.TryTake(every3 with { InterstitialEverySongs = 1 }, out _));
        pacer.OpenedSong();
        Assert.True(pacer.TryTake(every3 with { InterstitialEverySongs = 1 }, out _));
        // A setting of 1000 is lowered to 100, so 99 songs fall one short.
        for (var i = 0; i < 99; i++) pacer.OpenedSong();
        Assert.False(pacer.TryTake(every3 with { InterstitialEverySongs = 1000 }, out _));
        pacer.OpenedSong();
        // With interstitials off nothing is taken even at 100 songs, and the count is kept, so the
        // next TryTake succeeds.
        Assert.False(pacer.TryTake(every3 with { InterstitialEnabled = false }, out _));
        Assert.True(pacer.TryTake(every3 with { InterstitialEverySongs = 1000 }, out _));
    }

    [Fact]
    public async Task Banner_shows_only_on_the_scan_screen_and_never_without_ads()
    {
        var ads = new ConsentedAds();
        var changes = 0;
        ads.BannerChanged += (_, _) => changes++;
        // The start fetches the server's ad settings, which enable the banner, yet the banner
        // stays hidden until the scan screen is entered.
        await ads.StartAsync(await ApiAsync(), CancellationToken.None);
        Assert.True(ads.Settings.BannerEnabled);
        Assert.False(ads.BannerVisible);

        ads.SetOnScanScreen(true);
        Assert.True(ads.BannerVisible);
        ads.SetOnScanScreen(false);
        Assert.False(ads.BannerVisible);
        // Entering and leaving the scan screen raised one change each, and the start raised none.
        Assert.Equal(2, changes);

        // NoAdService keeps the banner hidden even on the scan screen.
        var none = new NoAdService(Preferences.Default);
        await none.StartAsync(await ApiAsync(), CancellationToken.None);
        none.SetOnScanScreen(true);
        Assert.False(none.BannerVisible);
    }

    [Fact]
    public async Task Start_takes_the_servers_settings_and_keeps_them_for_when_it_is_unreachable()
    {
        var online = new ConsentedAds();
        // Before any start the settings are the built-in defaults.
        Assert.Equal(AdSettings.DefaultEverySongs, online.Settings.InterstitialEverySongs);
        await online.StartAsync(await ApiAsync(), CancellationToken.None);
        Assert.Equal(3, online.Settings.InterstitialEverySongs);

        var offline = new ConsentedAds();
        // Port 1 has no server, so this start falls back to the settings the online start saved in
        // preferences. AdSettings compares by value.
        await offline.StartAsync(await ApiAsync("http://127.0.0.1:1"), CancellationToken.None);
        Assert.Equal(online.Settings, offline.Settings);

        // The third opened song brings one interstitial on the way to the scanner.
        for (var i = 0; i < 3; i++) offline.SongOpened();
        // Three opened songs make one interstitial due; the second call finds the count restarted
        // and shows nothing, leaving Shown at 1.
        await offline.ShowInterstitialIfDueAsync();
        await offline.ShowInterstitialIfDueAsync();
        Assert.Equal(1, offline.Shown);
    }

    [Fact]
    public void Build_defaults_take_the_baked_value_then_the_environment_then_the_fallback()
    {
        // The finally clears both variables so later tests see neither.
        try
        {
            // The test package bakes TORVETIA_SERVER_EDITABLE=true and leaves TORVETIA_APP_KEY empty.
            Environment.SetEnvironmentVariable("TORVETIA_SERVER_EDITABLE", "false");
            Environment.SetEnvironmentVariable("TORVETIA_APP_KEY", " from-env ");
            // The baked true wins over the environment's false.
            Assert.True(AppSettings.ServerEditable);
            // The environment's value is used with its spaces trimmed, because the baked key is
            // empty.
            Assert.Equal("from-env", BuildDefaults.AppKey);
            Environment.SetEnvironmentVariable("TORVETIA_APP_KEY", null);
            Assert.Equal("", BuildDefaults.AppKey);
            // A key with no baked or environment value yields the given fallback.
            Assert.Equal("https://server.example", BuildDefaults.Get("TORVETIA_NO_SUCH_KEY", "https://server.example"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("TORVETIA_SERVER_EDITABLE", null);
            Environment.SetEnvironmentVariable("TORVETIA_APP_KEY", null);
        }
    }
}
