/*
 * Scanner contract and the three ways a scan attempt can end.
 */
namespace Torvetia.App.Services;

public interface IScannerService
{
    Task<ScanOutcome> ScanAsync();
    void OpenAppSettings();
}

public enum ScanOutcomeKind { Scanned, Cancelled, PermissionDenied }
