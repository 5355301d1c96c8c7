/*
 * Host stand-in for the phone's camera, which these machines lack. The app's ScannerService asks
 * for camera permission (no implementation off the phone) and pushes ScannerPage onto a MAUI window
 * (the host has none), so the host registers this scanner after the app's own registration. The
 * card held to the camera is the newest file of CardFolder (TORVETIA_CARDS): its first line is the
 * code read off the card. With no file there, the scan ends as Cancelled.
 */
using Microsoft.Maui.ApplicationModel;
using Torvetia.App.Services;

namespace Torvetia.Host;

public sealed class HostCamera : IScannerService
{
    /// <summary>Where the card held to the camera is: the newest file, its first line the code.</summary>
    public static string? CardFolder { get; set; }

    public Task<ScanOutcome> ScanAsync()
    {
        var code = HostDevice.Newest(CardFolder) is { } card ? File.ReadLines(card.FullName).FirstOrDefault() : null;
        return Task.FromResult(new ScanOutcome(code is null ? ScanOutcomeKind.Cancelled : ScanOutcomeKind.Scanned, code));
    }

    /// <summary>Opens this app's page in the system settings, as ScannerService does.</summary>
    public void OpenAppSettings() => AppInfo.Current.ShowSettingsUI();
}
