/*
 * Gets camera permission, then shows a modal scanner page over the first window's page and waits
 * for the value it reports. Permission is requested only when not already granted. A denial
 * returns a PermissionDenied outcome without showing any page. The scanner contract and the three
 * ways a scan attempt can end follow the service.
 */
using MauiApplication = Microsoft.Maui.Controls.Application;

namespace Torvetia.App.Services;

/// <summary>
/// Android implementation of the camera-based code scanner: checks camera
/// permission, requests it when it isn't granted yet, then shows the live scanner page.
/// </summary>
public sealed class ScannerService : IScannerService
{
    /// <summary>
    /// Checks camera permission (prompting the first time), then — only when granted —
    /// pushes the live scanner page and awaits its read.
    /// </summary>
    public async Task<ScanOutcome> ScanAsync()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
        // Prompting only in this case keeps a user who has already granted access from being asked
        // again.
        if (status != PermissionStatus.Granted)
        {
            status = await Permissions.RequestAsync<Permissions.Camera>();
        }

        // Any result other than Granted after the request ends the scan here.
        if (status != PermissionStatus.Granted)
        {
            return new ScanOutcome(ScanOutcomeKind.PermissionDenied);
        }

        var page = new ScannerPage();
        // The page is pushed on the main thread and awaited, so it is shown before the wait for
        // its result begins.
        await MainThread.InvokeOnMainThreadAsync(() => CurrentPage().Navigation.PushModalAsync(page, true));
        var value = await page.Result;
        return new ScanOutcome(value is null ? ScanOutcomeKind.Cancelled : ScanOutcomeKind.Scanned, value);
    }

    /// <summary>Opens this app's page in the system settings, where camera access can be given.</summary>
    public void OpenAppSettings() => AppInfo.Current.ShowSettingsUI();

    // The page of the app's first window, used to push the scanner page.
    private static Page CurrentPage()
    {
        return (MauiApplication.Current?.Windows[0].Page)!;
    }
}

// Scanner contract and the three ways a scan attempt can end.
public interface IScannerService
{
    Task<ScanOutcome> ScanAsync();
    void OpenAppSettings();
}

public enum ScanOutcomeKind { Scanned, Cancelled, PermissionDenied }
