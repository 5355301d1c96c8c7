/*
 * Declares the /settings page with fields for a server address, an app key and a test result, plus
 * injected ad, script, navigation, API and stored-settings services.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Torvetia.App.Services;
using Torvetia.App.Services.Ads;

namespace Torvetia.App.Components.Pages;

[Route("/settings")]
public partial class SettingsPage : ComponentBase
{
    private static readonly Type LocalModeSettingsType;

    private string _apiUrl;
    private string _appKey;
    private string _result;
    private bool _ok;
    private bool _testing;

    [Inject] private IAdService Ads { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private TorvetiaApi Api { get; set; } = default!;
    [Inject] private AppSettings Settings { get; set; } = default!;
}
