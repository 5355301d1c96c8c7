namespace Torvetia.UI.Models;

/// <summary>How a scanned card is played: the whole song, or a guess from its opening seconds.</summary>
public enum GameMode
{
    SimplePlay,
    Heardle,
}
