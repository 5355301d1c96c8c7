/*
 * The app's start on a phone: builds the MauiApp with App, the Blazor web view and every service
 * of the app. AddTorvetia is the one registration of those services; the host stand-in calls it
 * too.
 */
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;
using Torvetia.App.Services;
using Torvetia.App.Services.Ads;
using Torvetia.App.Services.Party;
using Torvetia.App.Services.Playback;
using Torvetia.Core.Contracts;
#if ANDROID || IOS
using Plugin.AdMob;
#endif

namespace Torvetia.App;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();
#if ANDROID || IOS
        builder.UseAdMob();
#endif
        builder.Services.AddMauiBlazorWebView();
        builder.Services.AddTorvetia();
        return builder.Build();
    }

    /// <summary>Registers MudBlazor's services and every service of the app, over the device's preferences.</summary>
    public static IServiceCollection AddTorvetia(this IServiceCollection services)
    {
        services.AddMudServices();
        services.AddSingleton(Preferences.Default);
        services.AddSingleton<AppSettings>();
        services.AddSingleton<TorvetiaApi>();
        services.AddSingleton<GameMemory>();
        services.AddSingleton<PartySession>();
        services.AddSingleton<PlayerRoster>();
        services.AddSingleton<InstalledApps>();
        services.AddSingleton<IPreviewPlayer, PreviewPlayer>();
        foreach (var service in MusicServices.All)
            services.AddSingleton<IPlaybackEngine>(sp => new ServiceAppEngine(service, sp.GetRequiredService<InstalledApps>()));
        services.AddSingleton<PlaybackService>();
        services.AddSingleton<IStayInFront, NoStayInFront>();
        services.AddSingleton<IScannerService, ScannerService>();
#if ANDROID || IOS
        services.AddSingleton<IAdService, AdMobAdService>();
#else
        services.AddSingleton<IAdService, NoAdService>();
#endif
        return services;
    }
}
