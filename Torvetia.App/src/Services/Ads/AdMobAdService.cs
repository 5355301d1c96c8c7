/*
 * Shows Google interstitial ads through the AdMob plugin on Android and iOS, and requests ads only
 * when the consent service allows it. An interstitial is created lazily. If it isn't loaded yet,
 * the call starts loading and reports that no ad was shown, so a later break can show it. A shown
 * ad is awaited until it opens or fails, then dropped so the next break creates a new one.
 */
using Microsoft.Extensions.DependencyInjection;
using Plugin.AdMob;
using Plugin.AdMob.Services;

namespace Torvetia.App.Services.Ads;

/// <summary>
/// Google Mobile Ads via the AdMob Community Plugin. Consent is asked for in every jurisdiction
/// (required in the EEA/UK) but the rest of the app doesn't wait for it.
/// </summary>
public sealed partial class AdMobAdService : AdServiceBase
{
    private readonly IAdConsentService _consent;
    private readonly IInterstitialAdService _interstitials;

    private IInterstitialAd? _interstitial;
    private bool _consentAsked;

    public AdMobAdService(IPreferences prefs, IAdConsentService consent, IInterstitialAdService interstitials)
        : base(prefs)
    {
        _consent = consent;
        _interstitials = interstitials;
    }

    public override bool Supported => DeviceInfo.Platform == DevicePlatform.Android
        || DeviceInfo.Platform == DevicePlatform.iOS;

    protected override bool CanRequestAds => _consent.CanRequestAds();

    public override bool PrivacyOptionsRequired => false;

    /// <summary>Asks for consent once; the app goes on without waiting for the answer.</summary>
    protected override void StartConsent()
    {
        if (_consentAsked)
            return;
        _consentAsked = true;
        _consent.LoadAndShowConsentFormIfRequired();
    }

    protected override async Task<bool> ShowInterstitialAsync()
    {
        var ad = _interstitial ??= _interstitials.CreateAd(AdUnits.Interstitial);
        if (!ad.IsLoaded)
        {
            ad.Load();
            return false;
        }

        // Completes with true when the ad opens and false when it fails to show; TrySetResult
        // ignores whichever of these events comes second.
        var shown = new TaskCompletionSource<bool>();
        EventHandler onShown = (_, _) => shown.TrySetResult(true);
        EventHandler<IAdError> onError = (_, _) => shown.TrySetResult(false);

        ad.OnAdOpened += onShown;
        ad.OnAdFailedToShow += onError;
        try
        {
            ad.Show();
            return await shown.Task;
        }
        finally
        {
            ad.OnAdOpened -= onShown;
            ad.OnAdFailedToShow -= onError;
            // Loaded ad objects are single-use — the next break loads a fresh one.
            _interstitial = null;
        }
    }
}
