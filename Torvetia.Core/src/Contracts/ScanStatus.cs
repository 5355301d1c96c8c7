/*
 * Three scan states, numbered 0 to 2 in declaration order, so Found is the default of an
 * unassigned ScanStatus.
 */
namespace Torvetia.Core.Contracts;

/// <summary>
/// Locked contract values (interface-contracts.md §2) — the exact strings the server
/// sends and the spec defines: "found" / "resolving" / "unresolved". Resolution is
/// lazy, so a code (or URL) with no stored match yet is never a literal 404.
/// </summary>
public enum ScanStatus
{
    Found,
    Resolving,
    Unresolved,
}
