namespace Torvetia.UI.Models;

/// <summary>The mode picked before scanning: the screens call the music "your music" in SimplePlay and
/// name the picked service in Heardle.</summary>
public enum GameMode
{
    SimplePlay,
    Heardle,
}
