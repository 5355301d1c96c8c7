namespace Torvetia.Core.Party;

/// <summary>
/// Party's one-track cycle phases — per-track, NOT whole-session state.
/// The next track's RESOLUTION is ready from the moment it resolves, but its PLAYBACK
/// deliberately waits for the playing track's reveal, so spoilers stay hidden.
/// </summary>
public enum PartyPhase
{
    /// <summary>No track selected yet, or a selected track that has NOT played yet on
    /// THIS Party round.</summary>
    NotStarted,

    /// <summary>The next track finished resolving but is deliberately NOT playing yet —
    /// the playing track hasn't been revealed yet.</summary>
    PassPhone,

    /// <summary>The playing track is being listened to.</summary>
    Listening,

    /// <summary>The playing track has been revealed.</summary>
    Revealed,

    /// <summary>The party win condition has fired. Terminal and party-scoped:
    /// a fresh game is required afterward.</summary>
    Over,
}
