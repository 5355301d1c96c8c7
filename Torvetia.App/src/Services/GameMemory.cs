/*
 * Holds the current screen name, game mode and cards-per-round, which start as Splash, Heardle and
 * 15.
 */
namespace Torvetia.App.Services;

/// <summary>
/// App-wide memory of the game in progress, kept across pages.
/// </summary>
public sealed class GameMemory
{
    public string Screen { get; set; } = "Splash";
    public Torvetia.UI.Models.GameMode Mode { get; set; } = Torvetia.UI.Models.GameMode.Heardle;
    public int CardsThisRound { get; set; } = 15;
}
