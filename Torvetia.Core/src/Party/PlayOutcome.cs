namespace Torvetia.Core.Party;

/// <summary>What asking the game for the next play gave.</summary>
public enum PlayOutcome
{
    /// <summary>A card was drawn and can play.</summary>
    Playable,

    /// <summary>The game is over, or its deck ran out: nothing more is drawn.</summary>
    RoundOver,

    /// <summary>No card matches the game's libraries, modes and search: the deck was empty from the start.</summary>
    NoMatching,

    /// <summary>No card could be drawn: the deck has none left, or the last top-up failed.</summary>
    Exhausted,
}
