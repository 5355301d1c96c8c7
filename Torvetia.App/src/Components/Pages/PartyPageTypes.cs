/*
 * The party page's own small types: how a route names its game (PartyModes, with a launch handed
 * over from another screen), what the setup screen collects (PartySetupModel, SetupPlayer and a
 * player's CD photo) and where a turn stands (TurnStage).
 */
using Torvetia.Core.Contracts;
using Torvetia.Core.Party;

namespace Torvetia.App.Components.Pages;

/// <summary>The party page's routes: /party/solo is the solo game, any other name the party game.</summary>
public static class PartyModes
{
    public static PartyMode ByRoute(string modeName) =>
        string.Equals(modeName, "solo", StringComparison.OrdinalIgnoreCase) ? PartyMode.Solo : PartyMode.Party;

    public static bool IsSolo(string modeName) => ByRoute(modeName) == PartyMode.Solo;

    /// <summary>A game another screen asks the party page to start at once; the page clears it.</summary>
    public static PartyLaunch? PendingLaunch { get; set; }

    /// <summary>The message key whose text leads in with a flavor line.</summary>
    public static string PickFlavor(string key) => key + ".flavor";
}

/// <summary>A handed-over game: the route, the one deck mode, the card limit and the players by name and photo.</summary>
public sealed record PartyLaunch(string ModeName, string Preset, int CardLimit,
    IReadOnlyList<(string Name, string? Photo)>? Players);

/// <summary>What the setup screen collects for the next game.</summary>
public sealed class PartySetupModel
{
    /// <summary>Where the deck comes from, as the setup screen names it.</summary>
    public string ServiceName { get; set; } = "Torvetia";
    public DeckOptionsResponse? Options { get; set; }
    public HashSet<string> Libraries { get; } = [];
    public HashSet<string> SelectedModes { get; } = [];
    /// <summary>Artist or title words; the live count and the deck narrow to them.</summary>
    public string SearchText { get; set; } = "";
    public List<SetupPlayer> Players { get; } = [];
    /// <summary>The cards a player needs to win.</summary>
    public int PointLimit { get; set; } = PartyDefaults.TargetCards;
    /// <summary>The mistakes the solo player may make.</summary>
    public int Mistakes { get; set; } = PartyDefaults.SoloMistakes;
    /// <summary>A snippet's length in seconds.</summary>
    public int SnippetSeconds { get; set; } = 20;
}

/// <summary>A player row of the setup screen.</summary>
public sealed class SetupPlayer(Guid id, string? name, string? photo = null)
{
    public Guid Id { get; } = id;
    public string? Name { get; set; } = name;
    /// <summary>The player's photo file in the roster's folder.</summary>
    public string? Photo { get; set; } = photo;
    /// <summary>Set while the row's CD photo is being scanned.</summary>
    public bool Busy { get; set; }
    /// <summary>The CD scan that locked a song for this player.</summary>
    public PhotoScanResponse? Scan { get; private set; }

    public void LockScan(PhotoScanResponse scan) => Scan = scan;

    /// <summary>The game's player; a row left blank plays as "Player n".</summary>
    public PartyPlayer ToPlayer(int index) =>
        new(string.IsNullOrWhiteSpace(Name) ? $"Player {index + 1}" : Name.Trim(), Photo);

    /// <summary>
    /// A camera photo of a CD for the scan (a capture is a JPEG), read from its file; null when
    /// the capture is cancelled.
    /// </summary>
    public async Task<SetupPhoto?> ReadPhotoAsync() =>
        await MediaPicker.Default.CapturePhotoAsync() is { } file
            ? new SetupPhoto(await File.ReadAllBytesAsync(file.FullPath), file.FileName, "image/jpeg")
            : null;
}

/// <summary>A photo as the CD scan sends it.</summary>
public sealed record SetupPhoto(byte[] Contents, string FileName, string ContentType);

/// <summary>Where the turn stands: a card being picked, its snippet playing, played, or no turn.</summary>
public enum TurnStage
{
    Picking,
    Playing,
    Played,
    Inactive,
}
