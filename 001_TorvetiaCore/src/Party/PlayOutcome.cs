namespace Torvetia.Core.Party;

/// <summary>What asking the game for the next play gave.</summary>
public enum PlayOutcome
{
    /// <summary>A card was drawn and can play.</summary>
    Playable,

    /// <summary>The game is over: nothing more is drawn.</summary>
    RoundOver,

    /// <summary>The drawn card matches none of the chosen modes.</summary>
    NoMatching,

    /// <summary>The deck has no card left to draw.</summary>
    Exhausted,
}
