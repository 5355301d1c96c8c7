/*
 * Stand-in for the Plugin.AdMob ad SDK, which no registry serves here. It holds only what the app
 * calls: consent, interstitials and the banner view. It shows no ad and earns nothing: consent is
 * never given, so no ad is ever requested, and an interstitial never loads.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Plugin.AdMob.Services;

namespace Plugin.AdMob
{
    /// <summary>The banner view the shell shows under the web view; draws nothing here.</summary>
    public class BannerAd : ContentView
    {
        public string? AdUnitId { get; set; }
    }

    /// <summary>An error reported by an ad.</summary>
    public interface IAdError
    {
    }

    /// <summary>One interstitial ad.</summary>
    public interface IInterstitialAd
    {
        bool IsLoaded { get; }
        event EventHandler? OnAdOpened;
        event EventHandler<IAdError>? OnAdFailedToShow;
        void Load();
        void Show();
    }

    public static class AdMobHostExtensions
    {
        /// <summary>Registers the stand-in consent and interstitial services.</summary>
        public static MauiAppBuilder UseAdMob(this MauiAppBuilder builder)
        {
            builder.Services.AddSingleton<IAdConsentService, AdConsentService>();
            builder.Services.AddSingleton<IInterstitialAdService, InterstitialAdService>();
            return builder;
        }
    }
}

namespace Plugin.AdMob.Services
{
    public interface IAdConsentService
    {
        bool CanRequestAds();
        void LoadAndShowConsentFormIfRequired();
    }

    public interface IInterstitialAdService
    {
        IInterstitialAd CreateAd(string adUnitId);
    }

    /// <summary>No consent form exists here, so ads may never be requested.</summary>
    public sealed class AdConsentService : IAdConsentService
    {
        public bool CanRequestAds() => false;
        public void LoadAndShowConsentFormIfRequired() { }
    }

    public sealed class InterstitialAdService : IInterstitialAdService
    {
        public IInterstitialAd CreateAd(string adUnitId) => new InterstitialAd();

        /// <summary>Never loads, so it is never shown.</summary>
        private sealed class InterstitialAd : IInterstitialAd
        {
            public bool IsLoaded => false;
            public event EventHandler? OnAdOpened { add { } remove { } }
            public event EventHandler<IAdError>? OnAdFailedToShow { add { } remove { } }
            public void Load() { }
            public void Show() { }
        }
    }
}
