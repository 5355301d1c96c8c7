/*
 * Steps the web view back through browser history, or navigates to a fallback page when the
 * current page is the app's base address.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Torvetia.App.Services;

/// <summary>
/// Back navigation for the web view: Android's WebView has no history of its own,
/// so the app steps back through the browser history or goes home.
/// </summary>
public static class BackNavigation
{
    /// <summary>
    /// On the app's home page there is no history to step back through — go to the
    /// fallback; otherwise step back with plain history.back().
    /// </summary>
    public static async Task GoBackAsync(
        this IJSRuntime js, NavigationManager nav, string fallback = "/")
    {
        // Compares with and without the trailing slash, so the base address counts as home either
        // way.
        if (nav.Uri == nav.BaseUri.TrimEnd('/') || nav.Uri == nav.BaseUri)
        {
            nav.NavigateTo(fallback);
            return;
        }
        // Any other page steps back through browser history with history.back.
        await js.InvokeVoidAsync("history.back");
    }
}
