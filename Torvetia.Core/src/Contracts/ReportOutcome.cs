/*
 * The four results a report submission can have: one counted result and three that are not
 * counted. The numeric values follow declaration order.
 */
namespace Torvetia.Core.Contracts;

/// <summary>
/// What POST /v1/report did with a submitted report.
///
/// Outcomes and what each means to the app:
/// <list type="bullet">
/// <item><see cref="Counted"/> — recorded in both ledgers; the track may have been auto-flagged as a community fix</item>
/// <item><see cref="AlreadyReported"/> — this fingerprint reported this link before (idempotent repeat, e.g. both client-side retries, or a plugin cron firing multiple times)</item>
/// <item><see cref="VetoedNextSongReady"/> — the link was upstream broken when the accuracy ledger wrote it, but the next song had already resolved by then, so it doesn't count against the song that was playing (see AccuracyService.VetoesReport for the narrower HTTP-edge retry firewall)</item>
/// <item><see cref="VetoedOnFixList"/> — the track was already on the community fix list by the time the report arrived; rejected outright (see AccuracyService.VetoesReport for this race's exact small window)</item>
/// </list>
///
/// In every non-<see cref="Counted"/> outcome, Accuracy and LinkFlagged still describe
/// the link's current numbers — the app can always re-render off the same field regardless
/// of outcome.
/// </summary>
public enum ReportOutcome
{
    /// <summary>
    /// Value 0, so it is also the default of any ReportOutcome that is left unassigned.
    /// </summary>
    Counted,
    AlreadyReported,
    /// <summary>
    /// The two veto outcomes differ only in which condition rejected the report. The app can branch
    /// on them while still reading the same Accuracy and LinkFlagged fields.
    /// </summary>
    VetoedNextSongReady,
    VetoedOnFixList,
}
