/*
 * Stand-in for the MAUI BlazorWebView (Microsoft.AspNetCore.Components.WebView.Maui), which needs
 * the MAUI workload. It keeps the host page and root components the shell gives it and renders
 * nothing; off the phone the host stand-in renders the same root component in a browser.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public class BlazorWebView : View
{
    public string? HostPage { get; set; }
    public IList<RootComponent> RootComponents { get; } = new List<RootComponent>();
}

public class RootComponent
{
    public string? Selector { get; set; }
    public Type? ComponentType { get; set; }
}

public static class BlazorWebViewServiceCollectionExtensions
{
    /// <summary>Nothing to register: the stand-in view renders nothing.</summary>
    public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services) => services;
}
