/*
 * The app's one page: the Blazor web view with the app's Routes, and under it the ad SDK's banner,
 * shown while the ad service says so.
 */
using Torvetia.App.Services.Ads;

namespace Torvetia.UI;

public partial class MainPage : ContentPage
{
    private readonly IAdService _ads;

    public MainPage(IAdService ads)
    {
        InitializeComponent();
        _ads = ads;
        Banner.AdUnitId = AdUnits.Banner;
        _ads.BannerChanged += (_, _) => MainThread.BeginInvokeOnMainThread(ShowBanner);
        ShowBanner();
    }

    private void ShowBanner() => Banner.IsVisible = _ads.BannerVisible;
}
