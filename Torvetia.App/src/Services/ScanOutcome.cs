namespace Torvetia.App.Services;

/// <summary>
/// The result of asking for a QR read (see <see cref="ScannerService"/>).
/// </summary>
/// <param name="Kind">Whether a code was decoded, or the scan could not run.</param>
/// <param name="Value">The raw QR payload when a code was decoded; otherwise <c>null</c>.</param>
public sealed record ScanOutcome(ScanOutcomeKind Kind, string? Value = null);
