/*
 * Holds the card-lookup path prefix as a const. Other assemblies copy a const's value at compile
 * time, so they need rebuilding after a change.
 */
namespace Torvetia.Core.Contracts;

/// <summary>
/// The universal QR handoff path. Chosen so the Torvetia app's route matcher
/// accepts it alongside its guessed shape (<c>/card/&lt;code&gt;</c>); if the app's
/// URL scheme diverges, this constant is the single thing that changes.
/// </summary>
public static class CardLookup
{
    public const string Path = "/v1/cards";
}
